/*
 * Lets the user edit the red and blue lifetime bounds of a shared static color scale through text
 * boxes, either by typing and pressing Return or by mouse wheel steps of 100. Each edit writes R
 * and B into UIColorScale, rebuilds the palette, refreshes all five text fields and the preview
 * image from the clamped values, and then raises ColorScaleUpdated.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Algorithms.ColorScaling;
using Algorithms;

namespace Frontend
{
	public partial class ColorScaleControl : UserControl
	{
		public ColorScaleControl ()
		{
			InitializeComponent();
			updateTextFields();
		}

		public event Action ColorScaleUpdated = () => { };

		private void updateTextFields()
		{
			this.lifetimeColorScale.Source = UIColorScale.LifetimePaletteImage;
			this.red.Text = UIColorScale.R.ToString();
			this.redgreen.Text = UIColorScale.RG.ToString();
			this.green.Text = UIColorScale.G.ToString();
			this.greenblue.Text = UIColorScale.GB.ToString();
			this.blue.Text = UIColorScale.B.ToString();
		}

		private void update(object sender, RoutedEventArgs e)
		{
			try
			{
				// R is assigned first so that the clamp on B (at least R + 1) compares against the
				// new R; a parse failure throws into the empty catch.
				UIColorScale.R = Convert.ToInt32(this.red.Text);
				UIColorScale.B = Convert.ToInt32(this.blue.Text);

				UIColorScale.LifetimePalette = ColorScaler.MakeRGBColorScale(UIColorScale.R, UIColorScale.RG, UIColorScale.G, UIColorScale.GB, UIColorScale.B);

				updateTextFields();

				ColorScaleUpdated();

			} catch (Exception) {
			}
		}

		private void scale_MouseWheel_1(object sender, MouseWheelEventArgs e)
		{
			var textBox = sender as TextBox;
			int step = 100;
			if (e.Delta < 0) step = -100;
			int current;
			if (!int.TryParse(textBox.Text, out current)) return;
			textBox.Text = Convert.ToString(current + step);
			update(null, null);
		}

		private void red_KeyDown_1(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return) {
				update(null, null);
			}
		}
	}

	class UIColorScale
	{
		public static int _R = 2000, _B = 4000;

		public static int R { get { return _R; } set { _R = Math.Max(0, value); } }
		/// <summary>
		/// The three inner stops split R..B into quarters using integer division; for example,
		/// R=2000 and B=4000 give STEP 500, so RG=2500, G=3000 and GB=3500.
		/// </summary>
		public static int RG { get { return STEP + R; } }
		public static int G { get { return 2 * STEP + R; } }
		public static int GB { get { return 3 * STEP + R; } }
		public static int B { get { return _B; } set { _B = Math.Max(R + 1, value); } }
		public static int STEP { get { return (B - R) / 4; } }

		public static byte[][] LifetimePalette = ColorScaler.MakeRGBColorScale (R, RG, G, GB, B);

		internal static ImageSource LifetimePaletteImage
		{
			get
			{
				// Builds a one-row image holding the values 0 to B-1, so the preview shows every
				// palette entry from left to right.
				float[][] data = new float[1][];
				data[0] = new float[UIColorScale.B];
				for (int i = 0; i < UIColorScale.B; i++) {
					data[0][i] = i;
				}
				var img = Utils.ToBitmapWithPalette (data, LifetimePalette);
				var src = UIImageConverting.ToImageSource (img);
				return src;
			}
		}
	}
}
