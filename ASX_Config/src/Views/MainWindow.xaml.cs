namespace ASX_Config.Views
{
    /// <summary>
    /// Main window: MainViewModel is its DataContext, so DialogManager shows the view models'
    /// dialogs here and the window calls OnLoad (port refresh) and OnClose (disconnect).
    /// </summary>
    public partial class MainWindow : Talrenix.WPF.Controls.Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
