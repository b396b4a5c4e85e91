/*
 * Records a launched game process with its paths, the folders to clean up and any error. IsError
 * is true once ErrorMessage is non-empty, and CleanUpFolder starts as an empty list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Belrevel.Lobby.Model
{
    [Serializable]
    public class GameProcess
    {
        public Process Process;
        public string DataPath;
        public string GameCode;
        public string GameName;
        public string ExtPath;
        public string CacheFolder;
        public string ErrorMessage;
        public List<string> CleanUpFolder;

        public bool IsError
        {
            get
            {
                return !string.IsNullOrEmpty(ErrorMessage);
            }
        }

        public GameProcess()
        {
            CleanUpFolder = new List<string>();
        }
    }
}
