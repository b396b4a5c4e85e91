/*
 * A lobby room that keeps its members twice. Members is a plain list changed under lock(this).
 * MembersUI is an ObservableCollection for binding, which the add, remove and clear methods change
 * through UIDispatcher.UIDispatch. Each of those methods raises "Display", whose text includes the
 * member count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using System.ComponentModel;
using com.garvilin.Common.UI;

namespace com.garvilin.Common.Net
{
	public class LobbyRoom : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		public List<LobbyMember> Members { get; set; }
		public ObservableCollection<LobbyMember> MembersUI { get; private set; }

		public void AddMember(LobbyMember member)
		{
			// The list change and the Display notification happen inside the lock. The matching
			// MembersUI change is handed to UIDispatcher.UIDispatch only after the lock is
			// released.
			lock (this) {
				Members.Add(member);
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("Display"));
				}
			}
			UIDispatcher.UIDispatch(() => { MembersUI.Add(member); });
		}
		public void RemoveMember(LobbyMember member)
		{
			lock (this) {
				Members.Remove(member);
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("Display"));
				}
			}
			UIDispatcher.UIDispatch(() => { MembersUI.Remove(member); });
		}
		public void ClearMember()
		{
			lock (this) {
				Members.Clear();
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("Display"));
				}
			}
			UIDispatcher.UIDispatch(() => { MembersUI.Clear(); });
		}

		public string Display 
		{
			get
			{
				// The "RoomDisplay" resource is a format string with {0} as Name and {1} as
				// Members.Count. For example, "Main" with 3 members fills those slots with "Main"
				// and 3. The count is read here without taking the lock.
				return string.Format(Resource.ResourceManager.Instance.GetString("RoomDisplay"), Name, Members.Count);
			}
		}

		string _name;
		public string Name 
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("Name"));
					PropertyChanged(this, new PropertyChangedEventArgs("Display"));
				}
			}
		}

		bool _isPassword;
		public bool IsPassword 
		{
			get 
			{
				return _isPassword;
			} 
			set 
			{
				_isPassword = value; 
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("IsPassword"));
				}
			} 
		}

		public string Password { get; set; }

		public string Message { get; set; }

		public bool IsEternal { get; set; }

		bool _isCurrent;
		public bool IsCurrent 
		{
			get
			{
				return _isCurrent;
			}
			set
			{
				_isCurrent = value;
				if (PropertyChanged != null) {
					PropertyChanged(this, new PropertyChangedEventArgs("IsCurrent"));
					PropertyChanged(this, new PropertyChangedEventArgs("Brush"));
				}
			}
		}

		public System.Windows.Media.Brush Brush 
		{ 
			get 
			{ 
				// The current room gets a red (255, 50, 50) brush and every other room black. A
				// new brush is built on each read, and the IsCurrent setter raises "Brush".
				if (IsCurrent) {
					return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 50, 50));
				} else {
					return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 0, 0));
				}
			}
		}

		public LobbyRoom()
		{
			// No handler can be attached yet inside the constructor, so this assignment raises
			// nothing. Both member collections start empty.
			IsPassword = false;
			Password = "";
			Message = "";
			IsEternal = false;
			Members = new List<LobbyMember>();
			MembersUI = new ObservableCollection<LobbyMember>();
		}
	}
}
