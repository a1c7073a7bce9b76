using System.Windows.Media;

namespace telnelor.MatrixWpf.Models
{
    /// <summary>
    /// Display data for one matrix cell; each setter raises change notification under the property
    /// name.
    /// </summary>
    public class Cell: NotifyingObject
    {
        private string _text;
        private Brush _background;

        public string Text
        {
            get { return _text;}
            set { SetNotifyingField(ref _text, value, "Text"); }
        }

        public Brush Background
        {
            get { return _background; }
            set { SetNotifyingField(ref _background, value, "Background"); }
        }
    }
}
