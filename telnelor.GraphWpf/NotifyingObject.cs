using System.Collections.Generic;
using System.ComponentModel;

namespace telnelor.GraphWpf
{
    /// <summary>
    /// Base of the graph models: setters store a new value and tell bound views, unless change
    /// notification is suppressed while a layout moves the model.
    /// </summary>
    public class NotifyingObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// While true, no change is announced.
        /// </summary>
        public bool SuppressPropertyChanged { get; set; }

        protected void SetNotifyingField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            RaisePropertyChanged(propertyName);
        }

        public void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null && !SuppressPropertyChanged)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
