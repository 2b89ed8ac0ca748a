/*
 * Entry point that builds a borderless, topmost, draggable window and picks its content from the
 * command line. RunMode RunUpdate with SilentUpdate hosts PrivotecAutoUpdateLayout; RunUpdate
 * without it hosts UpdateLayout; any other RunMode hosts InstallWidget; no RunMode shows an error
 * text. Unhandled exceptions are logged through Helps.OutPut.
 */
using System;
using System.Net.Http;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
namespace CynoLix
{
    class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application app = new Application
            {
                ShutdownMode = System.Windows.ShutdownMode.OnMainWindowClose
            };
            //声明捕获全局异常事件
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // 捕获非UI线程异常
            AppDomain.CurrentDomain.UnhandledException += FinalHandlerFromUnUIThread;
            // 捕获UI线程异常
            Application.Current.DispatcherUnhandledException += FinalHandler;
            // AllowsTransparency requires WindowStyle None; with no title bar, the window is moved
            // by the handler attached below.
            Window mainWindow = new System.Windows.Window
            {
                Topmost = true,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                SizeToContent = System.Windows.SizeToContent.WidthAndHeight,
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
            };
            //窗体默认不能移动，加上鼠标左键按下事件能够拖动
            app.MainWindow = mainWindow;
            mainWindow.MouseLeftButtonDown += PrimaryWindow_MouseLeftButtonDown;

            CommandLineArgs cmdArgs = new CommandLineArgs(args);
            if (cmdArgs.ContainsKey("RunMode"))
            {
                if (cmdArgs["RunMode"] == "RunUpdate")//升级调用
                {
                    // The layout constructors run before Show, so PrivotecAutoUpdateLayout can
                    // exit the process during its argument checks before any window appears.
                    mainWindow.Content = cmdArgs.ContainsKey("SilentUpdate") ? new PrivotecAutoUpdateLayout(args) : new UpdateLayout(args);
                }
                else
                {
                    mainWindow.Content = new InstallWidget(args);//安装
                }

            }
            else
            {
                mainWindow.Content = "命令行参数错误！";
            }
            mainWindow.Show();
            app.Run(mainWindow);
        }
        //捕获异常
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                Helps.OutPut(ex.ToString());
            }
        }
        /// <summary>
        /// Attached to the same event as the handler above, so each unhandled exception is logged
        /// by both.
        /// </summary>
        private static void FinalHandlerFromUnUIThread(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                Helps.OutPut(ex.ToString());
            }
        }

        public static async void FinalHandler(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the dispatcher running after a UI-thread
            // exception.
            e.Handled = true;
            if (e.Exception != null)
            {
                Helps.OutPut(e.Exception.ToString());
            }
        }

        private static void PrimaryWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws when the left button is no longer pressed; the empty catch ignores
            // that.
            try
            {
                (sender as Window).DragMove();
            }

            catch
            {

            }
        }
    }

}
