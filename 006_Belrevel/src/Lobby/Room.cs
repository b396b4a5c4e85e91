/*
 * Room entry holding a name, a password flag and a sorted list of member handles. Rooms are
 * ordered by name, which the lobby's sorted room list and its binary search depend on.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Lobby
{
	/// <summary>
	/// Room の概要の説明です。
	/// </summary>
	public class Room : IComparable
	{
		private string name;
		private bool password;
		private ArrayList members;

		//===============================================================
		// コンストラクタ
		//===============================================================
		public Room()
		{
			this.members = new ArrayList();
		}

		//===============================================================
		// プロパティ
		//===============================================================
		/// <summary>
		/// 名前
		/// </summary>
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}
		/// <summary>
		/// パスワードの有無
		/// </summary>
		public bool Password
		{
			get
			{
				return password;
			}
			set
			{
				password = value;
			}
		}
		
		//===============================================================
		// メソッド
		//===============================================================

		/// <summary>
		/// メンバを登録する
		/// </summary>
		/// <param name="handle">ハンドル</param>
		public void AddMember(string handle)
		{
			members.Add(handle);
			// Sorting after each add keeps the order that the binary search in RemoveMember needs.
			// Duplicates are kept.
			members.Sort();
		}

		/// <summary>
		/// メンバを削除する
		/// </summary>
		/// <param name="handle">ハンドル</param>
		public void RemoveMember(string handle)
		{
			// One matching handle is removed if found; an absent handle changes nothing.
			int index = members.BinarySearch(0, members.Count, handle, null);
			if (index >= 0)
				members.RemoveAt(index);
		}

		/// <summary>
		/// メンバ一覧を取得する
		/// </summary>
		/// <returns></returns>
		public ArrayList GetMembers()
		{
			// The live list is returned, so callers see later additions and removals.
			return members;
		}

		/// <summary>
		/// ソート用メソッド
		/// </summary>
		public int CompareTo(object obj)
		{
			// String.CompareTo is culture-sensitive. obj must be a Room, or the cast throws.
			return Name.CompareTo(((Room)obj).Name);
		}
	}
}
