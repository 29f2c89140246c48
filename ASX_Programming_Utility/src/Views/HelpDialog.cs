/*
 * Builds a help dialog with fixed usage text and, when a Help folder exists next to the program,
 * one button per file in that folder. Each button asks HelpManager to open its file by folder and
 * file name. The dialog has a single Okay button and can also be cancelled.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Talrenix.WPF;
using Talrenix.WPF.Controls;
using Talrenix.WPF.Framework;
using Talrenix.WPF.MVVM;

namespace ASX_Programming_Utility.Views
{
    /// <summary>
    /// The program's help: how a board is programmed, and a button for each help document in the
    /// Help folder beside the program, opened through HelpManager.
    /// </summary>
    public class HelpDialog : Dialog
    {
        private const string HelpFolder = "Help";

        private const string Text =
            "Connect a board by USB (or a serial port, when RS-232 is allowed in the Mode menu). With more than one board, pick it from the list.\n\n" +
            "Production: filter the package library by part number or name, pick the CUP package, enter the serial number and program.\n\n" +
            "Customer: open a .cup file and program. Advanced (Mode menu) lets you change the serial number and choose the steps.\n\n" +
            "Each stage shows its progress; Cancel stops the run. A log is written for each serial number. " +
            "Settings holds the shared folders for the package library and the logs.";

        public HelpDialog()
        {
            Title = "Help";
            DialogStyle = DialogStyle.Okay;
            IsCancelable = true;
            var panel = new StackPanel { MaxWidth = 480 };
            panel.Children.Add(new TextBlock { Text = Text, TextWrapping = TextWrapping.Wrap });
            var folder = Path.Combine(About.Directory, HelpFolder);
            // If the folder is missing, the dialog shows only the text, with no buttons.
            if (Directory.Exists(folder))
            {
                // GetFiles lists only the top level of the folder, so files in subfolders get no
                // button, and the button order follows whatever order the file system returns.
                foreach (var file in Directory.GetFiles(folder))
                {
                    var name = Path.GetFileName(file);
                    // The name is declared inside the loop, so each command captures its own file.
                    // HelpManager is given the relative folder name, not the full path.
                    panel.Children.Add(new Button { Content = name, Margin = new Thickness(0, 8, 0, 0), Command = new RelayCommand(() => HelpManager.Show(HelpFolder, name)) });
                }
            }
            Content = panel;
        }
    }
}
