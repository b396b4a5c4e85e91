/*
 * Runs a game lobby session through one shared instance that wraps an optional LobbyServer and
 * LobbyClient. Before hosting, it opens firewall rules and UPnP port mappings. The caller fills in
 * the public settings and then awaits StartLobby. StartLobby prepares ports, starts the server,
 * initializes the client, registers command callbacks and sends Join. When the "host" and
 * "connect" commands name the local member, they launch the game executable through StartP2P. When
 * that process exits, OnEndP2P calls Cancel to remove ports and cancel the client. EndLobby and
 * the "connected" handler share the _canceled flag, so a lobby ended before its connection arrives
 * is closed once it connects.
 */
using com.garvilin.Common.Log;
using com.garvilin.Common.Net;
using com.garvilin.Common.Resource;
using com.garvilin.Common.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using com.garvilin.Lobby.game;
using com.garvilin.Common.Primitive;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Threading;

namespace com.garvilin.Lobby
{
    /// <summary>
    /// The Instance property holds the shared object. Init replaces it, and each new instance's
    /// constructor adds its own error handlers to the server and client it receives.
    /// </summary>
    public class LobbyCS
    {
        /// <summary>
        /// One entry per port to prepare. fwname is the firewall rule name, and filename is
        /// resolved against the entry assembly's directory. port stays a string and is parsed only
        /// for UPnP. firewall and mapping choose which steps apply, and needToProc is working state
        /// recomputed by every AddPort or DeletePort call.
        /// </summary>
        private class PortInfo
        {
            public string 	fwname		{ get; set; }
            public string 	filename	{ get; set; }
            public string 	port		{ get; set; }
            public bool 	firewall	{ get; set; }
            public bool 	mapping		{ get; set; }
            public bool 		needToProc	{ get; set; }
        }

        public LobbyServer				ServerInstance
        { 
            get; set; 
        }
        public LobbyClient 				ClientInstance
        { 
            get; set; 
        }
        public string 					PlayerName
        { 
            get; set; 
        }
        public string 					PlayerPassword
        { 
            get; set; 
        }
        public Color 					PlayerColor
        { 
            get; set; 
        }
        public string 					PlayerStatus
        { 
            get; set; 
        }
        public string 					PlayerInfo
        { 
            get; set; 
        }
        /// <summary>
        /// Selects the branch of the "connected" handler. Host creates a room, Connect joins the
        /// host of RoomName, and NoConnect only stays on the lobby page.
        /// </summary>
        public ConnectionType 			Connection
        { 
            get; set; 
        }
        public bool 					CreateApp
        { 
            get; set; 
        }
        public string 					AppName
        { 
            get; set; 
        }
        public int 						AppVersion
        { 
            get; set; 
        }
        public HTTP						HttpAccessor
        { 
            get; set; 
        }
        public string 					LobbyHost
        { 
            get; set; 
        }
        public int 						LobbyPort
        { 
            get; set; 
        }
        public string 					HostName
        { 
            get; set; 
        }
        public bool 					IsLan
        { 
            get; set;
        }
        /// <summary>
        /// A non-null value makes a Host connection call Host() once connected. Connect, "host" and
        /// "connect" lookups match it case-insensitively, and in NoConnect mode the "joinroom"
        /// handler overwrites it.
        /// </summary>
        public string 					RoomName
        { 
            get; set; 
        }
        public bool 					CreateUser
        { 
            get; set; 
        }
        public string 					PlayerLink
        { 
            get; set; 
        }
        public bool 					CanHost
        { 
            get; set; 
        }
        public List<LobbyMember> 		Snapshot
        { 
            get; set; 
        }
        /// <summary>
        /// Set to true only by the "connected" handler when the session was not canceled, and
        /// cleared by every error and disconnect path. StartLobby returns at once while it is true.
        /// </summary>
        public bool 					IsConnectLobby 
        {
            get; set;
        }

        /// <summary>
        /// May be null, in which case every UPnP mapping step is skipped.
        /// </summary>
        private UPnP _upnp;

        public static void Init(LobbyServer server, LobbyClient client, UPnP upnp)
        {
            _instance = new LobbyCS(server, client, upnp);
        }

        public delegate void ErrorCallback(string message);
        public ErrorCallback OnError;
        /// <summary>
        /// AddPort and DeletePort await this handler before launching the elevated helper, so the
        /// UI can show a notice and finish first. They call it directly, so it needs a handler
        /// whenever a firewall rule has to change.
        /// </summary>
        public delegate Task InformationCallback(string message);
        public InformationCallback OnInformation;
        public delegate void ConnectLobbyCallback();
        public ConnectLobbyCallback OnConnectLobby;
        public delegate void DisconnectLobbyCallback();
        public DisconnectLobbyCallback OnDisconnectLobby;

        /// <summary>
        /// EndLobby sets this when no connection is up yet, and later EndLobby calls then return at
        /// once. The "connected" handler sees it and sends Bye instead of finishing the connection.
        /// StartLobby resets it to false.
        /// </summary>
        private bool _canceled;

        public enum ConnectionType
        {
            NoConnect,
            Host,
            Connect,
        }

        private static LobbyCS _instance;
        public static LobbyCS Instance
        {
            get { return _instance; }
            set { _instance = value; }
        }

        /// <summary>
        /// Entries collect across StartLobby and Host calls. Cancel deletes their ports and clears
        /// the list, while EndLobby's "disconnected" handler deletes the ports but leaves the
        /// entries.
        /// </summary>
        private List<PortInfo>			_infos = new List<PortInfo>();

        /// <summary>
        /// Both error handlers forward the message, mark the lobby as disconnected and raise
        /// OnDisconnectLobby, so any server or client error ends the lobby state. Flags that are
        /// not assigned here, such as CreateApp, CreateUser, CanHost and IsLan, keep false.
        /// </summary>
        public LobbyCS(LobbyServer server, LobbyClient client, UPnP upnp)
        {
            _upnp = upnp;

            if ( server != null )
            {
                server.OnError += (message) =>
                {
                    if ( OnError != null )
                    {
                        OnError(message);
                    }
                    IsConnectLobby = false;
                    if (OnDisconnectLobby != null)
                    {
                        OnDisconnectLobby();
                    }
                };
            }

            if ( client != null )
            {
                client.OnError += (message) =>
                {
                    if ( OnError != null )
                    {
                        OnError(message);
                    }
                    IsConnectLobby = false;
                    if (OnDisconnectLobby != null)
                    {
                        OnDisconnectLobby();
                    }
                };
            }

            ServerInstance = server;
            ClientInstance = client;
            PlayerName = null;
            PlayerPassword = null;
            PlayerColor = null;
            PlayerStatus = null;
            PlayerInfo = null;
            Connection = ConnectionType.NoConnect;
            AppName = null;
            AppVersion = 0;
            LobbyHost = null;
            LobbyPort = 0;
            HostName = null;
            RoomName = null;
        }

        /// <summary>
        /// The order matters: ports are prepared before the server starts, Init is awaited before
        /// any callback is registered, and Join is sent last so every handler is in place when
        /// replies arrive.
        /// </summary>
        public async Task StartLobby()
        {
            if (IsConnectLobby)
            {
                return;
            }
            LogWriter.Instance.Out("LobbyApp:Connect start", LogWriter.LogLevel.DEBUG);
            _canceled = false;

            // A hosting instance gets two entries. The lobby server port is opened in the firewall
            // only, and the game port is opened in the firewall and mapped through UPnP. A
            // server-only instance with no client returns right after Start.
            if (ServerInstance != null)
            {
                _infos.Add(new PortInfo { fwname = GameInfo.Instance.AppName + ResourceManager.Instance.GetString("FirewallPostfix"), filename = System.IO.Path.GetFileName(System.Reflection.Assembly.GetEntryAssembly().Location), port = LobbyServer.LobbyPort.ToString(), firewall = true, mapping = false });
                _infos.Add(new PortInfo { fwname = GameInfo.Instance.AppName, filename = GameInfo.Instance.FileName, port = GameInfo.Instance.Port.ToString(), firewall = true, mapping = true });
                await AddPort(_infos);

                ServerInstance.Start();
                if (ClientInstance == null)
                {
                    return;
                }
            }

            await ClientInstance.Init(HttpAccessor, LobbyHost, LobbyPort);

            // On the lobby page the proxy client stays connected after an error, which matches the
            // "error" handler keeping IsConnectLobby true in NoConnect mode.
            if ((ClientInstance is LobbyClientProxy) && Connection == ConnectionType.NoConnect)
            {
                (ClientInstance as LobbyClientProxy).IsDisconnectOnError = false;
            }

            if (ClientInstance == null)
            {
                return;
            }
            // Every branch checks _canceled before marking the lobby connected, so an EndLobby
            // call made while Join was pending still ends in a Bye.
            ClientInstance.AddCallback("connected", (command) =>
            {
                if ( Connection == ConnectionType.Host )
                {
                    if ( _canceled )
                    {
                        // EndLobby already ran before the connection, so the connection is ended here.
                        ClientInstance.Bye();
                        return true;
                    }
                    IsConnectLobby = true;
                    if ( OnConnectLobby != null )
                    {
                        OnConnectLobby();
                    }

                    if ( RoomName != null )
                    {
                        Host();
                    }
                }
                else if (Connection == ConnectionType.Connect)
                {
                    if ( _canceled )
                    {
                        // EndLobby already ran before the connection, so the connection is ended here.
                        ClientInstance.Bye();
                        return true;
                    }
                    IsConnectLobby = true;
                    if ( OnConnectLobby != null )
                    {
                        OnConnectLobby();
                    }

                    if (Connection == ConnectionType.Connect)
                    {
                        // Needs exactly one room whose name matches RoomName case-insensitively.
                        // With rooms "Alpha" and "alpha" and a RoomName of "ALPHA", the count is 2
                        // and nothing is connected. If the room has no single host member yet, the
                        // "host" callback below retries later.
                        var foundroom = ClientInstance.GetRooms().Where(x => { return x.Name.Equals(RoomName, StringComparison.OrdinalIgnoreCase); });
                        if (foundroom.Count() != 1) return true;
                        var hostMember = foundroom.First().Members.Where(x => x.Host);
                        if (hostMember.Count() == 1)
                        {
                            Connect(hostMember.First());
                        }
                    }

                    // Registered only in Connect mode. When a host is announced, it looks up the
                    // single host member of RoomName again and connects to it by name.
                    ClientInstance.AddCallback("host", (command2) =>
                    {
                        var foundroom = ClientInstance.GetRooms().Where(x => { return x.Name.Equals(RoomName, StringComparison.OrdinalIgnoreCase); });
                        if (foundroom.Count() != 1) return true;
                        var hostMember = foundroom.First().Members.Where(x => x.Host);
                        if (hostMember.Count() != 1) return true;
                        ClientInstance.Connect(hostMember.First().Name);

                        return true;
                    });
                    // Fires when someone leaves. If the departing member is the one the local
                    // member is connected to, it reports the host disconnect and ends the lobby.
                    ClientInstance.AddCallback("bye", (command2) =>
                    {
                        var cmd = (command2 as LobbyCommandBye);
                        if (ClientInstance != null && ClientInstance.LocalMember != null && ClientInstance.LocalMember.ConnectTo != null && ClientInstance.LocalMember.ConnectTo.Name.Equals(cmd.MemberName, StringComparison.OrdinalIgnoreCase))
                        {
                            OnError(ResourceManager.Instance.GetString("Lobby_HostDisconnect"));
                            EndLobby();
                        }
                        return true;
                    });
                }
                else
                {
                    if (_canceled)
                    {
                        // EndLobby already ran before the connection, so the connection is ended here.
                        ClientInstance.Bye();
                        return true;
                    }
                    IsConnectLobby = true;
                    if (OnConnectLobby != null)
                    {
                        OnConnectLobby();
                    }
                }

                return true;
            });

            // A "host" command naming the local member, compared case-insensitively, launches the
            // game in host mode.
            ClientInstance.AddCallback("host", (command) =>
            {
                var cmd = (command as LobbyCommandHost);
                if ( ClientInstance.LocalMember.Name.Equals(cmd.MemberName, StringComparison.OrdinalIgnoreCase))
                {
                    StartP2P(true, null);
                }
                return true;
            });

            // On the Lobby page (NoConnect) the room is the one the user is in, where Connect
            // looks for the host.
            ClientInstance.AddCallback("joinroom", (command) =>
            {
                // Args[0] carries the room name and Args[1] the member name, so only the local
                // player's own join updates RoomName.
                if (Connection == ConnectionType.NoConnect && command.Args[1].Equals(PlayerName, StringComparison.OrdinalIgnoreCase))
                {
                    RoomName = command.Args[0];
                }
                return true;
            });

            // When the local member is the sender of the connect request, the game launches in
            // connect mode toward the address the command carries.
            ClientInstance.AddCallback("connect", (command) =>
            {
                var cmd = (command as LobbyCommandConnect);
                if ( ClientInstance.LocalMember.Name.Equals(cmd.MemberFrom, StringComparison.OrdinalIgnoreCase))
                {
                    StartP2P(false, cmd.AddressTo);
                }
                return true;
            });

            // Every error is logged and reported. Only a lobby-page session that is already
            // connected stays up; every other case is marked disconnected.
            ClientInstance.AddCallback("error", (command) =>
            {
                var errorId = (command as LobbyCommandError).Message;
                LogWriter.Instance.Out("LobbyApp: Connect: [" + errorId + "]", LogWriter.LogLevel.ERROR);
                if ( OnError != null )
                {
                    OnError(errorId);
                }
                if (IsConnectLobby && Connection == ConnectionType.NoConnect )
                {
                    return true;
                }
                IsConnectLobby = false;
                if ( OnDisconnectLobby != null )
                {
                    OnDisconnectLobby();
                }

                return true;
            });

            // If Join throws, the lobby is marked disconnected, OnDisconnectLobby runs, and the
            // exception is rethrown to whoever awaits StartLobby.
            try
            {
                ClientInstance.Join(CreateApp, AppName, RoomName, AppVersion.ToString(), CreateUser, PlayerName, PlayerPassword, PlayerColor, PlayerStatus, PlayerInfo, PlayerLink, HostName, CanHost);
            }
            catch (Exception)
            {
                IsConnectLobby = false;
                if (OnDisconnectLobby != null)
                {
                    OnDisconnectLobby();
                }
                throw;
            }

            LogWriter.Instance.Out("LobbyCS:Connect end", LogWriter.LogLevel.DEBUG);
        }

        /// <summary>
        /// Has two paths. A live connection is shut down after the server confirms it, and a
        /// connection still pending is flagged so it closes when it arrives.
        /// </summary>
        public void EndLobby()
        {
            LogWriter.Instance.Out("LobbyCS:DisconnectFromLobby start", LogWriter.LogLevel.DEBUG);

            if ( _canceled )
            {
                return;
            }

            if (IsConnectLobby && ClientInstance != null)
            {
                // State is cleared only when the "disconnected" command arrives. That handler
                // removes ports and shuts down the server if one runs here, then raises
                // OnDisconnectLobby.
                ClientInstance.AddCallback("disconnected", (command) =>
                {
                    if ( ServerInstance != null )
                    {
                        DeletePort(_infos);
                        ServerInstance.Shutdown();
                    }
                    IsConnectLobby = false;
                    if (OnDisconnectLobby != null)
                    {
                        OnDisconnectLobby();
                    }

                    return true;
                });
                // Quits the local member's room before sending Bye.
                ClientInstance.QuitRoom(ClientInstance.LocalMember.Room);
                ClientInstance.Bye();
            }
            else
            {
                // No confirmation will come, so the state is cleared at once. The flag makes a
                // later "connected" reply send Bye.
                _canceled = true;
                IsConnectLobby = false;
                if (OnDisconnectLobby != null)
                {
                    OnDisconnectLobby();
                }
            }

            LogWriter.Instance.Out("LobbyCS:DisconnectFromLobby end", LogWriter.LogLevel.DEBUG);
        }

        /// <summary>
        /// A client-only instance adds the game port here, because StartLobby adds ports only when
        /// a server is present. If ClientInstance.Host throws, Cancel removes the ports and cancels
        /// the client, and the exception is rethrown.
        /// </summary>
        public async void Host()
        {
            if (ServerInstance == null)
            {
                _infos.Add(new PortInfo { fwname = GameInfo.Instance.AppName, filename = GameInfo.Instance.FileName, port = GameInfo.Instance.Port.ToString(), firewall = true, mapping = true });
                await AddPort(_infos);
            }
            try
            {
                ClientInstance.Host();
            }
            catch (Exception)
            {
                Cancel();
                throw;
            }
        }

        /// <summary>
        /// Connects only if the RoomName room is unique and the given member is its host. Names are
        /// compared case-sensitively here, whereas rooms match case-insensitively.
        /// </summary>
        public void Connect(LobbyMember member)
        {
            var foundroom = ClientInstance.GetRooms().Where(x => { return x.Name.Equals(RoomName, StringComparison.OrdinalIgnoreCase); });
            if (foundroom.Count() != 1) return;
            var hostMember = foundroom.First().Members.Where(x => { return x.Name.Equals(member.Name) && x.Host; });
            if (hostMember.Count() != 1) return;
            ClientInstance.Connect(member.Name);
        }

        /// <summary>
        /// Removes ports only when entries exist and then clears the list, so a second call does
        /// not delete them again. It then cancels the client if there is one.
        /// </summary>
        public void Cancel()
        {
            if ( _infos.Count() > 0 )
            {
                DeletePort(_infos);
                _infos.Clear();
            }
            if ( ClientInstance != null )
            {
                ClientInstance.Cancel();
            }
        }

        /// <summary>
        /// Does nothing in Disable mode. A firewall entry is processed when Firewall.IsOpen returns
        /// null for the executable and port.
        /// </summary>
        private async Task AddPort(List<PortInfo> infos)
        {
            if ( LobbyConfig.Instance.OpenPort == LobbyConfig.OpenPortMode.Disable )
            {
                return;
            }

            var currentProcess = Assembly.GetEntryAssembly().Location;
            string dir = System.IO.Path.GetDirectoryName(currentProcess);
            bool need = false;
            foreach (var info in infos)
            {
                // Reset on every call, so flags left by an earlier call never add arguments.
                info.needToProc = false;
                if (info.firewall && new Firewall().IsOpen(System.IO.Path.Combine(dir, info.filename), info.port.ToString()) == null)
                {
                    info.needToProc = true;
                    need = true;
                }
            }
            if (need)
            {
                await OnInformation(ResourceManager.Instance.GetString("Lobby_OpenPort"));
                string arguments = "";
                foreach (var info in infos)
                {
                    if ( info.needToProc && info.firewall)
                    {
                        // All missing rules go into one launch, with fwname passed twice. For
                        // fwname G, file g.exe and port 5000 the text is /openport "G" "g.exe" "G"
                        // "5000" followed by a space.
                        arguments += string.Format("/openport \"{0}\" \"{1}\" \"{2}\" \"{3}\" ", info.fwname, info.filename, info.fwname, info.port);
                    }
                }
                try
                {
                    string scriptname = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(currentProcess), ResourceManager.Instance.GetString("Lobby_AdminProcess"));
                    // With UseShellExecute, the runas verb asks for elevation. WaitForExit blocks
                    // the calling thread until the helper ends. Launch failures are logged and not
                    // thrown, so UPnP mapping is still tried.
                    var p = Process.Start(new ProcessStartInfo()
                    {
                        UseShellExecute = true,
                        FileName = "\"" + scriptname + "\"",
                        Verb = "runas",
                        Arguments = arguments,
                        ErrorDialog = true,
                        ErrorDialogParentHandle = Process.GetCurrentProcess().MainWindowHandle
                    });
                    p.WaitForExit();
                    p.Dispose();
                }
                catch (Exception e)
                {
                    LogWriter.Instance.Out("LobbyCS: Port open failed:" + e.Message, LogWriter.LogLevel.ERROR);
                }
            }
            foreach (var info in infos)
            {
                try
                {
                    if (info.mapping && _upnp != null)
                    {
                        // Each mapping has its own try block, so a bad port string or a UPnP
                        // failure is logged and later entries still run.
                        _upnp.AddPortMapping(Int32.Parse(info.port), info.fwname);
                    }
                }
                catch (Exception e)
                {
                    LogWriter.Instance.Out("LobbyCS: Port open failed:" + e.Message, LogWriter.LogLevel.ERROR);
                }
            }
        }

        /// <summary>
        /// Works like AddPort in reverse: a firewall entry is processed when IsOpen returns
        /// non-null, meaning the rule exists.
        /// </summary>
        private async void DeletePort(List<PortInfo> infos)
        {
            if (LobbyConfig.Instance.OpenPort == LobbyConfig.OpenPortMode.Disable)
            {
                return;
            }

            var currentProcess = Assembly.GetEntryAssembly().Location;
            string dir = System.IO.Path.GetDirectoryName(currentProcess);
            bool need = false;
            foreach (var info in infos)
            {
                info.needToProc = false;
                if (info.firewall && new Firewall().IsOpen(System.IO.Path.Combine(dir, info.filename), info.port.ToString()) != null)
                {
                    info.needToProc = true;
                    need = true;
                }
            }
            // UPnP mappings are removed before the Keep check. In Keep mode the firewall rules
            // stay but the mappings are still deleted.
            foreach (var info in infos)
            {
                try
                {
                    if (info.mapping && _upnp != null)
                    {
                        _upnp.DeletePortMapping(Int32.Parse(info.port));
                    }
                }
                catch (Exception e)
                {
                    LogWriter.Instance.Out("LobbyCS: Port delete (DeletePort1) failed:" + e.Message, LogWriter.LogLevel.ERROR);
                }
            }
            if (LobbyConfig.Instance.OpenPort == LobbyConfig.OpenPortMode.Keep)
            {
                return;
            }
            if (need)
            {
                await OnInformation(ResourceManager.Instance.GetString("Lobby_OpenPort"));
                string arguments = "";
                foreach (var info in infos)
                {
                    if (info.needToProc && info.firewall)
                    {
                        // Closes by file and port only; for g.exe and port 5000 the text is
                        // /closeport "g.exe" "5000" followed by a space.
                        arguments += string.Format("/closeport \"{0}\" \"{1}\" ", info.filename, info.port);
                    }
                }
                try
                {
                    string scriptname = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(currentProcess), ResourceManager.Instance.GetString("Lobby_AdminProcess"));
                    var p = Process.Start(new ProcessStartInfo()
                    {
                        UseShellExecute = true,
                        FileName = "\"" + scriptname + "\"",
                        Verb = "runas",
                        Arguments = arguments,
                        ErrorDialog = true,
                        ErrorDialogParentHandle = Process.GetCurrentProcess().MainWindowHandle
                    });
                    p.WaitForExit();
                    p.Dispose();
                }
                catch (Exception e)
                {
                    LogWriter.Instance.Out("LobbyCS: port delete (DeletePort2) failed:" + e.Message, LogWriter.LogLevel.ERROR);
                }
            }
        }

        /// <summary>
        /// The launched game process; OnEndP2P sets it back to null when that process ends.
        /// </summary>
        private Process _process;

        /// <summary>
        /// Removes double quotes and trailing backslashes so the value cannot end the quoted
        /// argument it is placed in. A trailing backslash would escape the closing quote under
        /// Windows argument parsing. For example, a"b\ becomes ab. Null passes through and then
        /// concatenates as an empty string.
        /// </summary>
        private static string SanitizeArgument(string value)
        {
            if (value == null)
            {
                return value;
            }
            return value.Replace("\"", "").TrimEnd('\\');
        }

        public void StartP2P(bool host, string connectto = null)
        { 
            // A named mutex keyed on AppName detects a running game. If WaitOne(0) fails, the game
            // is already running, so a notice is shown and OnEndP2P cleans up. An abandoned mutex
            // is treated as acquired and the launch goes ahead. The handle is closed in finally on
            // every path.
            var mutex = new Mutex(false, GameInfo.Instance.AppName);
            try
            {
                if (!mutex.WaitOne(0, false))
                {
                    UIDispatcher.UIDispatch(() => {
                        MainWindow.Instance.OnInformation(string.Format(ResourceManager.Instance.GetString("AlreadyLaunched"), GameInfo.Instance.AppName));
                    });
                    OnEndP2P(null, null);
                    return;
                }
            }
            catch (AbandonedMutexException)
            {
            }
            finally
            {
                mutex.Close();
            }

            try
            {
                string scriptname = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), GameInfo.Instance.FileName);
                var startinfo = new ProcessStartInfo();
                startinfo.UseShellExecute = true;
                startinfo.FileName = "\"" + scriptname + "\"";
                // Host mode gives /host /user "name" /color "color". Connect mode gives /connect
                // "address" /user "name" /color "color". The user and color come from LobbyConfig,
                // not from the PlayerName and PlayerColor properties.
                if (host)
                {
                    startinfo.Arguments = "/host";
                }
                else
                {
                    startinfo.Arguments = "/connect \"" + SanitizeArgument(connectto) + "\"";
                }

                startinfo.Arguments += " /user \"" + SanitizeArgument(LobbyConfig.Instance.PlayerName) + "\"";
                startinfo.Arguments += " /color \"" + LobbyConfig.Instance.PlayerColor.ToString() + "\"";
                startinfo.ErrorDialog = true;
                startinfo.ErrorDialogParentHandle = Process.GetCurrentProcess().MainWindowHandle;
                _process = Process.Start(startinfo);
                // Exited is raised only when EnableRaisingEvents is true. When the game closes,
                // OnEndP2P runs and releases the lobby's ports.
                _process.EnableRaisingEvents = true;
                _process.Exited += OnEndP2P;
            }
            catch (Exception e)
            {
                LogWriter.Instance.Out("P2PClient: Setting firewall failed:" + e.Message, LogWriter.LogLevel.ERROR);
                UIDispatcher.UIDispatch(() =>
                {
                    MainWindow.Instance.OnError(string.Format(ResourceManager.Instance.GetString("ErrorLaunch"), GameInfo.Instance.AppName));
                });
                OnEndP2P(null, null);
            }
        }

        /// <summary>
        /// Shared by the process Exited event and both failure paths in StartP2P, so every way out
        /// of a launch clears _process and calls Cancel.
        /// </summary>
        private void OnEndP2P(object sender, EventArgs e)
        {
            _process = null;
            Cancel();
        }
    }
}
