namespace telnelor.MatrixWpf.Models
{
    /// <summary>
    /// One row of the matrix and the column of the same index, shown by its name.
    /// </summary>
    public class Element: NotifyingObject
    {
        private string _name;

        public string Name
        {
            get { return _name; }
            set { SetNotifyingField(ref _name, value, "Name"); }
        }
    }
}
