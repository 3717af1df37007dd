using System.ComponentModel;

namespace Configure.MVVM
{
    #region PropertyNotifyBase
    /// <summary>
    /// Implements INotifyPropertyChanged interface and exposes a RaisePropertyChanged method for derived classes to raise the event.
    /// </summary>
    abstract class PropertyNotifyBase : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        protected PropertyNotifyBase() { }

        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Wraps the name in event args and forwards to the overload that actually raises the
            // event.
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="e">The PropertyChangedEventArgs to forward to the event.</param>
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Null when nobody is subscribed; raising without this check would throw.
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        /// <summary>
        /// Verifies the property name passed exists as a public property
        /// on this object. Note: this method is not available in a Release build.
        /// </summary>
        /// <param name="propertyName">The name of the property to verify.</param>
        [System.Diagnostics.Conditional("DEBUG")]
        private void VerifyPropertyName(string propertyName)
        {
            // Looks the name up among this object's public properties via TypeDescriptor.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
            }
        }

        #endregion // INotifyPropertyChanged Members
    }
    #endregion // PropertyNotifyBase
}
