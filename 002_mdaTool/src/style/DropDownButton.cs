/*
 * A toggle button that opens its ContextMenu beside itself when clicked and shows as checked while
 * that menu is open. The IsChecked binding to Menu.IsOpen drives the checked state, and OnClick
 * opens the menu at the chosen Placement. Both the DataContextChanged handler and OnMenuChanged
 * copy the button's DataContext onto the menu, so the menu gets it whichever of the two is set
 * first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace mdaTool.style
{
    public class DropDownButton : ToggleButton
    {
        private PlacementMode _placement = PlacementMode.Bottom;

        public DropDownButton()
        {
            // Binding to this button's own Menu.IsOpen makes the check state follow the menu, so
            // it clears whenever the menu closes, however it is closed.
            Binding b = new Binding("Menu.IsOpen");
            b.Source = this;
            this.SetBinding(IsCheckedProperty, b);
            this.DataContextChanged += (object sender, DependencyPropertyChangedEventArgs args) =>
            {
                if (this.Menu != null) {
                    this.Menu.DataContext = this.DataContext;
                }
            };
        }

        public static readonly DependencyProperty MenuProperty =
            DependencyProperty.Register("Menu",
            typeof(ContextMenu), typeof(DropDownButton),
            new UIPropertyMetadata((ContextMenu)null, OnMenuChanged));

        public ContextMenu Menu
        {
            get
            {
                return (ContextMenu)GetValue(MenuProperty);
            }
            set
            {
                SetValue(MenuProperty, value);
            }
        }

        /// <summary>
        /// A plain CLR property, so it cannot be bound or styled; it is read afresh on each click.
        /// </summary>
        public PlacementMode Placement
        {
            get
            {
                return _placement;
            }
            set
            {
                _placement = value;
            }
        }

        private static void OnMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DropDownButton _this = (DropDownButton)d;
            ContextMenu _menu = (ContextMenu)e.NewValue;
            if (_menu != null) {
                _menu.DataContext = _this.DataContext;
            }
        }

        /// <summary>
        /// Because the base is not called, no toggling happens here and the Click event and Command
        /// are not raised; the checked state comes only from the binding. Bottom placement gets a
        /// 3-pixel vertical gap and Right a 3-pixel horizontal gap, while other placements get no
        /// offset.
        /// </summary>
        protected override void OnClick()
        {
            if (Menu != null) {
                Menu.PlacementTarget = this;
                Menu.Placement = Placement;
                Menu.IsOpen = true;
                if (Placement == PlacementMode.Bottom) {
                    Menu.VerticalOffset = 3;
                }
                else if (Placement == PlacementMode.Right) {
                    Menu.HorizontalOffset = 3;
                }
            }
        }
    }
}
