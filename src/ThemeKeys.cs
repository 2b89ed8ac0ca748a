using System.Windows.Controls;

namespace CynoLix
{
    /// <summary>
    /// x:Key of each brush in Themes/ColorGray.xaml.
    /// </summary>
    public static class BrushKeys
    {
        public const string Window = "Brush.Window";
        public const string Border = "Brush.Border";
        public const string Text = "Brush.Text";
        public const string TextHighlight = "Brush.TextHighlight";
        public const string DataWhite = "Brush.DataWhite";
    }

    /// <summary>
    /// x:Key of each font resource in Themes/InstallStyles.xaml.
    /// </summary>
    public static class FontKeys
    {
        public const string Smaller = "Font.Smaller";
        public const string Bigger = "Font.Bigger";
        public const string SystemButton = "Font.SystemButton";
    }

    // Their looks come from the implicit styles in Themes/InstallModuleStyles.xaml.
    public class OkButton : Button
    {
    }

    public class DialogButton : Button
    {
    }

    public class CloseButton : Button
    {
    }
}
