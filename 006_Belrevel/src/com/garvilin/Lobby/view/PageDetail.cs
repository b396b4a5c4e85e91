using System.ComponentModel;
using System.Windows.Controls;

namespace com.garvilin.Lobby.view
{
	/// <summary>
	/// A page PageMain shows in its detail frame and drives with Init, Commit and Cancel.
	/// </summary>
	public abstract class PageDetail : Page, INotifyPropertyChanged
	{
		public virtual event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		public abstract void Init();
		public abstract bool IsEdit();
		public abstract bool CanCancel();
		/// <summary>
		/// False keeps the page.
		/// </summary>
		public abstract bool Cancel();
		public abstract bool Check();
		public abstract bool Commit();
		public abstract void Save(bool commit);
	}
}
