using Newtonsoft.Json;
using System;

namespace Belrevel.Lobby.Helpers
{
    public static class StringHelper
    {
        /// <summary>
        /// Parses the JSON into T; false, with the default value, when it can't.
        /// </summary>
        public static bool TryParseJson<T>(string json, out T value)
        {
            try
            {
                value = JsonConvert.DeserializeObject<T>(json);
                return true;
            }
            catch (Exception)
            {
                value = default(T);
                return false;
            }
        }
    }
}
