using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace com.garvilin.Common.UI
{
	/// <summary>
	/// One row of a preference list: ID identifies it in code, Name is its caption.
	/// </summary>
	public class MenuItemBase
	{
		public string ID { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// A row choosing one of Items; ComboChanged gets the combo box's selection changes.
	/// </summary>
	public class MenuItemComboBox : MenuItemBase
	{
		public class Item
		{
			public string Name { get; set; }
			public string Description { get; set; }

			public override string ToString()
			{
				return Name;
			}
		}
		public ObservableCollection<Item> Items { get; set; }
		public Item Selected { get; set; }
		public SelectionChangedEventHandler ComboChanged { get; set; }
		public string Text { get; set; }
	}

	public interface ISmartListItem
	{
	}

	public class StringItem : ISmartListItem
	{
		public string Content { get; set; }
	}

	/// <summary>
	/// A row editing a list of strings.
	/// </summary>
	public class MenuItemMultiEdit : MenuItemBase
	{
		public ObservableCollection<ISmartListItem> Contents { get; set; }
	}

	/// <summary>
	/// The view of a MenuItemComboBox row (its DataContext): the caption and a combo box bound
	/// to Selected. ComboChanged is hooked once the row is loaded, so only the user's changes
	/// reach it.
	/// </summary>
	public class MenuItemComboBoxUI : StackPanel
	{
		public MenuItemComboBoxUI()
		{
			var caption = new TextBlock();
			caption.SetBinding(TextBlock.TextProperty, new Binding("Name"));
			var combo = new ComboBox();
			combo.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Items"));
			combo.SetBinding(Selector.SelectedItemProperty, new Binding("Selected") { Mode = BindingMode.TwoWay });
			Children.Add(caption);
			Children.Add(combo);
			// The combo's selection stops at this row, so the list the row is in never takes it for its own.
			AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler((s, e) => e.Handled = true));
			Loaded += (s, e) => {
				combo.SelectionChanged -= OnChanged;
				combo.SelectionChanged += OnChanged;
			};
		}
		private void OnChanged(object sender, SelectionChangedEventArgs e)
		{
			(DataContext as MenuItemComboBox)?.ComboChanged?.Invoke(sender, e);
		}
	}

	/// <summary>
	/// The view of a MenuItemMultiEdit row: the caption and a text box with one entry a line;
	/// the entries are written back to Contents when the box loses focus.
	/// </summary>
	public class MenuItemMultiEditUI : StackPanel
	{
		private TextBox _box = new TextBox() { AcceptsReturn = true, MinLines = 3, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };

		public MenuItemMultiEditUI()
		{
			var caption = new TextBlock();
			caption.SetBinding(TextBlock.TextProperty, new Binding("Name"));
			Children.Add(caption);
			Children.Add(_box);
			DataContextChanged += (s, e) => {
				var item = DataContext as MenuItemMultiEdit;
				_box.Text = item == null ? "" : string.Join("\n", item.Contents.OfType<StringItem>().Select(x => x.Content));
			};
			_box.LostFocus += (s, e) => {
				var item = DataContext as MenuItemMultiEdit;
				if (item == null) {
					return;
				}
				item.Contents.Clear();
				foreach (var line in _box.Text.Split('\n').Select(x => x.Trim('\r')).Where(x => x != "")) {
					item.Contents.Add(new StringItem() { Content = line });
				}
			};
		}
	}
}
