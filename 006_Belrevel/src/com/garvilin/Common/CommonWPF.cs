using System.Windows;
using System.Windows.Threading;
using com.garvilin.Common.UI;

namespace com.garvilin.Common
{
	public class CommonWPF
	{
		/// <summary>
		/// Call on the UI thread once the application runs: UIDispatcher queues to this thread from
		/// then on, and the preference rows get their templates.
		/// </summary>
		public static void Init()
		{
			UIDispatcher.Context = new DispatcherSynchronizationContext(Application.Current.Dispatcher);
			Application.Current.Resources[new DataTemplateKey(typeof(MenuItemComboBox))] = new DataTemplate(typeof(MenuItemComboBox)) { VisualTree = new FrameworkElementFactory(typeof(MenuItemComboBoxUI)) };
			Application.Current.Resources[new DataTemplateKey(typeof(MenuItemMultiEdit))] = new DataTemplate(typeof(MenuItemMultiEdit)) { VisualTree = new FrameworkElementFactory(typeof(MenuItemMultiEditUI)) };
		}
	}
}
