/*
 * Base for view models. OnPropertyChanged raises PropertyChanged with this object as sender and
 * the given property name, and does nothing when no handler is attached.
 */
using System.ComponentModel;

namespace CYNOVIK.Core
{
    /// <summary>
    /// Base class for the all ViewModels
    /// </summary>
    public abstract class AbstractViewModel : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                // The name is passed on unchecked, so a misspelled property name raises no error.
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
