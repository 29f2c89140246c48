using System.Windows.Input;

namespace Talrenix.WPF.Framework
{
    /// <summary>
    /// Represents the control for the standard about dialog.
    /// </summary>
    public partial class AboutDialog : Controls.Dialog
    {
        /// <summary>
        /// Creates a new instance of the <see cref="AboutDialog"/> class.
        /// </summary>
        public AboutDialog()
        {
            IsCancelable = true;
            InitializeComponent();
            // Return is marked handled so the key press stops here, and the dialog closes with a
            // true result.
            PreviewKeyDown += AboutDialog_PreviewKeyDown;
        }
        private void AboutDialog_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                Close(true);
            }
        }

        internal AboutDialog(string title, string version, string partNumber, string copyright)
            : this()
        {
            txtTitle.Text = title;
            runVersion.Text = version;
            runProductName.Text = partNumber;
            txtCopyright.Text = copyright;
            // The parameterless constructor sets this to true first, so only this constructor
            // makes the dialog non-cancelable.
            IsCancelable = false; // prevent users from cancelling the dialog unintentionally
            // In the dark theme all four text blocks drop to 0.78 opacity; other themes keep the
            // XAML defaults.
            if (ThemeManager.Theme == Themes.AppTheme.Dark)
            {
                // HACK: force lighter opacity for dark themes
                txtTitle.Opacity = 0.78;
                txtVersion.Opacity = 0.78;
                txtProductName.Opacity = 0.78;
                txtCopyright.Opacity = 0.78;
            }
        }
    }
}
