using System.Globalization;
using System.Windows;
using System.Windows.Media;
using telnelor.MatrixWpf.Models;

namespace telnelor.MatrixWpf
{
    /// <summary>
    /// Shows one cell of the matrix: its background with its text centred on it.
    /// </summary>
    internal class CellPresenter : PresenterBase
    {
        /// <summary>
        /// The size is taken from Bounds once, here; a later change to Bounds does not resize this
        /// presenter.
        /// </summary>
        public CellPresenter(Cell cell)
        {
            HilbertNode = cell;
            Width = cell.Bounds.GetWidth();
            Height = cell.Bounds.GetHeight();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var cell = (Cell)HilbertNode;
            // Drawn at the local origin; the panel places the presenter through Canvas.Left and
            // Canvas.Top.
            drawingContext.DrawRectangle(cell.Background, new Pen(Brushes.Gray, 0.5), new Rect(0, 0, Width, Height));
            if (string.IsNullOrEmpty(cell.Text))
                return;
            var text = new FormattedText(cell.Text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), 11, Brushes.Black) { MaxTextWidth = Width, Trimming = TextTrimming.CharacterEllipsis, MaxLineCount = 1 };
            // Centred in the cell, e.g. a cell 80 wide with text 30 wide gives x = 25.
            drawingContext.DrawText(text, new Point(0.5 * (Width - text.Width), 0.5 * (Height - text.Height)));
        }
    }
}
