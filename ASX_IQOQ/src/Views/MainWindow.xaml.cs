namespace ASX_IQOQ.Views
{
    /// <summary>
    /// The port choice above the qualification screen of the connected unit.
    /// </summary>
    public partial class MainWindow : Talrenix.WPF.Controls.Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
