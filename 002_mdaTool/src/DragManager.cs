/*
 * Tracks a group of tree view items being dragged together. The constructor takes the list and
 * shows an image cursor built from those items, and later calls move that cursor or remove it. Two
 * attached boolean properties mark items as dragging or multi-selected, separate from the plain
 * properties of the same names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using mdaTool;
using mdaTool.pop;

namespace mdaTool
{
    public class DragManager
    {
        private ImageCursorHelper imageCursorHelper;

        private List<TreeViewItem> currentDragItems;


        /// <summary>
        /// Registered without metadata, so an item where it was never set reads false.
        /// </summary>
        private static readonly DependencyProperty isMultiSelectProperty =
             DependencyProperty.RegisterAttached("IsMultiSelect", typeof(bool), typeof(DragManager));



        private static readonly DependencyProperty isDragingProperty =
            DependencyProperty.RegisterAttached("IsDraging", typeof(bool), typeof(DragManager));


        public bool IsDraging { get; set; }

        public bool IsMultiSelect { get; set; }

        public void SetIsDraging(DependencyObject item, bool value)
        {
            item.SetValue(isDragingProperty, value);

        }

        public bool GetIsDraging(DependencyObject item)
        {
            return (bool)item.GetValue(isDragingProperty);

        }

        /// <summary>
        /// Does nothing unless the item is in the dragged list; then every item in the list gets
        /// the flag, not only the one passed.
        /// </summary>
        public void MarkMultiState(TreeViewItem item, bool value)
        {
            if (currentDragItems.Contains(item))
                currentDragItems.ForEach(x => x.SetValue(isMultiSelectProperty, value));
        }


        public DragManager(List<TreeViewItem> dragElements)
        {
            currentDragItems = dragElements;
            // The helper gets an array built from the list, and the cursor is shown at once,
            // before any UpdateCursor call.
            imageCursorHelper = new ImageCursorHelper(dragElements.ToArray());
            imageCursorHelper.ShowImageCursor();
        }


        public void UpdateCursor()
        {
            imageCursorHelper.SetImageCursorPosition();
        }

        public void closeCursor()
        {
            imageCursorHelper.clearImageCursor();
        }



    }

}
