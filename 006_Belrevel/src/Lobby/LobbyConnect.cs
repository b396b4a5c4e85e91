/*
 * Client for a line-based lobby server. It fetches server entries over HTTP, connects by TCP, and
 * keeps member and room lists updated from server commands. Each message is a command-name line, a
 * count line and that many argument lines, all in Shift_JIS. Login opens the socket, sends a join,
 * and starts two threads: a receive thread that dispatches commands through a name-to-handler
 * table, and a keep-alive thread. Both threads take lock(this) around sends and handlers. The
 * login flag turns on only when the server answers "connected", and EndConnect stops both threads
 * before any new connection.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Lobby
{
	public class LobbyConnect
	{
		/// <summary>
		/// Sent as the first argument of the join command in Login.
		/// </summary>
		private int VERSION = 103;

		#region SEARCH_CGI
		/// <summary>
		/// The AppSettings entry SEARCH_CGI overrides this address. The literal is used only when
		/// that setting is absent.
		/// </summary>
		private string SEARCH_CGI = System.Configuration.ConfigurationManager.AppSettings["SEARCH_CGI"] ?? "http://lobby.example/cgi-bin/lobby_location.pl";
		#endregion

		// ゲーム名
		private string gameName;

		// ホスト名
		private string host;

		// 状態
		private string status;

		// ポート番号
		private int port;

		// 設定情報
		private LobbyConfig config;

		// 部屋情報
		private Room currentRoom;

		// メンバ
		private ArrayList members;

		// 部屋一覧
		private ArrayList rooms;

		// ソケット
		private Socket socket;

		// ネットワークストリーム
		private NetworkStream networkStream;

		// 送信用ストリーム
		private StreamWriter writer;

		// 受信用ストリーム
		private StreamReader reader;

		// 受信処理テーブル
		private Hashtable receiveTable;

		// ログイン
		private bool login = false;

		// 終了イベント
		private bool endEvent = false;

		/// <summary>
		/// A handler gets the whole received list, count line included. Returning false ends the
		/// receive loop.
		/// </summary>
		private delegate bool OnReceive(ArrayList commands);

		public delegate void AddMessage(MessageType type, string message);
		public delegate void UpdateMember();
	
		public enum MessageType
		{
			System,
			Chat
		};
		/// <summary>
		/// Handlers call both callbacks directly, so they must be assigned before Login.
		/// </summary>
		public AddMessage addMessage;
		public UpdateMember updateMember;

		private Thread receiveThread;
		private Thread pingThread;
		private ManualResetEvent receiveEndEvent;
		private ManualResetEvent pingEndEvent;
		
		public LobbyConnect()
		{
			config = new LobbyConfig();

			receiveTable = new Hashtable();
			// Keys are command names exactly as received. A command whose name is not in the table
			// is read and then ignored.
			receiveTable["connected"] = new OnReceive(OnConnected);
			receiveTable["disconnected"] = new OnReceive(OnDisconnected);
			receiveTable["error"] = new OnReceive(OnError);
			receiveTable["system"] = new OnReceive(OnSystem);
			receiveTable["shutdown"] = new OnReceive(OnShutdown);
			receiveTable["join"] = new OnReceive(OnJoin);
			receiveTable["change"] = new OnReceive(OnChange);
			receiveTable["member"] = new OnReceive(OnMember);
			receiveTable["bye"] = new OnReceive(OnBye);
			receiveTable["send"] = new OnReceive(OnSend);
			receiveTable["host"] = new OnReceive(OnHost);
			receiveTable["connect"] = new OnReceive(OnConnect);
			receiveTable["gamestart"] = new OnReceive(OnGameStart);
			receiveTable["gameover"] = new OnReceive(OnGameOver);
			receiveTable["createroom"] = new OnReceive(OnCreateRoom);
			receiveTable["destroyroom"] = new OnReceive(OnDestroyRoom);
			receiveTable["joinroom"] = new OnReceive(OnJoinRoom);
			receiveTable["quitroom"] = new OnReceive(OnQuitRoom);
			receiveTable["room"] = new OnReceive(OnRoom);

			status = "";
		}

		/// <summary>
		/// ロビーサーバ情報を取得します。
		/// </summary>
		public bool GetServers(out ArrayList listServers)
		{
			listServers = new ArrayList();
			
			try
			{
				HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(SEARCH_CGI);
				request.Timeout = 10000;
				request.Method = "GET";

				HttpWebResponse response = (HttpWebResponse)request.GetResponse();
				Stream stream = response.GetResponseStream();
				// The body is read as Shift_JIS and split on ';', and each piece is meant for the
				// Server setter. A trailing ';' yields a final empty entry.
				StreamReader reader = new StreamReader(stream, Encoding.GetEncoding("shift_jis"));
				string str = reader.ReadToEnd();
				reader.Close();

				string[] lines = str.Split(";".ToCharArray());
				foreach (string line in lines)
				{
					// ロビーサーバ情報をリストに追加
					listServers.Add(line);
				}
				return true;
			}
			catch (System.Exception ex)
			{
				// On any failure the list stays empty and the error text is shown to the user.
				MessageBox.Show("ロビーサーバの検索に失敗しました[" + ex.Message + "]");
				return false;
			}
		}

		/// <summary>
		/// ログインしているか
		/// </summary>
		/// <returns>ログインしている場合はtrue</returns>
		public bool IsLogin()
		{
			return login;
		}

		/// <summary>
		/// サーバを登録します。
		/// </summary>
		public string Server
		{
			set
			{
				// Text before the first '[' becomes the game name, and text inside brackets
				// becomes "host:port". For "Name[h:5000]" the game name is "Name", the host is "h"
				// and the port is 5000. Text after ']' is dropped, and a second bracketed group is
				// appended to the first.
				char[] str = value.ToCharArray();
				gameName = "";
				string sub = "";
				bool flag = false;
				bool first = true;

				for (int i=0; i<str.Length; i++)
				{
					if (str[i] == '[')
					{
						flag = true;
						first = false;
						continue;
					}
					else if (str[i] == ']')
					{
						flag = false;
						continue;
					}
					
					if (flag)
						sub += str[i];
					else if (first)
						gameName += str[i];
				}
				string[] hostport = sub.Split(":".ToCharArray());

				// Without a colon the old host and port stay, although gameName has already been
				// replaced.
				if (hostport.Length < 2)
				{
					MessageBox.Show("ロビーサーバがみつかりません");
					return;
				}

				host = hostport[0];
				// A non-numeric port throws FormatException out of the setter.
				port = Int32.Parse(hostport[1]);
			}
		}
		
		/// <summary>
		/// コンフィグを取得します。
		/// </summary>
		public LobbyConfig Config
		{
			get
			{
				return config;
			}
		}
		
		/// <summary>
		/// 状態を設定・取得する
		/// </summary>
		public string Status
		{
			get
			{
				return status;
			}
			set
			{
				status = value;
			}
		}

		/// <summary>
		/// 現在入場している部屋名を取得する
		/// </summary>
		public Room CurrentRoom
		{
			get
			{
				return currentRoom;
			}
		}

		/// <summary>
		/// 部屋一覧を取得する
		/// </summary>
		/// <returns>部屋一覧</returns>
		public ArrayList GetRooms()
		{
			return rooms;
		}
		
		/// <summary>
		/// 部屋を取得する
		/// </summary>
		/// <returns>部屋</returns>
		private Room GetRoom(string name)
		{
			Room r = new Room();
			r.Name = name;

			// The probe room carries only the name and is compared with Room.CompareTo. This works
			// only while rooms stays sorted, and both handlers that add rooms call Sort
			// afterwards.
			int index = rooms.BinarySearch(0, rooms.Count, r, null);
			if (index < 0)
			{
				return null;
			}

			return (Room)rooms[index];
		}
		
		/// <summary>
		/// メンバを取得する
		/// </summary>
		/// <returns>メンバ</returns>
		public Member GetMember(string handle)
		{
			Member m = new Member();
			m.Handle = handle;

			// The probe carries only the handle and is searched with the members' own ordering.
			// For this reason every path that adds or renames members sorts the list afterwards.
			int index = members.BinarySearch(0, members.Count, m, null);
			if (index < 0)
			{
				return null;
			}

			return (Member)members[index];
		}
		
		/// <summary>
		/// ステータスを取得する
		/// </summary>
		/// <returns>ステータス</returns>
		public string CreateStatusString(Member member)
		{
			string statusString = "";

			// Start is tested first, so a host in a match shows as playing. A member snapshot marks
			// Connect before the connect command names its host, so ConnectTo may still be null.
			// A host with 2 connected members shows "ホスト（3人）", counting itself.
			if (member.Start)
			{
				statusString = "対戦中";
				if (member.Host)
					statusString += "（ホスト）";
				else
					statusString += "（" + member.ConnectTo?.Handle + "）";
			}
			else if (member.Host)
				statusString = "ホスト（" + (CountJoinMembers(member)+1) + "人）";
			else if (member.Connect)
				statusString = "接続中（" + member.ConnectTo?.Handle + "）";
			else
				statusString = member.Status;

			return statusString;
		}
		
		/// <summary>
		/// 参加人数を数える
		/// </summary>
		/// <returns>ステータス</returns>
		private int CountJoinMembers(Member member)
		{
			int count = 0;
			
			foreach (Member m in members)
			{
				// Counts connected members whose ConnectTo is this member, so the host itself is
				// not included.
				if (m.Connect && m.ConnectTo == member)
					count++;
				}

			return count;
		}

		/// <summary>
		/// ローカルサーバにコマンドを送信します。
		/// </summary>
		private void SendCommands(ArrayList commands)
		{
			// Once endEvent is set, sends are dropped silently. This stops the ping thread and
			// other callers from writing during shutdown.
			if (endEvent)
				return;

			// The command ["p"] goes out as the two lines "p" and "0".
			writer.WriteLine(commands[0]);
			writer.WriteLine(commands.Count-1);

			for (int i=1; i<commands.Count; i++)
				writer.WriteLine(commands[i]);
			
			writer.Flush();
		}

		/// <summary>
		/// ローカルサーバからコマンドを受信します。
		/// </summary>
		private void ReceiveCommands(out ArrayList commands)
		{
			commands = new ArrayList();
			// A null first line means the stream ended, and the caller then gets an empty list.
			string cmd = reader.ReadLine();

			// 切断された場合はreader.ReadLineがnullで戻ってくるか
			// socketの例外が発生する
			// 通信中エラーなとき
			if (cmd == null)
			{
				return;
			}

			commands.Add(cmd);
			string length = reader.ReadLine();
			// The count line is kept at index 1, so every handler reads its first argument at
			// index 2.
			commands.Add(length);
			// A non-numeric count throws, which ends the receive loop through its catch.
			int count = Int32.Parse(length);
			for (int i=0; i<count; i++)
			{
				string str = reader.ReadLine();
				// If the stream ends midway, the partial list is still dispatched.
				if (str == null)
				{
					break;
				}
				commands.Add(str);
			}
		}

		/// <summary>
		/// サーバからデータを受信する
		/// </summary>
		private void receive()
		{
			try
			{
				while(true)
				{
					if (endEvent)
						break;
				
					// コマンドの受信
					ArrayList commands;
					ReceiveCommands(out commands);

					if (commands.Count > 0)
					{
						// ハッシュテーブルから受信用処理を取得
						OnReceive func = (OnReceive)receiveTable[commands[0]];
						// Handlers run under lock(this), the same lock that senders take, so a
						// handler never overlaps a send.
						if (func != null)
						{
							// 受信用処理実行
							lock(this)
							{
								// A false result, from a disconnected or error command, leaves the
								// loop without reading further.
								if (!func(commands))
									break;
							}
						}
					}

					// The 100 ms pause follows every pass, including an empty read at end of
					// stream. A closed stream is therefore polled until endEvent is set.
					Thread.Sleep(100);
				}
			 }
			catch (System.Exception)
			{
				// Any exception marks the connection lost and clears the login flag. One such case
				// is a read failing because EndConnect closed the socket.
				socket = null;
				OnDisconnected(new ArrayList());
			}
			finally
			{
				// Signalling here lets the WaitOne in EndConnect return however the loop ended.
				receiveEndEvent.Set();
				receiveThread = null;
			}
		}

		#region 死活チェック
		// サーバに死生チェック要求を送信する
		private void ping()
		{
			try
			{
				int timer = 0;
				while(true)
				{
					if (endEvent)
						break;

					// 1秒待つ
					Thread.Sleep(1000);
					timer++;
					// The keep-alive "p" is sent once every 60 one-second ticks.
					if (timer >= 60)
					{
						ArrayList commands = new ArrayList();
						commands.Add("p");

						// コマンド送信
						lock (this)
						{
							SendCommands(commands);
						}
						timer = 0;
					}
				}
			}
			catch (System.Exception)
			{
				// A failed send ends this thread and clears the login flag, the same way a receive
				// failure does.
				socket = null;
				OnDisconnected(new ArrayList());
			}
			finally
			{
				pingEndEvent.Set();
				pingThread = null;
			}
		}
		#endregion

		#region ロビーサーバのコマンド
		/// <summary>
		/// ログイン処理
		/// </summary>
		public void Login()
		{
			// Until "connected" arrives, IsLogin is still false, so a repeated call tears down the
			// pending connection and starts over.
			if (IsLogin())
				return;

			try
			{
				// Any earlier socket is closed and both old threads are waited on before new ones
				// are made. This keeps two receive loops from ever sharing the fields.
				EndConnect();

				IPAddress[] addr = Dns.GetHostEntry(host).AddressList;
				if (addr.Length == 0)
				{
					MessageBox.Show("ロビーサーバがみつかりません");
					return;
				}

				// Only the first resolved address is tried.
				IPEndPoint endPoint = new IPEndPoint(addr[0], port);

				socket = new Socket(
					AddressFamily.InterNetwork,
					SocketType.Stream,
					ProtocolType.Tcp);

				socket.Connect(endPoint);

				networkStream = new NetworkStream(socket);
				writer = new StreamWriter(networkStream, Encoding.GetEncoding("shift_jis"));
				reader = new StreamReader(networkStream, Encoding.GetEncoding("shift_jis"));
				
				// The join arguments come in this order: version, an empty field, game name,
				// handle, the password (or empty when UsePassword is off), a fixed field, status,
				// and a final empty field.
				ArrayList commands = new ArrayList();
				commands.Add("join");
				commands.Add(VERSION.ToString());
				commands.Add("");
				commands.Add(gameName);
				commands.Add(config.Handle);
				commands.Add(config.UsePassword ? config.Password : "");
				commands.Add("000000");
				commands.Add(status);
				commands.Add("");

				lock (this)
				{
					SendCommands(commands);
					endEvent = false;
				}
			}
			catch (SocketException ex)
			{
				MessageBox.Show("ロビーサーバがみつかりません[" + ex.Message + "]");
				return;
			}

			// The lists are replaced only after the socket opens. A failed connect returns first
			// and keeps the old lists.
			members = new ArrayList();
			rooms = new ArrayList();

			// New unsignalled events are made for each login, and each thread sets its own event
			// on exit.
			receiveEndEvent = new ManualResetEvent(false);
			pingEndEvent = new ManualResetEvent(false);

			// スレッドスタート
			receiveThread = new Thread(new ThreadStart(receive));
			receiveThread.Start();

			pingThread = new Thread(new ThreadStart(ping));
			pingThread.Start();
		}
		
		/// <summary>
		/// ログアウト処理
		/// </summary>
		public void Logout()
		{
			if (!IsLogin())
				return;
		
			ArrayList commands = new ArrayList();
			commands.Add("bye");

			lock (this)
			{
				// The bye is sent before EndConnect, because EndConnect closes the socket the
				// writer uses.
				SendCommands(commands);
			}

			EndConnect();

			members.Clear();
			updateMember();
		}
		
		/// <summary>
		/// 部屋の新規作成
		/// </summary>
		/// <returns></returns>
		public bool CreateRoom(string name, string password, string message)
		{
			if (!IsLogin())
				return false;

			// An empty name is refused with a message. A request for the room already entered
			// returns false without sending anything.
			if (name == "")
			{
				MessageBox.Show("部屋名が不正です。");
				return false;
			}

			if (currentRoom != null)
				if (name == currentRoom.Name)
					return false;
			
			ArrayList commands = new ArrayList();
			commands.Add("createroom");
			commands.Add(name);
			commands.Add(password);
			commands.Add(message);

			// コマンド送信
			lock (this)
			{
				SendCommands(commands);
			}

			// True means only that the request went out. The room appears in the list when the
			// server sends createroom.
			return true;
		}
		
		/// <summary>
		/// 部屋に入る
		/// </summary>
		/// <returns></returns>
		public bool JoinRoom(string name, string password)
		{
			if (!IsLogin())
				return false;

			if (currentRoom != null)
				if (name == currentRoom.Name)
					return false;

			ArrayList commands = new ArrayList();
			commands.Add("joinroom");
			commands.Add(config.Handle);
			commands.Add(name);
			commands.Add(password);

			// コマンド送信
			lock (this)
			{
				SendCommands(commands);
			}

			return true;
		}
		
		/// <summary>
		/// 部屋から退室する
		/// </summary>
		/// <returns></returns>
		public void QuitRoom(string name)
		{
			if (!IsLogin())
				return;
			
			ArrayList commands = new ArrayList();
			commands.Add("quitroom");
			commands.Add(name);

			// コマンド送信
			lock (this)
			{
				SendCommands(commands);
			}
		}
		
		/// <summary>
		/// 通信終了処理
		/// </summary>
		private void EndConnect()
		{
			// Setting endEvent first makes both loops exit and SendCommands stop writing. Closing
			// the socket then unblocks a ReadLine that is waiting in the receive thread.
			endEvent = true;
		
			// 通信終了処理
			if (socket != null)
			{
				socket.Close();
				socket = null;
			}

			// スレッド終了待ち
			if (receiveThread != null)
			{
				// Each thread nulls its field only after setting its event. A non-null field
				// therefore means the event is set or will be, so the wait cannot hang on a thread
				// that has already finished.
				receiveEndEvent.WaitOne();
				receiveEndEvent.Reset();
			}
			if (pingThread != null)
			{
				pingEndEvent.WaitOne();
				pingEndEvent.Reset();
			}
		
			// endEvent is cleared again so the next Login can send, and OnDisconnected drops the
			// login flag.
			endEvent = false;
			OnDisconnected(new ArrayList());
		}
		#endregion
		
		#region コマンド実行処理
		#region チャット
		/// <summary>
		/// チャットメッセージの送信
		/// </summary>
		public void SendMessage(string message)
		{
			ArrayList commands = new ArrayList();
			commands.Add("send");
			commands.Add(message);
			// This needs a current room, which only OnJoinRoom sets.
			commands.Add(currentRoom.Name);
			lock (this)
			{
				SendCommands(commands);
			}

			// Your own message is shown here at once, because OnSend skips lines whose handle
			// equals config.Handle.
			string text = "[" + config.Handle + "] " + message;
			addMessage(MessageType.Chat, text);
		}
		#endregion

		#region コンフィグ
		public void LoadConfig()
		{
			config.Load();
		}
		
		public void SaveConfig()
		{
			config.Save();
		}
		#endregion
		#endregion
		
		#region コマンド受信処理(Login用)
		private bool OnConnected(ArrayList commands)
		{
			// Only the server's connected reply turns login on. IsLogin gates logout and every
			// room request.
			login = true;
			return true;
		}
		private bool OnDisconnected(ArrayList commands)
		{
			login = false;
			// Returning false also lets receive stop its loop when a disconnected command arrives.
			return false;
		}
		#endregion

		#region コマンド受信処理(共通)
		private bool OnError(ArrayList commands)
		{
			// The server's error text at index 2 is shown. Login is then dropped and the receive
			// loop ends.
			MessageBox.Show((string)commands[2]);
			OnDisconnected(new ArrayList());
			return false;
		}
		private bool OnSystem(ArrayList commands)
		{
			// Each argument line becomes one system message.
			for (int i = 2; i < commands.Count; i++)
			{
				string message = "[message] " + commands[i];

				addMessage(MessageType.System, message);
			}
			return true;
		}
		private bool OnShutdown(ArrayList commands)
		{
			return true;
		}
		#endregion

		#region コマンド受信処理(メンバ用)
		/// <summary>
		/// ログイン
		/// </summary>
		/// <returns></returns>
		private bool OnJoin(ArrayList commands)
		{
			// A join carries the handle at index 3 and the status at index 5. The new member
			// starts with its host, connect and start flags all off.
			string handle = (string)commands[3];
			string status = (string)commands[5];

			Member member = new Member();
			member.Handle = handle;
			member.Status = status;
			member.Host = false;
			member.Connect = false;
			member.Start = false;

			members.Add(member);
			members.Sort();
	
			return true;
		}
		/// <summary>
		/// ハンドル名，ステータスの変更
		/// </summary>
		/// <returns></returns>
		private bool OnChange(ArrayList commands)
		{
			// The old handle at index 2 finds the entry, which then gets the new handle and
			// status. Re-sorting keeps the binary search valid after the rename.
			string ohandle = (string)commands[2];
			string nhandle = (string)commands[3];
			string status = (string)commands[5];

			// その人を探して
			Member m = GetMember(ohandle);
			if (m != null)
			{
				m.Handle = nhandle;
				m.Status = status;
			}
			
			// ソートしておいて
			members.Sort();
			updateMember();

			return true;
		}
		/// <summary>
		/// 参加者一覧
		/// </summary>
		/// <returns></returns>
		private bool OnMember(ArrayList commands)
		{
			// Memberをクリアして新規に作成
			members.Clear();

			// Index 2 gives the number of lines per member and index 3 the member count. Block n
			// starts at 4 + n * range. Within a block, the handle is at offset 1, the host,
			// connect and start flags at offsets 2 to 4, and the status at offset 6. With range 7,
			// the second member's handle is at 4 + 7 + 1 = 12.
			int range = Int32.Parse((string)commands[2]);
			int num = Int32.Parse((string)commands[3]);

			// The long product keeps range * num from overflowing int before the size check. A bad
			// header throws, which ends the receive loop.
			if (num > 0 && (range <= 0 || 4 + (long)range * num > commands.Count))
			{
				throw new FormatException();
			}

			for (int n = 0; n < num; n++)
			{
				string handle = (string)commands[4 + n * range + 1];
				string host = (string)commands[4 + n * range + 2];
				string connect = (string)commands[4 + n * range + 3];
				string start = (string)commands[4 + n * range + 4];
				string status = (string)commands[4 + n * range + 6];
			
				Member member = new Member();
				member.Handle = handle;
				member.Status = status;
				// Each flag is true only for its exact keyword; any other text means false.
				member.Host = (host == "host");
				member.Connect = (connect == "connect");
				member.Start = (start == "start");

				members.Add(member);
			}
			members.Sort();

			updateMember();
			
			return true;
		}
		/// <summary>
		/// ログアウト
		/// </summary>
		/// <returns></returns>
		private bool OnBye(ArrayList commands)
		{
			// その人を探して
			string handle = (string)commands[2];

			// A handle that is not in the list is ignored.
			Member m = GetMember(handle);
			if (m != null)
			{
				members.Remove(m);
			}

			return true;
		}
		/// <summary>
		/// チャットメッセージの受信
		/// </summary>
		/// <returns></returns>
		private bool OnSend(ArrayList commands)
		{
			string handle = (string)commands[2];
			string message = (string)commands[3];

			if (handle != config.Handle)
			{
				string text = "[" + handle + "] " + message;
				addMessage(MessageType.Chat, text);
			}

			return true;
		}
		private bool OnHost(ArrayList commands)
		{
			string handle = (string)commands[2];

			Member member = GetMember(handle);
			if (member != null)
			{
				// Only the host flag is set here; gameover clears it.
				member.Host = true;
			}
			
			updateMember();

			return true;
		}
		private bool OnConnect(ArrayList commands)
		{
			string from = (string)commands[2];
			string to = (string)commands[3];

			Member member1 = GetMember(from);
			Member member2 = GetMember(to);

			// Only the first member is marked, and only when both handles are known. This lets
			// CountJoinMembers count it toward the second member.
			if (member1 != null && member2 != null)
			{
				member1.Connect = true;
				member1.ConnectTo = member2;
			}
			
			updateMember();

			return true;
		}
		private bool OnGameStart(ArrayList commands)
		{
			string handle = (string)commands[2];

			Member member = GetMember(handle);
			if (member != null)
			{
				member.Start = true;
			}
			
			updateMember();

			return true;
		}
		private bool OnGameOver(ArrayList commands)
		{
			string handle = (string)commands[2];

			Member member = GetMember(handle);
			if (member != null)
			{
				// Gameover resets all three flags and the link, so the member shows its plain
				// status again.
				member.Host = false;
				member.Connect = false;
				member.Start = false;
				member.ConnectTo = null;
			}
			
			updateMember();

			return true;
		}
		#endregion
		#region コマンド受信処理(部屋用)
		private bool OnCreateRoom(ArrayList commands)
		{
			Room r = new Room();
			r.Name = (string)commands[2];
			// A value of "ON" at index 3 marks the room as password-protected.
			r.Password = ((string)commands[3] == "ON");
			rooms.Add(r);
			rooms.Sort();

			updateMember();

			return true;
		}
		
		private bool OnDestroyRoom(ArrayList commands)
		{
			string name = (string)commands[2];

			Room r = GetRoom(name);
			if (r != null)
			{
				rooms.Remove(r);
			}

			updateMember();

			return true;
		}
		
		private bool OnJoinRoom(ArrayList commands)
		{
			string name = (string)commands[2];
			string handle = (string)commands[3];
			
			Room r = GetRoom(name);
			if (r != null)
			{
				// When the joiner is this user, that room becomes current. The message below then
				// appears both for your own entry and for later joiners of the same room. An empty
				// room name drops the room part of the text.
				if (config.Handle == handle)
					currentRoom = r;

				if (currentRoom == r)
				{
					string text = handle + "が";
					if (name != "")
						text += name + "に";
					text += "参加しました";
					
					addMessage(MessageType.System, text);
				}
				
				// The handle is added even if it is already listed, because AddMember keeps
				// duplicates.
				r.AddMember(handle);
			}
			
			updateMember();

			return true;
		}
		
		private bool OnQuitRoom(ArrayList commands)
		{
			string name = (string)commands[2];
			string handle = (string)commands[3];
			
			Room r = GetRoom(name);
			if (r != null)
			{
				// Only departures from the current room are announced.
				if (r == currentRoom)
				{
					string text = handle + "が" + name + "から退席しました";
					addMessage(MessageType.System, text);
				}

				r.RemoveMember(handle);
			}
			
			updateMember();

			return true;
		}
		
		private bool OnRoom(ArrayList commands)
		{
			// After the room count at index 2, each room has a length line, that many lines of
			// room fields (the name, then the "ON" password flag), a member count, and the
			// handles. For "1","2","R","ON","1","a" starting at index 2: len 2 is read at 3, the
			// name at 4, the flag at 5, then pos jumps to 6 for member count 1, and the handle "a"
			// is read at 7.
			int pos = 2;
			rooms.Clear();

			int num = Int32.Parse((string)commands[pos]);
			pos++;

			for (int i=0; i<num; i++)
			{
				Room r = new Room();

				int len = Int32.Parse((string)commands[pos]);
				pos++;

				// This check guarantees that the member-count line at start exists. The long sum
				// avoids int overflow.
				if (len < 0 || (long)pos + len >= commands.Count)
				{
					throw new FormatException();
				}

				int start = pos+len;

				r.Name = (string)commands[pos];
				pos++;

				r.Password = ((string)commands[pos] == "ON");

				// Jumping to start skips any room fields beyond the two that were read.
				pos = start;

				int memnum = Int32.Parse((string)commands[pos]);
				pos++;

				if (memnum > 0 && (long)pos + memnum > commands.Count)
				{
					throw new FormatException();
				}

				for (int n=0; n<memnum; n++)
				{
					string handle = (string)commands[pos];
					r.AddMember(handle);
					pos++;
				}

				rooms.Add(r);
				rooms.Sort();
			}

			return true;
		}
		#endregion
	}
}
