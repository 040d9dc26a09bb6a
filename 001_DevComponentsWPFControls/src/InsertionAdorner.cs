using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Drop cue that draws the line where dropped items will be inserted: across the items for a
    /// vertical list, and down between them for a horizontal one, with a cuff at the chosen ends.
    /// InsertInto draws nothing, since the target container is highlighted instead.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public class InsertionAdorner : Adorner, IDragDropAdorner
    {
        #region Private Variables

        private const double CuffSize = 4;
        private static readonly Pen _Pen = CreatePen();
        private readonly Orientation _Orientation;
        private readonly AdornerLayer _AdornerLayer;
        private Point _Position;
        private InsertionAdornerMode _Mode;
        private InsertionAdornerLineCapPosition _LineCapPosition;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the adorner and adds it to the adorner layer above the element.
        /// </summary>
        /// <param name="adornedElement">The drop target.</param>
        /// <param name="orientation">The orientation in which the target stacks its items.</param>
        public InsertionAdorner(UIElement adornedElement, Orientation orientation)
            : base(adornedElement)
        {
            _Orientation = orientation;
            this.IsHitTestVisible = false;
            _AdornerLayer = AdornerLayer.GetAdornerLayer(adornedElement);
            _AdornerLayer.Add(this);
        }

        #endregion

        #region Public Properties

        public InsertionAdornerMode Mode
        {
            get { return _Mode; }
            set
            {
                _Mode = value;
                InvalidateVisual();
            }
        }

        public InsertionAdornerLineCapPosition LineCapPosition
        {
            get { return _LineCapPosition; }
            set
            {
                _LineCapPosition = value;
                InvalidateVisual();
            }
        }

        public Point PositionOffset { get; set; }

        #endregion

        #region IDragDropAdorner Members

        public void Detach()
        {
            _AdornerLayer.Remove(this);
        }

        public void SetPosition(Point position)
        {
            _Position = position;
            InvalidateVisual();
        }

        #endregion

        #region Overrides

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Mode == InsertionAdornerMode.InsertInto)
                return;

            Point start = new Point(_Position.X + PositionOffset.X, _Position.Y + PositionOffset.Y);
            Vector along, across;
            if (_Orientation == Orientation.Vertical)
            {
                along = new Vector(double.IsNaN(Width) ? AdornedElement.RenderSize.Width - start.X : Width, 0);
                across = new Vector(0, CuffSize);
            }
            else
            {
                along = new Vector(0, double.IsNaN(Height) ? AdornedElement.RenderSize.Height - start.Y : Height);
                across = new Vector(CuffSize, 0);
            }
            Point end = start + along;
            drawingContext.DrawLine(_Pen, start, end);
            if (LineCapPosition == InsertionAdornerLineCapPosition.Both || LineCapPosition == InsertionAdornerLineCapPosition.Start)
                drawingContext.DrawLine(_Pen, start - across, start + across);
            if (LineCapPosition == InsertionAdornerLineCapPosition.Both || LineCapPosition == InsertionAdornerLineCapPosition.End)
                drawingContext.DrawLine(_Pen, end - across, end + across);
        }

        #endregion

        private static Pen CreatePen()
        {
            Pen pen = new Pen(Brushes.Black, 2);
            pen.Freeze();
            return pen;
        }
    }
}
