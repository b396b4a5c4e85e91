/*
 * Login dialog that gathers a server choice, a handle and an optional password. Callers fill it
 * through SetServers and the property setters, show it, then read DialogResult. The property
 * getters return values that are copied from the controls only when Connect is clicked, with the
 * handle and password cut to 12 characters.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Lobby
{
	/// <summary>
	/// FormLogin の概要の説明です。
	/// </summary>
	public class FormLogin : System.Windows.Forms.Form
	{
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.Windows.Forms.ComboBox	editServerName;
		private System.Windows.Forms.Label		label1;
		private System.Windows.Forms.TextBox	editHandle;
		private System.Windows.Forms.Label		label2;
		private System.Windows.Forms.CheckBox	checkPassword;
		private System.Windows.Forms.TextBox	editPassword;
		private System.Windows.Forms.Button		btnCancel;
		private System.Windows.Forms.Button		btnConnect;
		private System.Windows.Forms.MainMenu mainMenu1;
		/// <summary>
		/// Server has no setter, so this stays null unless Connect is clicked.
		/// </summary>
		private string serverName;
		private string handle;
		private bool usePassword;
		private string password;

		public FormLogin()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
		}

		// Override dispose to clean up the component list.
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormLogin));
			this.editServerName = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.editHandle = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.checkPassword = new System.Windows.Forms.CheckBox();
			this.editPassword = new System.Windows.Forms.TextBox();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnConnect = new System.Windows.Forms.Button();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.SuspendLayout();
			// 
			// editServerName
			// 
			this.editServerName.Location = new System.Drawing.Point(72, 32);
			this.editServerName.Name = "editServerName";
			this.editServerName.Size = new System.Drawing.Size(152, 22);
			this.editServerName.TabIndex = 6;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 20);
			this.label1.Text = "サーバ";
			// 
			// editHandle
			// 
			this.editHandle.Location = new System.Drawing.Point(72, 80);
			this.editHandle.Name = "editHandle";
			this.editHandle.Size = new System.Drawing.Size(152, 21);
			this.editHandle.TabIndex = 4;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 56);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(72, 20);
			this.label2.Text = "ハンドル";
			// 
			// checkPassword
			// 
			this.checkPassword.Location = new System.Drawing.Point(8, 104);
			this.checkPassword.Name = "checkPassword";
			this.checkPassword.Size = new System.Drawing.Size(108, 20);
			this.checkPassword.TabIndex = 2;
			this.checkPassword.Text = "パスワード";
			// 
			// editPassword
			// 
			this.editPassword.Location = new System.Drawing.Point(72, 128);
			this.editPassword.Name = "editPassword";
			this.editPassword.PasswordChar = '*';
			this.editPassword.Size = new System.Drawing.Size(152, 21);
			this.editPassword.TabIndex = 3;
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(113, 155);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(87, 25);
			this.btnCancel.TabIndex = 0;
			this.btnCancel.Text = "キャンセル";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnConnect
			// 
			this.btnConnect.Location = new System.Drawing.Point(26, 155);
			this.btnConnect.Name = "btnConnect";
			this.btnConnect.Size = new System.Drawing.Size(81, 25);
			this.btnConnect.TabIndex = 1;
			this.btnConnect.Text = "接続";
			this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
			// 
			// FormLogin
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 200);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnConnect);
			this.Controls.Add(this.checkPassword);
			this.Controls.Add(this.editPassword);
			this.Controls.Add(this.editHandle);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.editServerName);
			this.Controls.Add(this.label1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.Name = "FormLogin";
			this.Text = "ログイン";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Each element must be a string, because foreach casts every item. The list must hold at
		/// least one entry, since selecting index 0 of an empty combo box throws.
		/// </summary>
		public void SetServers(ArrayList servers)
		{
			foreach (string name in servers)
			{
				editServerName.Items.Add(name);
			}
			editServerName.SelectedIndex = 0;
		}
		
		//===============================================================
		// プロパティ
		//===============================================================
		public string Server
		{
			get
			{
				return serverName;
			}
		}

		public string UserHandle
		{
			get
			{
				return handle;
			}
			// Setting the handle also fills the text box, so the value becomes an editable
			// default. The getter still returns this field until Connect copies the text back.
			set
			{
				handle = value;
				editHandle.Text = handle;
			}
		}

		public bool UsePassword
		{
			get
			{
				return usePassword;
			}
			set
			{
				// The check box follows the flag. The box's state is read back into the field only
				// by the Connect handler.
				usePassword = value;
				checkPassword.CheckState = (usePassword ? CheckState.Checked : CheckState.Unchecked);
			}
		}

		public string Password
		{
			get
			{
				return password;
			}
			set
			{
				password = value;
				editPassword.Text = password;
			}
		}

		//===============================================================
		// メソッド
		//===============================================================
		/// <summary>
		/// 接続
		/// </summary>
		private void btnConnect_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
			// The controls are copied into the fields here and nowhere else, so every getter
			// reflects the dialog only after Connect.
			this.serverName = this.editServerName.Text;
			this.handle = this.editHandle.Text;
			// A handle longer than 12 characters is cut, so "abcdefghijklmnop" (16 characters)
			// becomes "abcdefghijkl". The password below is cut the same way.
			if (this.handle.Length > 12)
				this.handle = this.handle.Substring(0,12);
			this.usePassword = (this.checkPassword.CheckState == CheckState.Checked);
			this.password = this.editPassword.Text;
			if (this.password.Length > 12)
				this.password = this.password.Substring(0,12);
			Close();
		}

		/// <summary>
		/// キャンセル
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// Cancel leaves the fields untouched, so the getters keep returning whatever the
			// setters were given.
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}
	}
}
