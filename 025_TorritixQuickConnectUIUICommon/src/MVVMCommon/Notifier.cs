namespace Torritix.QuickConnect.UI.UICommon.MVVMCommon
{
    using System.ComponentModel;

    using PropertyChangedEventHandler = System.ComponentModel.PropertyChangedEventHandler;

    /// <summary>
    ///  Base class that raises property change notifications
    /// </summary>
    public abstract class Notifier : INotifyPropertyChanged
    {

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Raises events when the property is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notify about property changed by Property Name.
        /// </summary>
        /// <param name="propertyName">The name of the changed property</param>
        public virtual void Notify(string propertyName)
        {
            // With no subscribers the event field is null, so the check avoids a
            // NullReferenceException. WPF reads a null or empty propertyName as all properties
            // changed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }        
        #endregion
    }



}
