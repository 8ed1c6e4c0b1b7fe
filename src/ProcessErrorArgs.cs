/*
 * Builds and shows a short-lived notice window in code: an icon and one line of text, moved to the
 * lower-right corner of the work area and closed by a timer three seconds after it is shown. Each
 * Show makes its own window and timer, so calls share no state, and it has to run on a WPF UI
 * thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace App
{
    public enum TipType
    {
        ProcessTask
    }

    /// <summary>
    /// A tip shown after a task: a small topmost window that takes no focus and closes itself.
    /// </summary>
    internal sealed class ProcessErrorArgs
    {
        private readonly ImageSource icon;
        private readonly TipType type;
        private readonly string message;

        /// <summary>
        /// A message that isn't null replaces the default text of the TipType.
        /// </summary>
        public ProcessErrorArgs(ImageSource icon, TipType type, string message)
        {
            this.icon = icon;
            this.type = type;
            this.message = message;
        }

        public void Show()
        {
            StackPanel content = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(12) };
            content.Children.Add(new Image { Source = icon, Width = 32, Height = 32, Margin = new Thickness(0, 0, 12, 0) });
            // A null message falls back to the default text of the type.
            content.Children.Add(new TextBlock { Text = message ?? GetText(type), VerticalAlignment = VerticalAlignment.Center });
            Window tip = new Window
            {
                Content = content,
                WindowStyle = WindowStyle.ToolWindow,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                Topmost = true,
                ShowActivated = false,
                ShowInTaskbar = false,
                Focusable = false
            };
            // The window is placed after rendering, because ActualWidth and ActualHeight are only
            // known once SizeToContent has measured it.
            tip.ContentRendered += (sender, e) =>
            {
                tip.Left = SystemParameters.WorkArea.Right - tip.ActualWidth;
                tip.Top = SystemParameters.WorkArea.Bottom - tip.ActualHeight;
            };
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            // The timer is stopped first so that Tick cannot fire again on a window that is
            // already closed.
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                tip.Close();
            };
            tip.Show();
            timer.Start();
        }

        private static string GetText(TipType type)
        {
            switch (type)
            {
                case TipType.ProcessTask:
                    return "프로세스 작업을 마쳤습니다.";
                default:
                    // Types without their own text show the enum name.
                    return type.ToString();
            }
        }
    }
}
