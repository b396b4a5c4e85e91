using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace com.garvilin.Common.UI
{
	/// <summary>
	/// A popup that closes when it loses focus and can be dragged by a Thumb wired to OnDragDelta.
	/// </summary>
	public class CustomPopup : Popup, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public CustomPopup()
		{
			StaysOpen = false;
		}

		/// <summary>
		/// Gives the popup's content the keyboard focus, so its key handlers see the keys.
		/// </summary>
		public void SetFocus()
		{
			var child = Child;
			if (child == null) {
				return;
			}
			child.Focusable = true;
			Dispatcher.BeginInvoke(new System.Action(() => Keyboard.Focus(child)));
		}

		protected void OnDragDelta(object sender, DragDeltaEventArgs e)
		{
			HorizontalOffset += e.HorizontalChange;
			VerticalOffset += e.VerticalChange;
		}
	}
}
