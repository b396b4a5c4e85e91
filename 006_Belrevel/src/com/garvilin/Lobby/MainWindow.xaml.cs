using System;
using System.IO;
using System.Media;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using com.garvilin.Common.IO;
using com.garvilin.Common.Net;
using com.garvilin.Common.Resource;
using com.garvilin.Common.UI;
using com.garvilin.Lobby.game;

namespace com.garvilin.Lobby
{
	/// <summary>
	/// The one window: shows PageMain, reports errors and notices, passes Enter (402) and Escape
	/// (407) to the shown IKeyboardListener, and sets the player away after IdleTime minutes
	/// without input.
	/// </summary>
	public partial class MainWindow : Window
	{
		public static MainWindow Instance { get; private set; }

		private DispatcherTimer _idle;
		private bool _idleOn;

		[DllImport("user32.dll")]
		private static extern bool FlashWindow(IntPtr hwnd, bool invert);

		public MainWindow()
		{
			Instance = this;
			InitializeComponent();
			Title = ResourceManager.Instance.GetString("Title");
			Navigate(PageMain.Instance());
		}

		public void Navigate(Page page)
		{
			_frame.Navigate(page);
		}

		/// <summary>
		/// Safe from any thread.
		/// </summary>
		public void OnError(string message)
		{
			Dispatcher.BeginInvoke(new Action(() => MessageBox.Show(this, message, Title, MessageBoxButton.OK, MessageBoxImage.Error)));
		}

		/// <summary>
		/// Safe from any thread; the task ends when the notice is closed.
		/// </summary>
		public Task OnInformation(string message)
		{
			return Dispatcher.InvokeAsync(() => { MessageBox.Show(this, message, Title, MessageBoxButton.OK, MessageBoxImage.Information); }).Task;
		}

		public void InitIdle()
		{
			if (_idle == null) {
				_idle = new DispatcherTimer();
				_idle.Tick += OnIdle;
			}
			_idleOn = true;
			ResetIdle();
		}

		public void EndIdle()
		{
			_idleOn = false;
			if (_idle != null) {
				_idle.Stop();
			}
		}

		public void ResetIdle()
		{
			if (!_idleOn || LobbyConfig.Instance.IdleTime <= 0) {
				return;
			}
			_idle.Stop();
			_idle.Interval = TimeSpan.FromMinutes(LobbyConfig.Instance.IdleTime);
			_idle.Start();
		}

		private void OnIdle(object sender, EventArgs e)
		{
			_idle.Stop();
			var lobby = LobbyCS.Instance;
			if (lobby == null || lobby.ClientInstance == null || lobby.ClientInstance.LocalMember == null) {
				return;
			}
			var config = LobbyConfig.Instance;
			lobby.ClientInstance.Change(((int)LobbyBase.PROPERTY.LOBBY).ToString(), config.PlayerName, config.PlayerName, config.PlayerPassword, config.PlayerColor, ResourceManager.Instance.GetString("StatusAway"), lobby.PlayerInfo, config.PlayerLink);
		}

		/// <summary>
		/// name is "keyword" or "button": the file named by SoundKeyword or SoundButton in the
		/// FolderSound folder of the write path.
		/// </summary>
		public void PlaySound(string name)
		{
			string file = ResourceManager.Instance.GetString("Sound" + char.ToUpperInvariant(name[0]) + name.Substring(1));
			string path = Path.Combine(PathManager.GetWritePath(), ResourceManager.Instance.GetString("FolderSound"), file ?? "");
			if (file != null && System.IO.File.Exists(path)) {
				new SoundPlayer(path).Play();
			}
		}

		public void Flash()
		{
			if (!IsActive) {
				FlashWindow(new WindowInteropHelper(this).Handle, true);
			}
		}

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			ResetIdle();
			int code = e.Key == Key.Return ? 402 : e.Key == Key.Escape ? 407 : 0;
			var listener = _frame.Content as IKeyboardListener;
			if (code != 0 && listener != null) {
				e.Handled = listener.OnKey(code);
			}
		}

		private void OnActivity(object sender, MouseButtonEventArgs e)
		{
			ResetIdle();
		}
	}
}
