/*
 * Shows a borderless, topmost, draggable message window that is built entirely in code and styled
 * through dynamic resource keys. The title-and-message constructor builds a layout with a single
 * confirm button. The parameterless constructor builds no content, so the caller must call
 * InitQuestionLayout to get a yes/no layout. Both constructors assign CloseBtn before any title
 * bar is built, because MakeTitle docks that same button instance. The answer buttons report
 * through DialogResult, so the window is meant to be shown with ShowDialog.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;
using System.Text.Unicode;

using System.Windows.Media;
using SevenZipExtractor;
using System.Windows.Media.Animation;
using System.IO.Compression;
using System.Windows.Controls;
using System.Security.Principal;
using Microsoft.Win32;

namespace CynoLix
{
    public class PrivotecMessageBox: Window
    {
        public PrivotecMessageBox(string title, string message) {
            WindowStartupLocation= WindowStartupLocation.CenterScreen;
            SizeToContent = SizeToContent.WidthAndHeight ;
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            MouseLeftButtonDown += PrivotecMessageBox_MouseLeftButtonDown;
            BorderThickness = new Thickness(1);
            this.SetResourceReference(Control.BackgroundProperty, BrushKeys.Window);
            this.SetResourceReference(Control.BorderBrushProperty, BrushKeys.Border);
            // CloseBtn must be replaced here, before InitDefaultLayout runs, so that the title bar
            // hosts the styled close button and not the plain default from the field initializer.
            CloseBtn = MakeCloseButton("DrawingGroup.CloseBtn");
            Content = InitDefaultLayout(title, message);
            Topmost = true;
        }
        public PrivotecMessageBox() {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            MouseLeftButtonDown += PrivotecMessageBox_MouseLeftButtonDown;
            BorderThickness = new Thickness(1);
            this.SetResourceReference(Control.BackgroundProperty, BrushKeys.Window);
            this.SetResourceReference(Control.BorderBrushProperty, BrushKeys.Border);
            CloseBtn = MakeCloseButton("DrawingGroup.CloseBtn");
            // Only this constructor sets an owner; the title-and-message one relies on Topmost to
            // stay in front.
            Owner = Application.Current.MainWindow;

        }
        void PrivotecMessageBox_Closed(object sender, EventArgs e) {
            Application.Current.Shutdown();
        }
        private DockPanel InitDefaultLayout(string title, string message)
        {
            // The panel has a fixed size, and SizeToContent then fits the window to 370x140 plus
            // the 1-pixel border on each side.
            DockPanel Root = new DockPanel() { Width = 370, Height = 140 };

            DockPanel Title = MakeTitle(title);

            TextBlock Msg = new TextBlock() { Margin = new Thickness(0, 5, 0, 0), Padding = new Thickness(5), Text = message, TextWrapping=TextWrapping.Wrap};
            Msg.SetForegroundKey(BrushKeys.Text);

            OkButton BtnOk = new OkButton() { Content = "确定", Margin = new Thickness(0, 0, 30, 10) , HorizontalAlignment= HorizontalAlignment.Right };
            BtnOk.Click += Btn_Click;

            Root.AddChild(Title, Dock.Top);
            Root.AddChild(BtnOk, Dock.Bottom);
            // The message is added last so that the DockPanel's last-child fill gives it the space
            // left between the title and the button.
            Root.AddChild(Msg, Dock.Top);
            return Root;
        }
        public DockPanel InitQuestionLayout(string title, string message) {
            DockPanel Root = new DockPanel() { Width = 400, Height = 200 };

            DockPanel Title = MakeTitle(title);

            TextBlock Msg = new TextBlock() { Margin = new Thickness(30, 5, 30, 0), Padding = new Thickness(5), Text = message, TextWrapping = TextWrapping.Wrap };

            DialogButton BtnOk = new DialogButton() { Content = "是", Margin = new Thickness(0, 0, 0, 0) , HorizontalAlignment= HorizontalAlignment.Right };
            OkButton BtnNo = new OkButton() { Content = "否", Margin = new Thickness(20, 0, 0, 0) , HorizontalAlignment= HorizontalAlignment.Right };

            Msg.SetForegroundKey(BrushKeys.Text);

            DockPanel btnContainer = new DockPanel() { Margin = new Thickness(0, 0, 30, 10) };

            BtnOk.Click += Btn_Click;
            BtnNo.Click += CancelBtn_Click;

            // Hiding the close button forces an answer through yes or no.
            CloseBtn.Visibility = Visibility.Collapsed;

            btnContainer.AddChild(BtnNo, Dock.Right);
            btnContainer.AddChild(BtnOk, Dock.Right);

            Root.AddChild(Title, Dock.Top);
            Root.AddChild(btnContainer, Dock.Bottom);
            // The message is again the last child, so it takes the space left between the title
            // and the button row.
            Root.AddChild(Msg, Dock.Top);

            // Unlike InitDefaultLayout, this method also installs the layout as the window
            // content, so the returned panel is already displayed.
            this.Content = Root;
            return Root;
        }
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, and ShowDialog then
            // returns false.
            Window.GetWindow(sender as DependencyObject).DialogResult = false;
        }
        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            // Both the single confirm button and the yes button end up here, and ShowDialog then
            // returns true.
            Window.GetWindow(sender as DependencyObject).DialogResult = true;
        }
        private DockPanel MakeTitle(string tip)
        {
            // LastChildFill is off so the close button, added last, stays docked at the right edge
            // instead of stretching.
            DockPanel TitleContainer = new DockPanel() { VerticalAlignment = VerticalAlignment.Top, LastChildFill=false};

            Label TitleLabel = new Label() { Content = tip, Margin = new Thickness(2, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };

            Image Icon = new Image() { Source = Helps.CreateIconImageSource(), Height = 24, Width = 24, Margin=new Thickness(4,3,8,3)};

            TitleLabel.SetFontSizeKey(FontKeys.Smaller);
            
            TitleContainer.SetBackgroundKey("PrivotecWindow.TitleBackground");

            TitleContainer.AddChild(Icon, Dock.Left);
            TitleContainer.AddChild(TitleLabel, Dock.Left);
            TitleContainer.AddChild(CloseBtn, Dock.Right);

            // The click handler is attached each time a title is built, so a second title on the
            // same window would run Close twice per click.
            CloseBtn.Click += CloseBtn_Click;

            return TitleContainer;
        }
        void CloseBtn_Click(object sender,RoutedEventArgs e) {
            // Closing through this button leaves DialogResult unset, so ShowDialog returns false.
            Close();
        }
        void PrivotecMessageBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                (sender as Window).DragMove();
            }
            catch { }
        }
        /// <summary>
        /// 创建按键对象
        /// </summary>
        private CloseButton MakeCloseButton(string drawkey) {
            // The glyph is a Path whose geometry comes from the resource named by drawkey, so any
            // drawing key in the resources can be passed in.
            System.Windows.Shapes.Path img = new System.Windows.Shapes.Path();
            img.SetResourceReference(System.Windows.Shapes.Path.FillProperty, BrushKeys.Text);
            img.SetResourceReference(System.Windows.Shapes.Path.DataProperty, drawkey);

            CloseButton btn = new CloseButton();
            btn.MinHeight = 30;
            btn.MinWidth = 30;
            btn.BorderThickness = new Thickness(0);
            btn.Padding = new Thickness(0);
            btn.Content = img;
            btn.SetFontSizeKey(FontKeys.Bigger);
            btn.SetResourceReference(Control.FontFamilyProperty, FontKeys.SystemButton);
            // Only the close glyph switches to the highlight brush on hover; other keys keep the
            // text brush.
            if (drawkey == "DrawingGroup.CloseBtn")
            {
                btn.MouseEnter += (sender, e) =>
                {
                    img.SetResourceReference(System.Windows.Shapes.Path.FillProperty, BrushKeys.TextHighlight);
                };
                btn.MouseLeave += (sender, e) =>
                {
                    img.SetResourceReference(System.Windows.Shapes.Path.FillProperty, BrushKeys.Text);
                };
            }
            return btn;
        }
        /// <summary>
        /// This default button is overwritten in both constructors by the result of
        /// MakeCloseButton.
        /// </summary>
        private Button CloseBtn = new Button() { HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };
    }
}
