using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// The part of a rectangle the mouse is over: its sides (combined at the corners), inside, or outside.
    /// </summary>
    [Flags]
    public enum AreaType
    {
        /// <summary>Outside the rectangle.</summary>
        Other = 0,
        /// <summary>The left side.</summary>
        Left = 1,
        /// <summary>The top side.</summary>
        Top = 2,
        /// <summary>The right side.</summary>
        Right = 4,
        /// <summary>The bottom side.</summary>
        Bottom = 8,
        /// <summary>Inside the sides.</summary>
        Inner = 16
    }

    /// <summary>
    /// A rectangle with a border, placed in its parent at RectValue, that the mouse moves and resizes
    /// within MovableRegion (both in the parent's coordinates).
    /// </summary>
    public class RectControl : UserControl
    {
        /// <summary>
        /// Tells of a drag: its start, each move, its end.
        /// </summary>
        public delegate void DragDelegate();

        /// <summary>
        /// Called at each move of a drag.
        /// </summary>
        public DragDelegate DragMoveCompleted;

        /// <summary>
        /// Called when a drag starts.
        /// </summary>
        public DragDelegate DragEnterCompleted;

        /// <summary>
        /// Called when a drag ends.
        /// </summary>
        public DragDelegate DragLeaveCompleted;

        /// <summary>
        /// Whether a drag is going on.
        /// </summary>
        protected bool isDragging;

        /// <summary>
        /// The parent: the coordinates of RectValue, and the element whose cursor shows the drag.
        /// </summary>
        protected FrameworkElement owner;

        /// <summary>
        /// The mouse position in the owner's coordinates.
        /// </summary>
        protected Point overPoint;

        /// <summary>
        /// The part the mouse is over.
        /// </summary>
        protected AreaType overArea;

        /// <summary>
        /// The part the drag started on.
        /// </summary>
        protected AreaType downArea;

        /// <summary>
        /// The rectangle when the drag started.
        /// </summary>
        protected Rect oldRect;

        /// <summary>
        /// The owner's cursor outside a drag.
        /// </summary>
        protected Cursor defaultCursor;

        /// <summary>
        /// The mouse position in the owner's coordinates when the drag started.
        /// </summary>
        private Point downPoint;

        /// <summary>
        /// The rectangle.
        /// </summary>
        private Rect rectValue = Rect.Empty;

        /// <summary>
        /// Creates the control: transparent inside, so that the whole rectangle takes the mouse.
        /// </summary>
        public RectControl()
        {
            this.Background = Brushes.Transparent;
            this.Loaded += this.UserControl_Loaded;
            this.MouseMove += this.UserControl_MouseMove;
            this.MouseLeftButtonDown += (sender, e) =>
            {
                if (this.owner != null && (this.IsMovable || this.IsResizeable))
                {
                    this.overPoint = e.GetPosition(this.owner);
                    this.overArea = this.GetAreaType(e.GetPosition(this));
                    this.SetDragState(true);
                    e.Handled = true;
                }
            };
            this.MouseLeftButtonUp += (sender, e) => this.SetDragState(false);
            this.LostMouseCapture += (sender, e) => this.SetDragState(false);
            this.MouseLeave += (sender, e) =>
            {
                if (!this.isDragging && this.owner != null)
                {
                    this.owner.Cursor = this.defaultCursor;
                }
            };
        }

        /// <summary>
        /// The rectangle in the owner's coordinates; setting it places the control there.
        /// </summary>
        public Rect RectValue
        {
            get
            {
                return this.rectValue;
            }
            set
            {
                this.rectValue = value;
                if (!value.IsEmpty)
                {
                    this.HorizontalAlignment = HorizontalAlignment.Left;
                    this.VerticalAlignment = VerticalAlignment.Top;
                    this.Margin = new Thickness(value.Left, value.Top, 0, 0);
                    this.Width = value.Width;
                    this.Height = value.Height;
                }
            }
        }

        /// <summary>
        /// The region the rectangle is kept in while dragged (empty: anywhere).
        /// </summary>
        public Rect MovableRegion { get; set; } = Rect.Empty;

        /// <summary>
        /// Whether a drag inside moves the rectangle.
        /// </summary>
        public bool IsMovable { get; set; }

        /// <summary>
        /// Whether a drag on a side resizes the rectangle.
        /// </summary>
        public bool IsResizeable { get; set; }

        /// <summary>
        /// Whether a resize keeps the aspect ratio: this control resizes each side freely.
        /// </summary>
        public bool IsUniform
        {
            get { return false; }
        }

        /// <summary>
        /// The width of the border.
        /// </summary>
        public new double BorderThickness
        {
            get { return base.BorderThickness.Left; }
            set { base.BorderThickness = new Thickness(value); }
        }

        /// <summary>
        /// The band beside the border, on each side, where the mouse still grabs the side.
        /// </summary>
        public double AssistThickness
        {
            get { return 2.0; }
        }

        /// <summary>
        /// Takes the parent as owner and its cursor as the default cursor.
        /// </summary>
        protected virtual void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.owner = VisualTreeHelper.GetParent(this) as FrameworkElement;
            if (this.owner != null)
            {
                this.defaultCursor = this.owner.Cursor;
            }
        }

        /// <summary>
        /// Starts or ends a drag, and tells of it.
        /// </summary>
        protected void SetDragState(bool isDrag)
        {
            if (this.isDragging == isDrag)
            {
                return;
            }
            this.isDragging = isDrag;
            if (isDrag)
            {
                this.downArea = this.overArea;
                this.downPoint = this.overPoint;
                this.oldRect = this.RectValue;
                this.CaptureMouse();
                this.DragEnterCompleted?.Invoke();
            }
            else
            {
                this.ReleaseMouseCapture();
                if (this.owner != null)
                {
                    this.owner.Cursor = this.defaultCursor;
                }
                this.DragLeaveCompleted?.Invoke();
            }
        }

        /// <summary>
        /// The cursor for a part: the sizing arrows on the sides, the move cross inside.
        /// </summary>
        protected virtual Cursor GetCursor(AreaType type)
        {
            switch (type)
            {
                case AreaType.Other:
                    return this.defaultCursor;
                case AreaType.Inner:
                    return this.IsMovable ? Cursors.SizeAll : this.defaultCursor;
                case AreaType.Top:
                case AreaType.Bottom:
                    return Cursors.SizeNS;
                case AreaType.Left:
                case AreaType.Right:
                    return Cursors.SizeWE;
                case AreaType.Left | AreaType.Top:
                case AreaType.Right | AreaType.Bottom:
                    return Cursors.SizeNWSE;
                default:
                    return Cursors.SizeNESW;
            }
        }

        /// <summary>
        /// The part of the rectangle at the point (in this control's coordinates); without resizing all is inside.
        /// </summary>
        protected virtual AreaType GetAreaType(Point p)
        {
            if (p.X < 0 || p.Y < 0 || this.ActualWidth < p.X || this.ActualHeight < p.Y)
            {
                return AreaType.Other;
            }
            if (!this.IsResizeable)
            {
                return AreaType.Inner;
            }
            double band = this.BorderThickness + this.AssistThickness * 2;
            AreaType area = AreaType.Other;
            if (p.X <= band)
            {
                area |= AreaType.Left;
            }
            else if (this.ActualWidth - band <= p.X)
            {
                area |= AreaType.Right;
            }
            if (p.Y <= band)
            {
                area |= AreaType.Top;
            }
            else if (this.ActualHeight - band <= p.Y)
            {
                area |= AreaType.Bottom;
            }
            return area == AreaType.Other ? AreaType.Inner : area;
        }

        /// <summary>
        /// Follows the mouse: shows the cursor of the part, and moves or resizes during a drag.
        /// </summary>
        protected virtual void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.owner == null)
            {
                return;
            }
            this.overPoint = e.GetPosition(this.owner);
            this.overArea = this.GetAreaType(e.GetPosition(this));
            this.owner.Cursor = this.GetCursor(this.isDragging ? this.downArea : this.overArea);
            if (!this.isDragging)
            {
                return;
            }
            if (this.downArea == AreaType.Inner)
            {
                if (!this.IsMovable)
                {
                    return;
                }
                this.MoveByDrag();
            }
            else
            {
                if (!this.IsResizeable)
                {
                    return;
                }
                this.ResizeByDrag();
            }
            this.DragMoveCompleted?.Invoke();
        }

        /// <summary>
        /// Moves the sides the drag started on to the mouse, within the movable region, keeping a size of at least 1.
        /// </summary>
        protected virtual void ResizeByDrag()
        {
            Point p = this.overPoint;
            this.KeepInMovableRegion(ref p, this.downPoint);
            double left = this.oldRect.Left, top = this.oldRect.Top, right = this.oldRect.Right, bottom = this.oldRect.Bottom;
            if ((this.downArea & AreaType.Left) != 0)
            {
                left = Math.Min(Math.Round(p.X), right - 1.0);
            }
            if ((this.downArea & AreaType.Right) != 0)
            {
                right = Math.Max(Math.Round(p.X), left + 1.0);
            }
            if ((this.downArea & AreaType.Top) != 0)
            {
                top = Math.Min(Math.Round(p.Y), bottom - 1.0);
            }
            if ((this.downArea & AreaType.Bottom) != 0)
            {
                bottom = Math.Max(Math.Round(p.Y), top + 1.0);
            }
            this.RectValue = new Rect(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Moves the rectangle by the mouse's move since the drag started, keeping it within the movable region.
        /// </summary>
        protected void MoveByDrag()
        {
            Rect rect = this.oldRect;
            rect.Offset(Math.Round(this.overPoint.X - this.downPoint.X), Math.Round(this.overPoint.Y - this.downPoint.Y));
            Rect region = this.MovableRegion;
            if (!region.IsEmpty)
            {
                rect.X = Math.Max(region.Left, Math.Min(rect.X, region.Right - rect.Width));
                rect.Y = Math.Max(region.Top, Math.Min(rect.Y, region.Bottom - rect.Height));
            }
            this.RectValue = rect;
        }

        /// <summary>
        /// Keeps the dragged point within the movable region (start: where the dragged side started).
        /// </summary>
        protected void KeepInMovableRegion(ref Point p, Point start)
        {
            Rect region = this.MovableRegion;
            if (region.IsEmpty)
            {
                return;
            }
            p.X = Math.Max(region.Left, Math.Min(p.X, region.Right));
            p.Y = Math.Max(region.Top, Math.Min(p.Y, region.Bottom));
        }
    }
}
