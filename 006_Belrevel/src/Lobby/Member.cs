using System;

namespace Lobby
{
	/// <summary>
	/// One lobby member. Members sort by Handle, so LobbyConnect's binary search over members works.
	/// </summary>
	public class Member : IComparable
	{
		private string handle;
		private string status;
		private bool host;
		private bool connect;
		private bool start;
		private Member connectTo;

		//===============================================================
		// プロパティ
		//===============================================================
		/// <summary>
		/// ハンドル
		/// </summary>
		public string Handle
		{
			get
			{
				return handle;
			}
			set
			{
				handle = value;
			}
		}
		/// <summary>
		/// 状態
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
		/// ホストしているか
		/// </summary>
		public bool Host
		{
			get
			{
				return host;
			}
			set
			{
				host = value;
			}
		}
		/// <summary>
		/// ホストに接続しているか
		/// </summary>
		public bool Connect
		{
			get
			{
				return connect;
			}
			set
			{
				connect = value;
			}
		}
		/// <summary>
		/// 対戦中か
		/// </summary>
		public bool Start
		{
			get
			{
				return start;
			}
			set
			{
				start = value;
			}
		}
		/// <summary>
		/// 接続先のメンバ
		/// </summary>
		public Member ConnectTo
		{
			get
			{
				return connectTo;
			}
			set
			{
				connectTo = value;
			}
		}

		//===============================================================
		// メソッド
		//===============================================================
		/// <summary>
		/// ソート用メソッド
		/// </summary>
		public int CompareTo(object obj)
		{
			return String.CompareOrdinal(Handle, ((Member)obj).Handle);
		}
	}
}
