/*
 * Extension methods for building the installer's WPF UI in code. The Set*Key methods bind a brush
 * or font size to a named resource, such as a BrushKeys or FontKeys constant, through
 * SetResourceReference. Because that binding is a dynamic resource reference, the element follows
 * any later replacement of the resource, and a missing key throws nothing. HideHeader turns a
 * TabControl into a header-less page switcher.
 */
using System.Windows;
using System.Windows.Controls;

namespace CynoLix
{
    public static class TabControlExtension
    {
        /// <summary>
        /// Hides the headers of the pages already added; the pages are then switched by
        /// SelectedIndex.
        /// </summary>
        public static void HideHeader(this TabControl tabControl)
        {
            // Only the items already in Items when this runs are affected, so pages added later
            // keep their headers.
            foreach (var item in tabControl.Items)
            {
                // Items that are not TabItem objects are skipped, so their headers stay shown.
                if (item is TabItem tabItem)
                {
                    // Collapsed removes the header from layout, but the selected page's content is
                    // still shown.
                    tabItem.Visibility = Visibility.Collapsed;
                }
            }
        }
    }

    public static class ControlExtension
    {
        public static void SetBackgroundKey(this Control control, string key)
        {
            control.SetResourceReference(Control.BackgroundProperty, key);
        }

        public static void SetForegroundKey(this Control control, string key)
        {
            control.SetResourceReference(Control.ForegroundProperty, key);
        }

        public static void SetFontSizeKey(this Control control, string key)
        {
            control.SetResourceReference(Control.FontSizeProperty, key);
        }
    }

    public static class DockPanelExtension
    {
        public static void AddChild(this DockPanel panel, UIElement child, Dock dock = Dock.Left)
        {
            // Dock is an attached property that the parent DockPanel reads at layout; with the
            // default Left, children stack from the left edge.
            DockPanel.SetDock(child, dock);
            panel.Children.Add(child);
        }

        public static void SetBackgroundKey(this DockPanel panel, string key)
        {
            // DockPanel is not a Control, so the Panel property is bound.
            panel.SetResourceReference(Panel.BackgroundProperty, key);
        }
    }

    public static class GridExtension
    {
        public static void SetBackgroundKey(this Grid grid, string key)
        {
            grid.SetResourceReference(Panel.BackgroundProperty, key);
        }
    }

    public static class TextBlockExtension
    {
        public static void SetForegroundKey(this TextBlock textBlock, string key)
        {
            // TextBlock is not a Control and has its own Foreground property.
            textBlock.SetResourceReference(TextBlock.ForegroundProperty, key);
        }
    }
}
