using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace mdaTool
{
    /// <summary>
    /// The image that follows the mouse while tree items are dragged: a snapshot of each item's
    /// header, stacked, in a popup placed at the cursor.
    /// </summary>
    public class ImageCursorHelper
    {
        private readonly Popup _popup;

        public ImageCursorHelper(TreeViewItem[] items)
        {
            var panel = new StackPanel { Opacity = 0.7 };
            foreach (var header in items.Select(item => (item.Template?.FindName("PART_Header", item) as FrameworkElement) ?? item))
            {
                panel.Children.Add(new Rectangle
                {
                    Width = header.ActualWidth,
                    Height = header.ActualHeight,
                    Fill = new VisualBrush(header) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left }
                });
            }
            _popup = new Popup { Child = panel, AllowsTransparency = true, IsHitTestVisible = false, Placement = PlacementMode.Absolute };
        }

        public void ShowImageCursor()
        {
            SetImageCursorPosition();
            _popup.IsOpen = true;
        }

        /// <summary>
        /// Reads the screen position from Windows, as WPF's mouse position does not update during
        /// a drag-and-drop.
        /// </summary>
        public void SetImageCursorPosition()
        {
            var position = System.Windows.Forms.Control.MousePosition;
            _popup.HorizontalOffset = position.X + 12;
            _popup.VerticalOffset = position.Y + 12;
        }

        public void clearImageCursor()
        {
            _popup.IsOpen = false;
        }
    }
}
