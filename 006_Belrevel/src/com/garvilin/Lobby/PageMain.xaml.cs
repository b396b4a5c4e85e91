/*
 * Hosts the lobby's main page as a singleton that switches among four detail pages, kept by name
 * in _pages, through a navigation stack whose top is Current. Choosing a connect method saves the
 * page being left, clears the stack and pushes the chosen page, while cancel pops back to the
 * previous page. After each navigation, and whenever a child page raises PropertyChanged, the page
 * re-raises its own property names so that bindings on the cancel button, error text and mode
 * display refresh. Keyboard input arrives through OnKey, which maps two key codes onto commit and
 * cancel of the current page.
 */
using com.garvilin.Common.Log;
using com.garvilin.Common.Resource;
using com.garvilin.Common.UI;
using com.garvilin.Lobby.game;
using com.garvilin.Lobby.view;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace com.garvilin.Lobby {
    public partial class PageMain : Page, INotifyPropertyChanged, IKeyboardListener {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each page is created once and reused on every visit, while Init runs again on each
        /// visit.
        /// </summary>
        private Dictionary<string, PageDetail> _pages = new Dictionary<string, PageDetail>();
        /// <summary>
        /// Navigation history; the top entry is the page shown in _detail. NavigateTo with
        /// clearstack leaves only one entry.
        /// </summary>
        private Stack<PageDetail> _pageStack = new Stack<PageDetail>();

        public ObservableCollection<ConnectMethod> ConnectMethods { get; set; }

        private string _error;
        private static PageMain _instance;
        /// <summary>
        /// Drops the singleton so the next Instance call builds a fresh page with new child pages.
        /// </summary>
        public static void Reconstruct() {
            _instance = null;
        }

        public static PageMain Instance() {
            if (_instance == null) {
                _instance = new PageMain();
            }
            return _instance;
        }
        private PageMain() {
            InitializeComponent();
            DataContext = this;

            _pages.Add("Internet", new PageInternet(this));
            _pages.Add("Lan", new PageLan(this));
            _pages.Add("Lobby", new PageLobby(this));
            _pages.Add("Chat", new PageChat(this));
            ConnectMethods = new ObservableCollection<ConnectMethod>() {
                new ConnectMethod(){ Name="Internet", Label=ResourceManager.Instance.GetString("ConnectMethodInternet")},
                new ConnectMethod(){ Name="Lan", Label=ResourceManager.Instance.GetString("ConnectMethodLan")},
                new ConnectMethod(){ Name="Lobby", Label=ResourceManager.Instance.GetString("ConnectMethodLobby")}
            };
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ConnectMethods"));
            // Reselects the saved method only on exactly one match; an empty or unknown config
            // value falls back to the first entry, Internet.
            var ms = ConnectMethods.Where(x => {
                return x.Name == LobbyConfig.Instance.ConnectMethod;
            });
            if (ms.Count() == 1) {
                _connectMethod.SelectedItem = ms.First();
            } else {
                _connectMethod.SelectedItem = ConnectMethods.First();
            }
        }
        public PageDetail GetPage(string page) {
            return _pages[page];
        }

        /// <summary>
        /// Returns the page now shown, or null. With a stack of [Internet, Chat], it pops Chat,
        /// then re-inits and shows Internet. With one entry, it only empties the stack, leaving
        /// Current null without navigating or raising notifications.
        /// </summary>
        public Page NavigateBack() {
            if (_pageStack.Count > 0) {
                _pageStack.Pop();
                if (_pageStack.Count > 0) {
                    Error = null;
                    var page = _pageStack.Peek();
                    page.Init();
                    _detail.Navigate(page);

                    LogWriter.Instance.Out("Pop to: " + page.GetType(), LogWriter.LogLevel.INFO);

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Current"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CancelButton"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsCancelEnabled"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsVisibleMode"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsVisibleError"));
                    return page;
                }

            }
            return null;

        }

        public void NavigateTo(string name,bool clearstack) {
            // The page being left is cancelled before the stack is cleared, so its Cancel runs
            // before it drops out of the history.
            if (clearstack) {
                if (Current!=null)
                    Current.Cancel();
            }
            Error = null;
            // An unknown name throws KeyNotFoundException here, after the cancel and error reset
            // but before the stack changes.
            var page = _pages[name];
            if (clearstack) {
                _pageStack.Clear();
            }
            _pageStack.Push(page);
            LogWriter.Instance.Out("Push Page: " + page.GetType(),LogWriter.LogLevel.INFO);
            _detail.Navigate(page);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Current"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CancelButton"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsCancelEnabled"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsVisibleMode"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsVisibleError"));
            // Removing the handler first keeps a single subscription when the same page is pushed
            // again.
            page.PropertyChanged -= OnChildChanged;
            page.PropertyChanged += OnChildChanged;
            page.Init();
        }

        /// <summary>
        /// Always reports the key as handled. Code 402 commits the current page; code 407 cancels
        /// it, except on the chat page, which ignores it.
        /// </summary>
        public bool OnKey(int key) {
            switch (key) {
                case 402:
                    if (Current != null)
                        Current.Commit();
                    break;
                case 407:
                    if (Current != null) {
                        if (Current is PageChat)
                            break;
                        Current.Cancel();
                    }
                    break;
            }
            return true;
        }
        /// <summary>
        /// Re-raises these three names for any child property change, whatever its name.
        /// </summary>
        private void OnChildChanged(object sender, PropertyChangedEventArgs e) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsVisibleError"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsCancelEnabled"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Error"));
        }
        public PageDetail Current {
            get {
                if (_pageStack.Count() == 0) {
                    return null;
                }
                return _pageStack.Peek();
            }
        }
        /// <summary>
        /// Saves the previous method's page before navigating; if Save or navigation throws, the
        /// config is not updated and the message goes to the main window.
        /// </summary>
        private void OnConnectChanged(object sender, SelectionChangedEventArgs e) {
            try {
                if (e.RemovedItems.Count == 1) {
                    var removeditem = e.RemovedItems[0] as ConnectMethod;
                    GetPage(removeditem.Name).Save(false);
                }
                if (e.AddedItems.Count==1) {
                    var item = e.AddedItems[0] as ConnectMethod;
                    NavigateTo(item.Name, true);
                    LobbyConfig.Instance.ConnectMethod = item.Name;
                }
 
            } catch (Exception ex) {
                LogWriter.Instance.Out("PageMain: Save error["+ex.Message+"]",LogWriter.LogLevel.ERROR);
                MainWindow.Instance.OnError(ex.Message);
            }
        }
        public class ConnectMethod {
            public string Name { get; set; }
            public string Label { get; set; }

            public override string ToString() {
                return Label;
            }
        }
        public bool IsCancelEnabled {
            get {
                if (Current == null)
                    return false;
                return Current.CanCancel();
            }
        }
        /// <summary>
        /// Opens the preference popup at the option menu, shifted left and up by the popup's own
        /// last measured size.
        /// </summary>
        private void OnClickOption(object sender, RoutedEventArgs e) {
            _preference.PlacementTarget = (UIElement)_optionmenu;
               _preference.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            _preference.HorizontalOffset = -_preference.ActualWidth;
            _preference.VerticalOffset = -_preference.ActualHeight;
            _preference.IsOpen = true;
            _preference.SetFocus();
        }

        /// <summary>
        /// A Cancel that returns false keeps the current page; with no current page this only calls
        /// NavigateBack, which returns null.
        /// </summary>
        public void OnCancel(object sender,RoutedEventArgs e) {
            if (Current != null && !Current.Cancel()) {
                return;
            }
            NavigateBack();
        }
        public virtual string Error {
            get {
                return _error;
            }
            set {
                _error = value;
                PropertyChanged?.Invoke(this,new PropertyChangedEventArgs("IsVisibleError"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Error"));
            }
        }
        /// <summary>
        /// False only while the chat page is on top of the stack.
        /// </summary>
        public virtual bool IsVisibleMode {
            get {
                if (Current is PageChat) {
                    return false;
                }
                return true;
            }
        }

    }
}
