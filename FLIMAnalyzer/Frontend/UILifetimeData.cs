/*
 * Wraps lifetime data and renders its lifetime values as an image through the lifetime colour
 * palette, keeping the last image built.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using Algorithms;
using Datamodels;
using DataIO;
using im3light;
using Microsoft.Win32;
using Point = System.Windows.Point;
using Size = System.Drawing.Size;
using Visibility = System.Windows.Visibility;

namespace Frontend
{
	public class UILifetimeData
	{
		public LifetimeData LifetimeData;
		private ImageSource _imageSource;

		public UILifetimeData(LifetimeData lifetimeData)
		{
			LifetimeData = lifetimeData;
		}

		internal ImageSource AsImageSource()
		{
			// Without data, the image built last time is returned, or null if none was built.
			if (LifetimeData != null)
			{
				var bitmap = Utils.ToBitmapWithPalette(LifetimeData.Lifetime, UIColorScale.LifetimePalette);


				_imageSource = UIImageConverting.ToImageSource(bitmap);
			}

			return _imageSource;
		}

		
	}
}
