/*
 * Once the main window has loaded, it is enlarged if it lists more than six applets and then
 * recentred.
 */
using Talrenix.WPF.Controls;
using System.Windows;
using System.Windows.Controls;

namespace Launcher.Views
{
    public partial class MainWindow : Talrenix.WPF.Controls.Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            int appCount = Apps.Items.Count;

            //6 or less apps: It is left as default.
            if(appCount <= 6)
            {
                return;
            }

            double prevWidth = Width;
            double prevHeight = Height;

            // Seven or eight entries make the window wider only, nine make it taller only, and ten
            // or more do both.
            if(appCount == 7 || appCount == 8)
            {
                Width = MaxWidth;
            }

            if(appCount == 9)
            {
                Height = MaxHeight;
            }

            if(appCount >= 10)
            {
                Width = MaxWidth;
                Height = MaxHeight;
            }

            // Shifting by half the size change keeps the centre fixed; for example, growing from
            // 600 to a MaxWidth of 900 moves Left by -150.
            Left += (prevWidth - Width) / 2;
            Top += (prevHeight - Height) / 2;
        }
    }
}
