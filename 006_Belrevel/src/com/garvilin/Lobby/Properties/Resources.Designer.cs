namespace com.garvilin.Lobby.Properties {
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder というクラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションを指定して
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("com.garvilin.Lobby.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースに対し、
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AddTips {
            get {
                return ResourceManager.GetString("AddTips", resourceCulture);
            }
        }
        
        public static string AlreadyLaunched {
            get {
                return ResourceManager.GetString("AlreadyLaunched", resourceCulture);
            }
        }
        
        public static string ButtonCancel {
            get {
                return ResourceManager.GetString("ButtonCancel", resourceCulture);
            }
        }
        
        public static string ButtonComment {
            get {
                return ResourceManager.GetString("ButtonComment", resourceCulture);
            }
        }
        
        public static string ButtonLogout {
            get {
                return ResourceManager.GetString("ButtonLogout", resourceCulture);
            }
        }
        
        public static string ButtonOK {
            get {
                return ResourceManager.GetString("ButtonOK", resourceCulture);
            }
        }
        
        public static string ButtonOption {
            get {
                return ResourceManager.GetString("ButtonOption", resourceCulture);
            }
        }
        
        public static string CaptionCommand {
            get {
                return ResourceManager.GetString("CaptionCommand", resourceCulture);
            }
        }
        
        public static string CaptionMember {
            get {
                return ResourceManager.GetString("CaptionMember", resourceCulture);
            }
        }
        
        public static string CaptionRoom {
            get {
                return ResourceManager.GetString("CaptionRoom", resourceCulture);
            }
        }
        
        public static string ChangePassword {
            get {
                return ResourceManager.GetString("ChangePassword", resourceCulture);
            }
        }
        
        public static string ChangePasswordConfirm {
            get {
                return ResourceManager.GetString("ChangePasswordConfirm", resourceCulture);
            }
        }
        
        public static string ChangePlayer {
            get {
                return ResourceManager.GetString("ChangePlayer", resourceCulture);
            }
        }
        
        public static string ChangeStatus {
            get {
                return ResourceManager.GetString("ChangeStatus", resourceCulture);
            }
        }
        
        public static string ChatExt {
            get {
                return ResourceManager.GetString("ChatExt", resourceCulture);
            }
        }
        
        public static string ChatName {
            get {
                return ResourceManager.GetString("ChatName", resourceCulture);
            }
        }
        
        public static string ConfigFile {
            get {
                return ResourceManager.GetString("ConfigFile", resourceCulture);
            }
        }
        
        public static string ConfigPlayerNameDefault {
            get {
                return ResourceManager.GetString("ConfigPlayerNameDefault", resourceCulture);
            }
        }
        
        public static string ConnectChange {
            get {
                return ResourceManager.GetString("ConnectChange", resourceCulture);
            }
        }
        
        public static string ConnectChanged {
            get {
                return ResourceManager.GetString("ConnectChanged", resourceCulture);
            }
        }
        
        public static string ConnectClientInternet {
            get {
                return ResourceManager.GetString("ConnectClientInternet", resourceCulture);
            }
        }
        
        public static string ConnectClientLan {
            get {
                return ResourceManager.GetString("ConnectClientLan", resourceCulture);
            }
        }
        
        public static string ConnectClientStart {
            get {
                return ResourceManager.GetString("ConnectClientStart", resourceCulture);
            }
        }
        
        public static string ConnectExistPlayer1 {
            get {
                return ResourceManager.GetString("ConnectExistPlayer1", resourceCulture);
            }
        }
        
        public static string ConnectExistPlayer2 {
            get {
                return ResourceManager.GetString("ConnectExistPlayer2", resourceCulture);
            }
        }
        
        public static string ConnectExistPlayer3 {
            get {
                return ResourceManager.GetString("ConnectExistPlayer3", resourceCulture);
            }
        }
        
        public static string ConnectGameNameWatermark {
            get {
                return ResourceManager.GetString("ConnectGameNameWatermark", resourceCulture);
            }
        }
        
        public static string ConnectGuide {
            get {
                return ResourceManager.GetString("ConnectGuide", resourceCulture);
            }
        }
        
        public static string ConnectHostNameWatermark {
            get {
                return ResourceManager.GetString("ConnectHostNameWatermark", resourceCulture);
            }
        }
        
        public static string ConnectJoin {
            get {
                return ResourceManager.GetString("ConnectJoin", resourceCulture);
            }
        }
        
        public static string ConnectLink {
            get {
                return ResourceManager.GetString("ConnectLink", resourceCulture);
            }
        }
        
        public static string ConnectMethodGuide {
            get {
                return ResourceManager.GetString("ConnectMethodGuide", resourceCulture);
            }
        }
        
        public static string ConnectMethodInternet {
            get {
                return ResourceManager.GetString("ConnectMethodInternet", resourceCulture);
            }
        }
        
        public static string ConnectMethodInternetDetail {
            get {
                return ResourceManager.GetString("ConnectMethodInternetDetail", resourceCulture);
            }
        }
        
        public static string ConnectMethodInternetGuide {
            get {
                return ResourceManager.GetString("ConnectMethodInternetGuide", resourceCulture);
            }
        }
        
        public static string ConnectMethodLan {
            get {
                return ResourceManager.GetString("ConnectMethodLan", resourceCulture);
            }
        }
        
        public static string ConnectMethodLanDetail {
            get {
                return ResourceManager.GetString("ConnectMethodLanDetail", resourceCulture);
            }
        }
        
        public static string ConnectMethodLanGuide {
            get {
                return ResourceManager.GetString("ConnectMethodLanGuide", resourceCulture);
            }
        }
        
        public static string ConnectMethodLobby {
            get {
                return ResourceManager.GetString("ConnectMethodLobby", resourceCulture);
            }
        }
        
        public static string ConnectMethodLobbyDetail {
            get {
                return ResourceManager.GetString("ConnectMethodLobbyDetail", resourceCulture);
            }
        }
        
        public static string ConnectMethodLobbyGuide {
            get {
                return ResourceManager.GetString("ConnectMethodLobbyGuide", resourceCulture);
            }
        }
        
        public static string ConnectMethodNo {
            get {
                return ResourceManager.GetString("ConnectMethodNo", resourceCulture);
            }
        }
        
        public static string ConnectMethodReplay {
            get {
                return ResourceManager.GetString("ConnectMethodReplay", resourceCulture);
            }
        }
        
        public static string ConnectNewPlayer1 {
            get {
                return ResourceManager.GetString("ConnectNewPlayer1", resourceCulture);
            }
        }
        
        public static string ConnectNewPlayer2 {
            get {
                return ResourceManager.GetString("ConnectNewPlayer2", resourceCulture);
            }
        }
        
        public static string ConnectNewPlayer3 {
            get {
                return ResourceManager.GetString("ConnectNewPlayer3", resourceCulture);
            }
        }
        
        public static string ConnectPlayerChangePassword {
            get {
                return ResourceManager.GetString("ConnectPlayerChangePassword", resourceCulture);
            }
        }
        
        public static string ConnectPlayerInfo {
            get {
                return ResourceManager.GetString("ConnectPlayerInfo", resourceCulture);
            }
        }
        
        public static string ConnectPlayerName {
            get {
                return ResourceManager.GetString("ConnectPlayerName", resourceCulture);
            }
        }
        
        public static string ConnectPlayerNameWatermark {
            get {
                return ResourceManager.GetString("ConnectPlayerNameWatermark", resourceCulture);
            }
        }
        
        public static string ConnectPlayerPassword {
            get {
                return ResourceManager.GetString("ConnectPlayerPassword", resourceCulture);
            }
        }
        
        public static string ConnectPlayerPasswordConfirmWatermark {
            get {
                return ResourceManager.GetString("ConnectPlayerPasswordConfirmWatermark", resourceCulture);
            }
        }
        
        public static string ConnectPlayerPasswordNewWatermark {
            get {
                return ResourceManager.GetString("ConnectPlayerPasswordNewWatermark", resourceCulture);
            }
        }
        
        public static string ConnectPlayerPasswordWatermark {
            get {
                return ResourceManager.GetString("ConnectPlayerPasswordWatermark", resourceCulture);
            }
        }
        
        public static string ConnectServerClient {
            get {
                return ResourceManager.GetString("ConnectServerClient", resourceCulture);
            }
        }
        
        public static string ConnectServerClientNo {
            get {
                return ResourceManager.GetString("ConnectServerClientNo", resourceCulture);
            }
        }
        
        public static string ConnectServerClientYes {
            get {
                return ResourceManager.GetString("ConnectServerClientYes", resourceCulture);
            }
        }
        
        public static string ConnectServerInternet {
            get {
                return ResourceManager.GetString("ConnectServerInternet", resourceCulture);
            }
        }
        
        public static string ConnectServerLan {
            get {
                return ResourceManager.GetString("ConnectServerLan", resourceCulture);
            }
        }
        
        public static string ConnectServerStart {
            get {
                return ResourceManager.GetString("ConnectServerStart", resourceCulture);
            }
        }
        
        public static string Copyright {
            get {
                return ResourceManager.GetString("Copyright", resourceCulture);
            }
        }
        
        public static string CreateRoom {
            get {
                return ResourceManager.GetString("CreateRoom", resourceCulture);
            }
        }
        
        public static string DeleteTips {
            get {
                return ResourceManager.GetString("DeleteTips", resourceCulture);
            }
        }
        
        public static string ErrorGameKey {
            get {
                return ResourceManager.GetString("ErrorGameKey", resourceCulture);
            }
        }
        
        public static string ErrorHostName {
            get {
                return ResourceManager.GetString("ErrorHostName", resourceCulture);
            }
        }
        
        public static string ErrorInitApp {
            get {
                return ResourceManager.GetString("ErrorInitApp", resourceCulture);
            }
        }
        
        public static string ErrorInputMethodCorrupt {
            get {
                return ResourceManager.GetString("ErrorInputMethodCorrupt", resourceCulture);
            }
        }
        
        public static string ErrorLaunch {
            get {
                return ResourceManager.GetString("ErrorLaunch", resourceCulture);
            }
        }
        
        public static string ErrorPlayerName {
            get {
                return ResourceManager.GetString("ErrorPlayerName", resourceCulture);
            }
        }
        
        public static string ErrorPlayerNewPassword {
            get {
                return ResourceManager.GetString("ErrorPlayerNewPassword", resourceCulture);
            }
        }
        
        public static string ErrorPlayerPassword {
            get {
                return ResourceManager.GetString("ErrorPlayerPassword", resourceCulture);
            }
        }
        
        public static string ErrorPlayerPasswordConfirm {
            get {
                return ResourceManager.GetString("ErrorPlayerPasswordConfirm", resourceCulture);
            }
        }
        
        public static string ErrorPlayerPasswordMatch {
            get {
                return ResourceManager.GetString("ErrorPlayerPasswordMatch", resourceCulture);
            }
        }
        
        public static string ErrorRoomName {
            get {
                return ResourceManager.GetString("ErrorRoomName", resourceCulture);
            }
        }
        
        public static string ErrorRoomPassword {
            get {
                return ResourceManager.GetString("ErrorRoomPassword", resourceCulture);
            }
        }
        
        public static string ErrorScoreLoad {
            get {
                return ResourceManager.GetString("ErrorScoreLoad", resourceCulture);
            }
        }
        
        public static string ExecuteCreateRoom {
            get {
                return ResourceManager.GetString("ExecuteCreateRoom", resourceCulture);
            }
        }
        
        public static string ExecuteJoinRoom {
            get {
                return ResourceManager.GetString("ExecuteJoinRoom", resourceCulture);
            }
        }
        
        public static string ExecuteRoom {
            get {
                return ResourceManager.GetString("ExecuteRoom", resourceCulture);
            }
        }
        
        public static string FirewallPostfix {
            get {
                return ResourceManager.GetString("FirewallPostfix", resourceCulture);
            }
        }
        
        public static string FolderChat {
            get {
                return ResourceManager.GetString("FolderChat", resourceCulture);
            }
        }
        
        public static string FolderImage {
            get {
                return ResourceManager.GetString("FolderImage", resourceCulture);
            }
        }
        
        public static string FolderInputMethod {
            get {
                return ResourceManager.GetString("FolderInputMethod", resourceCulture);
            }
        }
        
        public static string FolderSound {
            get {
                return ResourceManager.GetString("FolderSound", resourceCulture);
            }
        }
        
        public static string HistoryName {
            get {
                return ResourceManager.GetString("HistoryName", resourceCulture);
            }
        }
        
        public static string HostLink {
            get {
                return ResourceManager.GetString("HostLink", resourceCulture);
            }
        }
        
        public static string InfoDetail {
            get {
                return ResourceManager.GetString("InfoDetail", resourceCulture);
            }
        }
        
        public static string InfoTitle {
            get {
                return ResourceManager.GetString("InfoTitle", resourceCulture);
            }
        }
        
        public static string InputMethod50 {
            get {
                return ResourceManager.GetString("InputMethod50", resourceCulture);
            }
        }
        
        public static string InputMethodDvorak {
            get {
                return ResourceManager.GetString("InputMethodDvorak", resourceCulture);
            }
        }
        
        public static string InputMethodExt {
            get {
                return ResourceManager.GetString("InputMethodExt", resourceCulture);
            }
        }
        
        public static string InputMethodJISKana {
            get {
                return ResourceManager.GetString("InputMethodJISKana", resourceCulture);
            }
        }
        
        public static string InputMethodLevelPrefix {
            get {
                return ResourceManager.GetString("InputMethodLevelPrefix", resourceCulture);
            }
        }
        
        public static string InputMethodNICOLA {
            get {
                return ResourceManager.GetString("InputMethodNICOLA", resourceCulture);
            }
        }
        
        public static string InputMethodQwerty {
            get {
                return ResourceManager.GetString("InputMethodQwerty", resourceCulture);
            }
        }
        
        public static string JoinRoom {
            get {
                return ResourceManager.GetString("JoinRoom", resourceCulture);
            }
        }
        
        public static string KB101 {
            get {
                return ResourceManager.GetString("KB101", resourceCulture);
            }
        }
        
        public static string KB106 {
            get {
                return ResourceManager.GetString("KB106", resourceCulture);
            }
        }
        
        public static string Lobby_AdminProcess {
            get {
                return ResourceManager.GetString("Lobby_AdminProcess", resourceCulture);
            }
        }
        
        public static string Lobby_AlreadyStarted {
            get {
                return ResourceManager.GetString("Lobby_AlreadyStarted", resourceCulture);
            }
        }
        
        public static string Lobby_AppFound {
            get {
                return ResourceManager.GetString("Lobby_AppFound", resourceCulture);
            }
        }
        
        public static string Lobby_CantConnect {
            get {
                return ResourceManager.GetString("Lobby_CantConnect", resourceCulture);
            }
        }
        
        public static string Lobby_CantHost {
            get {
                return ResourceManager.GetString("Lobby_CantHost", resourceCulture);
            }
        }
        
        public static string Lobby_ConnectError {
            get {
                return ResourceManager.GetString("Lobby_ConnectError", resourceCulture);
            }
        }
        
        public static string Lobby_CreateUserError {
            get {
                return ResourceManager.GetString("Lobby_CreateUserError", resourceCulture);
            }
        }
        
        public static string Lobby_DisplayConnecting {
            get {
                return ResourceManager.GetString("Lobby_DisplayConnecting", resourceCulture);
            }
        }
        
        public static string Lobby_DisplayHosting {
            get {
                return ResourceManager.GetString("Lobby_DisplayHosting", resourceCulture);
            }
        }
        
        public static string Lobby_HostDisconnect {
            get {
                return ResourceManager.GetString("Lobby_HostDisconnect", resourceCulture);
            }
        }
        
        public static string Lobby_MemberNotFound {
            get {
                return ResourceManager.GetString("Lobby_MemberNotFound", resourceCulture);
            }
        }
        
        public static string Lobby_Meta {
            get {
                return ResourceManager.GetString("Lobby_Meta", resourceCulture);
            }
        }
        
        public static string Lobby_OpenPort {
            get {
                return ResourceManager.GetString("Lobby_OpenPort", resourceCulture);
            }
        }
        
        public static string Lobby_PlayerLimit {
            get {
                return ResourceManager.GetString("Lobby_PlayerLimit", resourceCulture);
            }
        }
        
        public static string Lobby_ProtocolError {
            get {
                return ResourceManager.GetString("Lobby_ProtocolError", resourceCulture);
            }
        }
        
        public static string Lobby_RoomFound {
            get {
                return ResourceManager.GetString("Lobby_RoomFound", resourceCulture);
            }
        }
        
        public static string Lobby_RoomNotFound {
            get {
                return ResourceManager.GetString("Lobby_RoomNotFound", resourceCulture);
            }
        }
        
        public static string Lobby_RoomPassword {
            get {
                return ResourceManager.GetString("Lobby_RoomPassword", resourceCulture);
            }
        }
        
        public static string Lobby_SameName {
            get {
                return ResourceManager.GetString("Lobby_SameName", resourceCulture);
            }
        }
        
        public static string Lobby_SessionNotFound {
            get {
                return ResourceManager.GetString("Lobby_SessionNotFound", resourceCulture);
            }
        }
        
        public static string Lobby_Timeout {
            get {
                return ResourceManager.GetString("Lobby_Timeout", resourceCulture);
            }
        }
        
        public static string Lobby_UserExist {
            get {
                return ResourceManager.GetString("Lobby_UserExist", resourceCulture);
            }
        }
        
        public static string Lobby_Version {
            get {
                return ResourceManager.GetString("Lobby_Version", resourceCulture);
            }
        }
        
        public static string Lobby_WrongApp {
            get {
                return ResourceManager.GetString("Lobby_WrongApp", resourceCulture);
            }
        }
        
        public static string Lobby_WrongRoom {
            get {
                return ResourceManager.GetString("Lobby_WrongRoom", resourceCulture);
            }
        }
        
        public static string Lobby_WrongUserNamePassword {
            get {
                return ResourceManager.GetString("Lobby_WrongUserNamePassword", resourceCulture);
            }
        }
        
        public static string Lobby_WrongUserPassword {
            get {
                return ResourceManager.GetString("Lobby_WrongUserPassword", resourceCulture);
            }
        }
        
        public static string LobbyChanged {
            get {
                return ResourceManager.GetString("LobbyChanged", resourceCulture);
            }
        }
        
        public static string LobbyMessage {
            get {
                return ResourceManager.GetString("LobbyMessage", resourceCulture);
            }
        }
        
        public static string OfficialWord {
            get {
                return ResourceManager.GetString("OfficialWord", resourceCulture);
            }
        }
        
        public static string OKLink {
            get {
                return ResourceManager.GetString("OKLink", resourceCulture);
            }
        }
        
        public static string OptionDesc {
            get {
                return ResourceManager.GetString("OptionDesc", resourceCulture);
            }
        }
        
        public static string OptionLevel {
            get {
                return ResourceManager.GetString("OptionLevel", resourceCulture);
            }
        }
        
        public static string OptionLevelAuto {
            get {
                return ResourceManager.GetString("OptionLevelAuto", resourceCulture);
            }
        }
        
        public static string PluginExt {
            get {
                return ResourceManager.GetString("PluginExt", resourceCulture);
            }
        }
        
        public static string PreferenceIdleTime {
            get {
                return ResourceManager.GetString("PreferenceIdleTime", resourceCulture);
            }
        }
        
        public static string PreferenceIdleTimeDescription {
            get {
                return ResourceManager.GetString("PreferenceIdleTimeDescription", resourceCulture);
            }
        }
        
        public static string PreferenceIgnores {
            get {
                return ResourceManager.GetString("PreferenceIgnores", resourceCulture);
            }
        }
        
        public static string PreferenceIgnoresDescription {
            get {
                return ResourceManager.GetString("PreferenceIgnoresDescription", resourceCulture);
            }
        }
        
        public static string PreferenceKeywords {
            get {
                return ResourceManager.GetString("PreferenceKeywords", resourceCulture);
            }
        }
        
        public static string PreferenceKeywordsDescription {
            get {
                return ResourceManager.GetString("PreferenceKeywordsDescription", resourceCulture);
            }
        }
        
        public static string PreferenceLanguageEnglish {
            get {
                return ResourceManager.GetString("PreferenceLanguageEnglish", resourceCulture);
            }
        }
        
        public static string PreferenceLanguageJapanese {
            get {
                return ResourceManager.GetString("PreferenceLanguageJapanese", resourceCulture);
            }
        }
        
        public static string PreferenceMenuLanguage {
            get {
                return ResourceManager.GetString("PreferenceMenuLanguage", resourceCulture);
            }
        }
        
        public static string PreferenceMenuLanguageDescription {
            get {
                return ResourceManager.GetString("PreferenceMenuLanguageDescription", resourceCulture);
            }
        }
        
        public static string PreferenceOpenPort {
            get {
                return ResourceManager.GetString("PreferenceOpenPort", resourceCulture);
            }
        }
        
        public static string PreferenceOpenPortDescription {
            get {
                return ResourceManager.GetString("PreferenceOpenPortDescription", resourceCulture);
            }
        }
        
        public static string PreferenceOpenPortEveryTime {
            get {
                return ResourceManager.GetString("PreferenceOpenPortEveryTime", resourceCulture);
            }
        }
        
        public static string PreferenceOpenPortKeep {
            get {
                return ResourceManager.GetString("PreferenceOpenPortKeep", resourceCulture);
            }
        }
        
        public static string PreferenceOpenPortNotOpen {
            get {
                return ResourceManager.GetString("PreferenceOpenPortNotOpen", resourceCulture);
            }
        }
        
        public static string RemoveStatus {
            get {
                return ResourceManager.GetString("RemoveStatus", resourceCulture);
            }
        }
        
        public static string RoomDisplay {
            get {
                return ResourceManager.GetString("RoomDisplay", resourceCulture);
            }
        }
        
        public static string RoomMessage {
            get {
                return ResourceManager.GetString("RoomMessage", resourceCulture);
            }
        }
        
        public static string RoomName {
            get {
                return ResourceManager.GetString("RoomName", resourceCulture);
            }
        }
        
        public static string RoomPassword {
            get {
                return ResourceManager.GetString("RoomPassword", resourceCulture);
            }
        }
        
        public static string RoomPasswordCheck {
            get {
                return ResourceManager.GetString("RoomPasswordCheck", resourceCulture);
            }
        }
        
        public static string RoomTitle {
            get {
                return ResourceManager.GetString("RoomTitle", resourceCulture);
            }
        }
        
        public static string SoundButton {
            get {
                return ResourceManager.GetString("SoundButton", resourceCulture);
            }
        }
        
        public static string SoundKeyword {
            get {
                return ResourceManager.GetString("SoundKeyword", resourceCulture);
            }
        }
        
        public static string StatusAway {
            get {
                return ResourceManager.GetString("StatusAway", resourceCulture);
            }
        }
        
        public static string StatusNone {
            get {
                return ResourceManager.GetString("StatusNone", resourceCulture);
            }
        }
        
        public static string Title {
            get {
                return ResourceManager.GetString("Title", resourceCulture);
            }
        }
        
        public static string VersionPrefix {
            get {
                return ResourceManager.GetString("VersionPrefix", resourceCulture);
            }
        }
    }
}
