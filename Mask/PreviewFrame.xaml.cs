/*
 * Shows a rectangular frame over an owner element that the user can move by dragging its inside or
 * resize by dragging one of its four edge bands, building on RectControl. Each mouse move first
 * classifies the pointer with GetAreaType, then picks the cursor with GetCursor. During a drag the
 * move goes to ResizeByDrag or MoveByDrag, and DragMoveCompleted is raised. IsDraggable switches
 * movement, resizing, cursor feedback and the edge handles together.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Selnevel.Common.Control;

namespace Selnevel.AdminTool.Mask
{
    /// <summary>
    /// PreviewFrame.xaml の相互作用ロジック
    /// </summary>
    public partial class PreviewFrame : RectControl
    {
        /// <summary>
        /// ドラッグが許可されているかどうかを設定します。
        /// </summary>
        public bool IsDraggable
        {
            get { return this.IsMovable; }
            set
            {
                // Ends a drag already in progress before movement is disabled, so the frame does
                // not keep following the mouse once it can no longer be dragged.
                if (!value && this.isDragging)
                {
                    this.SetDragState(false);
                }

                // The getter reports IsMovable alone, so both flags are kept in step here.
                this.IsMovable = value;
                this.IsResizeable = value;

                // The four edge handles are collapsed when dragging is off, so no resize grips are
                // shown while the frame is fixed.
                this.Control_Rectangle_Left.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                this.Control_Rectangle_Top.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                this.Control_Rectangle_Right.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                this.Control_Rectangle_Bottom.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }

        public PreviewFrame()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ロード時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaches itself first so the setup below runs only once, even if the control raises
            // Loaded again.
            this.Loaded -= this.UserControl_Loaded;
            base.UserControl_Loaded(sender, e);

            // Border 用に色を設定
            this.BorderBrush = new SolidColorBrush(MaskInfo.ConvertColorTypeToColor(MaskInfo.ColorType.Black));
        }

        /// <summary>
        /// カーソル変更判定処理
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        protected override System.Windows.Input.Cursor GetCursor(AreaType type)
        {
            // With dragging off, every area, the inside included, shows the default cursor, so no
            // move or resize is suggested.
            if (!this.IsDraggable)
            {
                return this.defaultCursor;
            }

            switch (type)
            {
                case AreaType.Other:
                    return this.defaultCursor;
                case AreaType.Top:
                case AreaType.Bottom:
                    return Cursors.SizeNS;
                case AreaType.Left:
                case AreaType.Right:
                    return Cursors.SizeWE;
                // Inner and any area value not listed above show the four-way move cursor.
                default:
                    return Cursors.SizeAll;
            }
        }

        /// <summary>
        /// エリアタイプ取得処理
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        protected override AreaType GetAreaType(System.Windows.Point p)
        {
            // Each edge band is the border thickness plus twice the assist thickness, but never
            // more than half the frame, so on a small frame the bands meet in the middle. Example:
            // a band of 8 on a frame 10 wide gives left = min(8, 5) = 5 and right = max(2, 5) = 5,
            // so no column is left as inside.
            var left = Math.Min(this.BorderThickness + this.AssistThickness * 2, this.Width / 2);
            var top = Math.Min(this.BorderThickness + this.AssistThickness * 2, this.Height / 2);
            var right = Math.Max(this.Width - this.BorderThickness - this.AssistThickness * 2, this.Width / 2);
            var bottom = Math.Max(this.Height - this.BorderThickness - this.AssistThickness * 2, this.Height / 2);

            AreaType area = AreaType.Other;

            #region     top/bottom/left/right

            // Only one edge is chosen, tested in the order left, bottom, right, top, so a corner
            // belongs to the first edge that matches. The bottom-left and top-left corners resolve
            // to Left, the bottom-right corner to Bottom. Points beyond the frame's bounds fall
            // into the edge on that side.
            if (p.X <= left)
            {
                area |= AreaType.Left;
            }
            else if (bottom <= p.Y)
            {
                area |= AreaType.Bottom;
            }
            else if (right <= p.X)
            {
                area |= AreaType.Right;
            }
            else if (p.Y <= top)
            {
                area |= AreaType.Top;
            }

            #endregion

            // This method never returns Other: anything outside the edge bands counts as Inner.
            if (area != AreaType.Other)
            {
                return area;
            }

            // 内側
            return AreaType.Inner;
        }

        /// <summary>
        /// コントロール上のマウス移動時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            // owner is required because positions below are measured against it and the cursor is
            // set on it.
            if (this.owner == null)
            {
                // 初期化できていない
                return;
            }
            // overPoint is in the owner's coordinates, which the resize step uses as the new edge
            // position, while the area test needs the position relative to this frame.
            this.overPoint = e.GetPosition(this.owner);
            this.overArea = this.GetAreaType(e.GetPosition(this));

            // During a drag the cursor follows the area where the button went down, so it stays a
            // resize cursor even after the pointer leaves the edge band.
            this.owner.Cursor = GetCursor((this.isDragging) ? this.downArea : this.overArea);

            // ドラッグ時
            if (this.isDragging)
            {
                // Edge areas resize and every other area moves the frame. DragMoveCompleted is
                // raised after each step while the drag goes on, not once at its end. It is not
                // raised when the matching move or resize flag is off.
                switch (this.downArea)
                {
                    case AreaType.Top:
                    case AreaType.Bottom:
                    case AreaType.Right:
                    case AreaType.Left:
                        if (this.IsResizeable)
                        {
                            // リサイズ
                            ResizeByDrag();
                            if (DragMoveCompleted != null)
                            {
                                DragMoveCompleted();
                            }
                        }
                        break;
                    default:
                        if (this.IsMovable)
                        {
                            // 移動
                            MoveByDrag();
                            if (DragMoveCompleted != null)
                            {
                                DragMoveCompleted();
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// リサイズ更新処理
        /// </summary>
        protected override void ResizeByDrag()
        {
            // Resizing by drag also stops when IsUniform is set, even if IsResizeable is true.
            if (!this.isDragging || !this.IsResizeable || this.IsUniform)
            {
                // ドラッグしていない場合、ドラッグでリサイズ不可な場合、一様な場合は、何もしない
                return;
            }

            // start is the anchor that stays fixed, the edge opposite the dragged one, taken from
            // oldRect. Dragging Left anchors at oldRect.Right and dragging Top at oldRect.Bottom.
            // Otherwise the anchor is oldRect.Left or oldRect.Top.
            var start = new Point(this.oldRect.Left, this.oldRect.Top);
            if (0 != (this.downArea & AreaType.Left))
            {
                start.X = this.oldRect.Right;
            }
            if (0 != (this.downArea & AreaType.Top))
            {
                start.Y = this.oldRect.Bottom;
            }

            {
                var data = new Point(start.X, start.Y);

                if (0 != (this.downArea & (AreaType.Right | AreaType.Left)))
                {
                    // The pointer X goes through KeepInMovableRegion with the anchor before use.
                    // The new width is the rounded distance dx between them, and left is the
                    // smaller of anchor and pointer.
                    data.X = this.overPoint.X;
                    this.KeepInMovableRegion(ref data, start);
                    var dx = Math.Round(data.X - start.X);
                    var left = (dx < 0.0) ? Math.Round(start.X + dx) : Math.Round(start.X);
                    // Dragging the right edge past the anchor does not flip the frame, it
                    // collapses to width 1 at the anchor. Example: anchor 100 and pointer 140.4
                    // give dx = 40, a rect from 100 with width 40. Pointer 90 gives dx = -10, a
                    // rect from 100 with width 1.
                    if (0 != (this.downArea & AreaType.Right))
                    {
                        if (1.0 < dx)
                        {
                            this.RectValue = new Rect(left, this.RectValue.Top, Math.Abs(dx), this.RectValue.Height);
                        }
                        else
                        {
                            this.RectValue = new Rect(start.X, this.RectValue.Top, 1.0, this.RectValue.Height);
                        }
                    }
                    else if (0 != (this.downArea & AreaType.Left))
                    {
                        // Mirror of the right edge: the pointer must be more than 1 left of the
                        // anchor. Example: anchor 200 and pointer 150 give a rect from 150 with
                        // width 50. Pointer 210 gives a rect from 199 with width 1, ending at the
                        // anchor.
                        if (-1 > dx)
                        {
                            this.RectValue = new Rect(left, this.RectValue.Top, Math.Abs(dx), this.RectValue.Height);
                        }
                        else
                        {
                            this.RectValue = new Rect(start.X - 1.0, this.RectValue.Top, 1.0, this.RectValue.Height);
                        }
                    }
                }

                if (0 != (this.downArea & (AreaType.Bottom | AreaType.Top)))
                {
                    // Same scheme vertically: dy is the rounded distance from the anchor, and the
                    // height never drops below 1 or crosses the anchor.
                    data.Y = this.overPoint.Y;
                    this.KeepInMovableRegion(ref data, start);
                    var dy = Math.Round(data.Y - start.Y);
                    var top = (dy < 0.0) ? Math.Round(start.Y + dy) : Math.Round(start.Y);
                    if (0 != (this.downArea & AreaType.Top))
                    {
                        if (-1 > dy)
                        {
                            this.RectValue = new Rect(this.RectValue.Left, top, this.RectValue.Width, Math.Abs(dy));
                        }
                        else
                        {
                            // Collapsed top edge: a strip 1 high just above the bottom anchor,
                            // e.g. anchor 300 gives Y 299.
                            this.RectValue = new Rect(this.RectValue.Left, start.Y - 1.0, this.RectValue.Width, 1.0);
                        }
                    }
                    else if (0 != (this.downArea & AreaType.Bottom))
                    {
                        if (1.0 < dy)
                        {
                            this.RectValue = new Rect(this.RectValue.Left, top, this.RectValue.Width, Math.Abs(dy));
                        }
                        else
                        {
                            this.RectValue = new Rect(this.RectValue.Left, start.Y, this.RectValue.Width, 1.0);
                        }
                    }
                }
            }
        }
    }
}
