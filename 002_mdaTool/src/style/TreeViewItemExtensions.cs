using System.Windows.Controls;

namespace mdaTool.style
{
    public static class TreeViewItemExtensions
    {
        /// <summary>
        /// The number of TreeViewItems above the item: 0 for a top-level item.
        /// </summary>
        public static int GetDepth(this TreeViewItem item)
        {
            int depth = 0;
            for (var parent = ItemsControl.ItemsControlFromItemContainer(item); parent is TreeViewItem parentItem; parent = ItemsControl.ItemsControlFromItemContainer(parentItem))
            {
                depth++;
            }
            return depth;
        }
    }
}
