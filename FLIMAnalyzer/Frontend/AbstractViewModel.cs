/*
 * Base class letting view models notify WPF bindings that a named property changed.
 */
using System.ComponentModel;

namespace Frontend
{
	public abstract class AbstractViewModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			// With no subscribers, nothing is raised.
			if (this.PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
