/*
 * Builds a new modal window on each Show, with a preview strip and three 0–255 sliders starting at
 * Selected; every slider move repaints the preview, and only OK replaces Selected with the slider
 * values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using com.garvilin.Common.Primitive;
using Color = com.garvilin.Common.Primitive.Color;

namespace com.garvilin.Common.UI
{
	/// <summary>
	/// A small modal window choosing a colour with red, green and blue sliders.
	/// </summary>
	public class ColorPicker : IDisposable
	{
		public Color Selected { get; set; }

		private Window _window;

		/// <summary>
		/// True when the user chose OK; Selected then holds the new colour.
		/// </summary>
		public bool? Show(Window owner)
		{
			// A null Selected starts the sliders at black.
			var start = Selected ?? new Color(0, 0, 0);
			var sample = new Border() { Height = 32, Margin = new Thickness(4) };
			var sliders = new Slider[3];
			var panel = new StackPanel() { Margin = new Thickness(8) };
			panel.Children.Add(sample);
			byte[] values = { start.R, start.G, start.B };
			// Slider values are doubles and the casts truncate, so 127.9 gives 127.
			Action update = () => sample.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)sliders[0].Value, (byte)sliders[1].Value, (byte)sliders[2].Value));
			for (int i = 0; i < 3; i++) {
				sliders[i] = new Slider() { Minimum = 0, Maximum = 255, Value = values[i], Margin = new Thickness(4) };
				sliders[i].ValueChanged += (s, e) => update();
				panel.Children.Add(sliders[i]);
			}
			// The handlers are attached after the sliders' start values are set, so this call
			// paints the starting colour.
			update();
			_window = new Window() { Owner = owner, Width = 240, SizeToContent = SizeToContent.Height, WindowStartupLocation = WindowStartupLocation.CenterOwner, ResizeMode = ResizeMode.NoResize, Content = panel };
			var ok = new Button() { Content = "OK", IsDefault = true, Margin = new Thickness(4) };
			// Setting DialogResult closes the window and makes ShowDialog return true; closing it
			// any other way gives false.
			ok.Click += (s, e) => _window.DialogResult = true;
			panel.Children.Add(ok);
			bool? result = _window.ShowDialog();
			if (result == true) {
				// A new Color is stored, so the object Selected held before is left unchanged.
				Selected = new Color((byte)sliders[0].Value, (byte)sliders[1].Value, (byte)sliders[2].Value);
			}
			return result;
		}

		public void Dispose()
		{
			if (_window != null && _window.IsVisible) {
				_window.Close();
			}
			_window = null;
		}
	}
}
