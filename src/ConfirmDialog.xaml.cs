using System.Configuration;
using System.Windows;
using System.Windows.Media;

namespace App
{
    /// <summary>
    /// Asks before an action: yes gives DialogResult true; no, or closing it, gives false.
    /// </summary>
    public sealed partial class ConfirmDialog : Window
    {
        public ConfirmDialog(ImageSource icon, string title)
        {
            InitializeComponent();
            Icon = icon;
            Title = title;
        }

        public static bool OpenDonatePage()
        {
            return SystemHelper.OpenUrl(ConfigurationManager.AppSettings["DonateUrl"]);
        }

        private void yesButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
