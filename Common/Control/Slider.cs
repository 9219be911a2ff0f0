using System.Windows.Controls.Primitives;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// A slider that tells whether its thumb is being dragged.
    /// </summary>
    public class Slider : System.Windows.Controls.Slider
    {
        /// <summary>
        /// Whether the thumb is being dragged now.
        /// </summary>
        public bool IsThumbDragging { get; private set; }

        /// <summary>
        /// The thumb's drag starts.
        /// </summary>
        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            this.IsThumbDragging = true;
            base.OnThumbDragStarted(e);
        }

        /// <summary>
        /// The thumb's drag ends.
        /// </summary>
        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            this.IsThumbDragging = false;
            base.OnThumbDragCompleted(e);
        }
    }
}
