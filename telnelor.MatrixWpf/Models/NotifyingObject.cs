using System.Collections.Generic;
using System.ComponentModel;

namespace telnelor.MatrixWpf.Models
{
    /// <summary>
    /// Base of the matrix models: a setter stores the new value and tells bound views.
    /// </summary>
    public class NotifyingObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void SetNotifyingField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
