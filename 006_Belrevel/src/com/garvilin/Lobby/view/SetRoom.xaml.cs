/*
 * A popup form takes a room name, an optional password and a message, and either joins that room
 * or creates it and joins it. Each bound property raises PropertyChanged so the XAML refreshes.
 * The text, password and checkbox handlers call UpdateProperty, which makes bindings re-read
 * IsExecuteEnabled, and that getter also sets Error. Pressing Return or the execute button first
 * leaves the single current room, then joins or creates, closes the popup and calls OnComplete, so
 * Client must be set beforehand.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using com.garvilin.Common.Resource;
using com.garvilin.Common.UI;
using System.Windows.Input;
using com.garvilin.Common.Net;

namespace com.garvilin.Lobby.view
{
    /// <summary>
    /// SetRoom.xaml の相互作用ロジック
    /// </summary>
    public partial class SetRoom : CustomPopup, System.ComponentModel.INotifyPropertyChanged
    {
        public delegate void CompleteCallback();
        public CompleteCallback OnComplete = null;

        /// <summary>
        /// The new keyword hides a PropertyChanged member inherited from CustomPopup, so this is
        /// the event that listeners get through the interface.
        /// </summary>
        public new event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public SetRoom()
        {
            InitializeComponent();
            // Binding to the control itself lets the XAML use these properties without a separate
            // view model.
            this.DataContext = this;
        }

        public string _roomName = "";        
        public String RoomName
        {
            get
            {
                return _roomName;
            }
            set
            {
                _roomName = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("RoomName"));
            }
        }

        public string _roomMessage = "";
        public String RoomMessage
        {
            get
            {
                return _roomMessage;
            }
            set
            {
                _roomMessage = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("RoomMessage"));
            }
        }

        bool _isPassword = false;
        public bool IsPassword
        {
            get
            {
                return _isPassword;
            }
            set
            {
                _isPassword = value;
                if ( PropertyChanged != null )
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsPassword"));
            }
        }

        /// <summary>
        /// This property has no field of its own and raises no notification; it reads the password
        /// box directly, so validity is refreshed only through OnPasswordChanged.
        /// </summary>
        public string RoomPassword
        {
            get
            {
                return _password.Password;
            }
            set
            {
                _password.Password = value;
            }
        }

        public string ExecuteRoom
        {
            get
            {
                if (IsJoin)
                    return ResourceManager.Instance.GetString("ExecuteJoinRoom");
                else
                    return ResourceManager.Instance.GetString("ExecuteCreateRoom");
            }
        }

        public LobbyCS Client { get; set; }

        string _error = "";
        public string Error
        {
            get
            {
                return _error;
            }
            set
            {
                _error = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Error"));
            }
        }

        bool _isJoin = false;
        public bool IsJoin
        {
            get
            {
                return _isJoin; 
            }
            set
            {
                _isJoin = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsJoin"));
                // ExecuteRoom is worked out from IsJoin, so it is raised here too; otherwise the
                // button label would keep the old text.
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ExecuteRoom"));
            }
        }

        /// <summary>
        /// Reading this getter also sets Error. For example, with RoomName "" the getter sets Error
        /// to ErrorRoomName and returns false. With IsPassword true and an empty password, it sets
        /// Error to ErrorRoomPassword. The name is checked first, so only one message shows at a
        /// time.
        /// </summary>
        public bool IsExecuteEnabled
        {
            get
            {
                if (RoomName == string.Empty)
                {
                    Error = ResourceManager.Instance.GetString("ErrorRoomName");
                    return false;
                }
                
                if(IsPassword && RoomPassword == string.Empty)
                {
                    Error = ResourceManager.Instance.GetString("ErrorRoomPassword");
                    return false;
                }

                Error = "";
                return true;
            }
        }

        protected void UpdateProperty()
        {
            // The notification is marshalled to the UI dispatcher so that the binding re-evaluates
            // on the UI thread.
            UIDispatcher.UIDispatch(() =>
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsExecuteEnabled"));
            });
        }

        protected void OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            UpdateProperty();
        }

        private void OnPasswordChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            UpdateProperty();
        }

        protected void OnExecute(object sender, System.Windows.RoutedEventArgs e)
        {
            // Current rooms are looked up through LobbyCS.Instance, while the room actions below
            // go through Client. Unless exactly one room is current, nothing happens and the popup
            // stays open.
            var rooms = from x in LobbyCS.Instance.ClientInstance.GetRooms() where x.IsCurrent == true select x;
            if (rooms.Count() != 1) return;

            if (IsJoin)
            {
                // The current room is left before the new one is entered.
                Client.ClientInstance.QuitRoom(rooms.First().Name);
                Client.ClientInstance.JoinRoom(RoomName, RoomPassword);   
            }
            else
            {
                Client.ClientInstance.QuitRoom(rooms.First().Name);
                // After creating the room, the code joins it explicitly with the same name and
                // password.
                Client.ClientInstance.CreateRoom(RoomName, RoomPassword, RoomMessage);
                Client.ClientInstance.JoinRoom(RoomName, RoomPassword);
            }
            
            if (this.IsOpen == true) this.IsOpen = false;
            if( OnComplete != null ) 
                OnComplete();
        }

        /// <summary>
        /// This returns true only while the password box has keyboard focus.
        /// </summary>
        public bool IsEdit()
        {
            if (_password.IsFocused == true)
                return true;

            return false;
        }

        private void OnKey(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Return applies the same validation as the button. OnExecute does not use its
                // null sender and arguments.
                case Key.Return: if (IsExecuteEnabled) OnExecute(null, null); break;
                // Escape closes the popup without executing and marks the key handled.
                case Key.Escape: this.IsOpen = false; e.Handled = true; break;
            }
        }

        private void OnPasswordOn(object sender, RoutedEventArgs e)
        {
            // Turning the password on changes whether an empty password is allowed, so validity is
            // refreshed.
            IsPassword = true;
            UpdateProperty();
        }

        private void OnPasswordOff(object sender, RoutedEventArgs e)
        {
            IsPassword = false;
            UpdateProperty();
        }
    }
}
