/*
 * Lobby client window built on LobbyConnect. LobbyConnect's callbacks arrive off the UI thread,
 * and BeginInvoke forwards them to ShowMessage and ShowLists. ShowLists rebuilds the room and
 * member lists under lock(lobby) and keeps roomNames in step with listRooms. That lets a selected
 * row be mapped back to a bare room name, without the marks added for display.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Lobby
{
	/// <summary>
	/// Main window: rooms, members of the current room, chat, and the room and logout commands.
	/// Main also starts the program: config, server list, FormLogin, then this form logs in.
	/// </summary>
	public class FormLobby : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListBox	listRooms;
		private System.Windows.Forms.ListBox	listMembers;
		private System.Windows.Forms.TextBox	textLog;
		private System.Windows.Forms.TextBox	editMessage;
		private System.Windows.Forms.Button		btnSend;
		private System.Windows.Forms.TextBox	editRoomName;
		private System.Windows.Forms.TextBox	editRoomPassword;
		private System.Windows.Forms.Button		btnCreateRoom;
		private System.Windows.Forms.Button		btnJoinRoom;
		private System.Windows.Forms.Button		btnQuitRoom;
		private System.Windows.Forms.Button		btnLogout;
		private LobbyConnect lobby;
		/// <summary>
		/// Plain room names, in the same order as the listRooms rows. The rows carry a password
		/// mark and a member count, so they cannot be sent back as names.
		/// </summary>
		private ArrayList roomNames = new ArrayList();

		public FormLobby(LobbyConnect lobby)
		{
			InitializeComponent();

			this.lobby = lobby;
			// Both run on the receive thread (and Logout's on this one). BeginInvoke, not Invoke:
			// the receive thread holds lock(lobby), which the buttons' calls also take.
			lobby.addMessage = new LobbyConnect.AddMessage(OnAddMessage);
			lobby.updateMember = new LobbyConnect.UpdateMember(OnUpdateMember);
		}

		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
		static void Main()
		{
			LobbyConnect lobby = new LobbyConnect();
			lobby.LoadConfig();

			ArrayList servers;
			// Without a server list the program exits before any window is shown.
			if (!lobby.GetServers(out servers))
				return;

			FormLogin login = new FormLogin();
			login.SetServers(servers);
			login.UserHandle = lobby.Config.Handle;
			login.UsePassword = lobby.Config.UsePassword;
			login.Password = lobby.Config.Password;
			// Cancelling the login dialog exits without saving the config.
			if (login.ShowDialog() != DialogResult.OK)
				return;

			lobby.Config.Handle = login.UserHandle;
			lobby.Config.UsePassword = login.UsePassword;
			lobby.Config.Password = login.Password;
			// The login values are saved before any connection, so they persist even if the login
			// later fails.
			lobby.SaveConfig();
			lobby.Server = login.Server;

			Application.Run(new FormLobby(lobby));
		}

		private void InitializeComponent()
		{
			this.listRooms = new System.Windows.Forms.ListBox();
			this.listMembers = new System.Windows.Forms.ListBox();
			this.textLog = new System.Windows.Forms.TextBox();
			this.editMessage = new System.Windows.Forms.TextBox();
			this.btnSend = new System.Windows.Forms.Button();
			this.editRoomName = new System.Windows.Forms.TextBox();
			this.editRoomPassword = new System.Windows.Forms.TextBox();
			this.btnCreateRoom = new System.Windows.Forms.Button();
			this.btnJoinRoom = new System.Windows.Forms.Button();
			this.btnQuitRoom = new System.Windows.Forms.Button();
			this.btnLogout = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.listRooms.Location = new System.Drawing.Point(8, 8);
			this.listRooms.Size = new System.Drawing.Size(150, 238);
			this.textLog.Location = new System.Drawing.Point(166, 8);
			this.textLog.Multiline = true;
			this.textLog.ReadOnly = true;
			this.textLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textLog.Size = new System.Drawing.Size(300, 300);
			this.listMembers.Location = new System.Drawing.Point(474, 8);
			this.listMembers.Size = new System.Drawing.Size(158, 300);
			this.editRoomName.Location = new System.Drawing.Point(8, 254);
			this.editRoomName.Size = new System.Drawing.Size(150, 21);
			this.editRoomPassword.Location = new System.Drawing.Point(8, 280);
			this.editRoomPassword.PasswordChar = '*';
			this.editRoomPassword.Size = new System.Drawing.Size(150, 21);
			this.btnCreateRoom.Location = new System.Drawing.Point(8, 308);
			this.btnCreateRoom.Size = new System.Drawing.Size(48, 25);
			this.btnCreateRoom.Text = "作成";
			this.btnCreateRoom.Click += new System.EventHandler(this.btnCreateRoom_Click);
			this.btnJoinRoom.Location = new System.Drawing.Point(59, 308);
			this.btnJoinRoom.Size = new System.Drawing.Size(48, 25);
			this.btnJoinRoom.Text = "入室";
			this.btnJoinRoom.Click += new System.EventHandler(this.btnJoinRoom_Click);
			this.btnQuitRoom.Location = new System.Drawing.Point(110, 308);
			this.btnQuitRoom.Size = new System.Drawing.Size(48, 25);
			this.btnQuitRoom.Text = "退室";
			this.btnQuitRoom.Click += new System.EventHandler(this.btnQuitRoom_Click);
			this.editMessage.Location = new System.Drawing.Point(166, 312);
			this.editMessage.Size = new System.Drawing.Size(236, 21);
			this.btnSend.Location = new System.Drawing.Point(406, 310);
			this.btnSend.Size = new System.Drawing.Size(60, 25);
			this.btnSend.Text = "送信";
			this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
			this.btnLogout.Location = new System.Drawing.Point(474, 310);
			this.btnLogout.Size = new System.Drawing.Size(158, 25);
			this.btnLogout.Text = "ログアウト";
			this.btnLogout.Click += new System.EventHandler(this.btnLogout_Click);
			this.AcceptButton = this.btnSend;
			this.ClientSize = new System.Drawing.Size(640, 342);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.listRooms, this.textLog, this.listMembers, this.editRoomName, this.editRoomPassword,
				this.btnCreateRoom, this.btnJoinRoom, this.btnQuitRoom, this.editMessage, this.btnSend, this.btnLogout});
			this.Text = "ロビー";
			this.Load += new System.EventHandler(this.FormLobby_Load);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormLobby_Closing);
			this.ResumeLayout(false);
		}

		//===============================================================
		// LobbyConnect からの通知
		//===============================================================
		private void OnAddMessage(LobbyConnect.MessageType type, string message)
		{
			// Only queues the call; the message type is passed along, but ShowMessage ignores it.
			BeginInvoke(new LobbyConnect.AddMessage(ShowMessage), new object[] {type, message});
		}

		private void ShowMessage(LobbyConnect.MessageType type, string message)
		{
			textLog.AppendText(message + "\r\n");
		}

		private void OnUpdateMember()
		{
			BeginInvoke(new MethodInvoker(ShowLists));
		}

		/// <summary>
		/// 部屋一覧と、今いる部屋のメンバ一覧を表示する
		/// </summary>
		private void ShowLists()
		{
			// The lists are cleared first, so when the lobby is not logged in or has no rooms yet,
			// they simply stay empty.
			listRooms.Items.Clear();
			listMembers.Items.Clear();
			roomNames.Clear();
			lock (lobby)
			{
				if (lobby.GetRooms() == null || !lobby.IsLogin())
					return;
				foreach (Room r in lobby.GetRooms())
				{
					roomNames.Add(r.Name);
					// A room "A" with a password and two members shows as "A * (2)", while
					// roomNames gets just "A".
					listRooms.Items.Add(r.Name + (r.Password ? " *" : "") + " (" + r.GetMembers().Count + ")");
				}
				if (lobby.CurrentRoom == null)
					return;
				foreach (string handle in lobby.CurrentRoom.GetMembers())
				{
					Member m = lobby.GetMember(handle);
					// A handle with no known member is still listed, without a status.
					listMembers.Items.Add(m == null ? handle : handle + "  " + lobby.CreateStatusString(m));
				}
			}
		}

		//===============================================================
		// 操作
		//===============================================================
		private void FormLobby_Load(object sender, System.EventArgs e)
		{
			lobby.Login();
		}

		private void FormLobby_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			lobby.Logout();
		}

		private void btnSend_Click(object sender, System.EventArgs e)
		{
			// Nothing is sent while logged out, outside a room, or for an empty line, and the text
			// is kept.
			if (!lobby.IsLogin() || lobby.CurrentRoom == null || editMessage.Text == "")
				return;
			// Takes the same lock the receive thread holds while it updates the lobby.
			lock (lobby)
			{
				lobby.SendMessage(editMessage.Text);
			}
			editMessage.Text = "";
		}

		private string SelectedRoom()
		{
			// With no row selected, the typed room name is used instead, so a room can be joined
			// by name.
			if (listRooms.SelectedIndex < 0)
				return editRoomName.Text;
			return (string)roomNames[listRooms.SelectedIndex];
		}

		private void btnCreateRoom_Click(object sender, System.EventArgs e)
		{
			// Rooms are always created with an empty message.
			lobby.CreateRoom(editRoomName.Text, editRoomPassword.Text, "");
		}

		private void btnJoinRoom_Click(object sender, System.EventArgs e)
		{
			lobby.JoinRoom(SelectedRoom(), editRoomPassword.Text);
		}

		private void btnQuitRoom_Click(object sender, System.EventArgs e)
		{
			// Quitting outside a room sends nothing.
			if (lobby.CurrentRoom != null)
				lobby.QuitRoom(lobby.CurrentRoom.Name);
		}

		private void btnLogout_Click(object sender, System.EventArgs e)
		{
			lobby.Logout();
		}
	}
}
