using System.Collections.Generic;

namespace Belrevel.Lobby.Model
{
    /// <summary>
    /// The decrypted lobby data: the games and the settings JSON, which is read both as
    /// GameSetting and as LOBSettingModel.
    /// </summary>
    public class LobbySettingResponse
    {
        public List<GameInfo> Game { get; set; }
        public string SettingData { get; set; }
    }
}
