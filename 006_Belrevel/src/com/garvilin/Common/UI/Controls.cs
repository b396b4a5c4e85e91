using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace com.garvilin.Common.UI
{
	/// <summary>
	/// A text box for text typed through an IME (Japanese input is switched on).
	/// </summary>
	public class IMETextBox : TextBox
	{
		public IMETextBox()
		{
			System.Windows.Input.InputMethod.SetIsInputMethodEnabled(this, true);
		}
	}

	/// <summary>
	/// An editable combo box whose typed text is limited to MaxLength characters (0: no limit).
	/// </summary>
	public class MaxLengthComboBox : ComboBox
	{
		public int MaxLength { get; set; }

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			var box = GetTemplateChild("PART_EditableTextBox") as TextBox;
			if (box != null) {
				box.MaxLength = MaxLength;
			}
		}
	}

	/// <summary>
	/// Receives the commit and cancel key codes the main window passes on.
	/// </summary>
	public interface IKeyboardListener
	{
		bool OnKey(int key);
	}

	public class VisualHelper
	{
		/// <summary>
		/// The first T among the descendants, depth first, or null.
		/// </summary>
		public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++) {
				var child = VisualTreeHelper.GetChild(parent, i);
				var found = child as T ?? FindVisualChild<T>(child);
				if (found != null) {
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// The nearest T among the ancestors, or null.
		/// </summary>
		public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
		{
			var parent = VisualTreeHelper.GetParent(child);
			while (parent != null && !(parent is T)) {
				parent = VisualTreeHelper.GetParent(parent);
			}
			return parent as T;
		}
	}
}
