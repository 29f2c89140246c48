/*
 * Shows a file or folder path in a templated text box and lets the user pick one through a common
 * open dialog. ChooseCommand runs ChoosePath, which starts the dialog from the current Path when
 * it still exists on disk. It then writes the chosen path back to Path, adding a trailing
 * separator for folders and, if Relative is set, making it relative to About.Directory. On load
 * and after each Path change, the text box scrolls to its right end so the end of a long path
 * stays visible, and the mouse wheel scrolls it sideways.
 */
using Talrenix.WPF;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ASX_Programming_Utility.Controls
{
    /// <summary>
    /// The template must supply a TextBox named PART_TextBox, because both load paths use the cast
    /// result without a null check.
    /// </summary>
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    public class PathPicker : Control
    {
        private TextBox textBox = null;
        /// <summary>
        /// Stays null until the template's text box has loaded, so OnPathChanged skips scrolling
        /// for any Path set before then.
        /// </summary>
        private ScrollViewer scrollViewer = null;

        public PathPicker()
        {
            // The command is created once per control and stored in a read-only dependency
            // property, so bindings can invoke it but not replace it.
            ChooseCommand = new Talrenix.WPF.MVVM.RelayCommand(ChoosePath);
            Loaded += PathPicker_Loaded;
        }

        private void PathPicker_Loaded(object sender, RoutedEventArgs e)
        {
            textBox = GetTemplateChild("PART_TextBox") as TextBox;
            // Takes the text box's first visual child and then that child's fourth child; the
            // template must put a ScrollViewer there, or the cast yields null and the subscription
            // below throws.
            var border = VisualTreeHelper.GetChild(textBox, 0);
            scrollViewer = VisualTreeHelper.GetChild(border, 3) as ScrollViewer;
            scrollViewer.PreviewMouseWheel += ScrollViewer_PreviewMouseWheel;
            // Brings the end of a path that was set before the control loaded into view.
            scrollViewer.ScrollToRightEnd();
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = sender as ScrollViewer;
            // A positive Delta comes from rolling the wheel away from the user and scrolls left;
            // zero or negative scrolls right.
            if (e.Delta > 0)
            {
                scrollViewer.LineLeft();
            }
            else
            {
                scrollViewer.LineRight();
            }
            // Marking the event handled keeps the text box from applying its own vertical wheel
            // scrolling.
            e.Handled = true;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            textBox = GetTemplateChild("PART_TextBox") as TextBox;
            // Repeats the scroll viewer lookup from PathPicker_Loaded, here once the templated
            // text box has loaded.
            textBox.Loaded += (s, e) =>
            {
                var border = VisualTreeHelper.GetChild(textBox, 0);
                scrollViewer = VisualTreeHelper.GetChild(border, 3) as ScrollViewer;
            };
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(PathPicker), new UIPropertyMetadata(null));

        public string Path
        {
            get => (string)GetValue(PathProperty);
            set => SetValue(PathProperty, value);
        }
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register("Path", typeof(string), typeof(PathPicker), new UIPropertyMetadata(null, OnPathChanged));
        private static void OnPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pathPicker = d as PathPicker;
            // The null-conditional call skips scrolling while the template has not loaded yet.
            pathPicker.scrollViewer?.ScrollToRightEnd();
        }

        public bool IsFolder
        {
            get => (bool)GetValue(IsFolderProperty);
            set => SetValue(IsFolderProperty, value);
        }
        public static readonly DependencyProperty IsFolderProperty = DependencyProperty.Register("IsFolder", typeof(bool), typeof(PathPicker), new UIPropertyMetadata(false));

        public bool Relative
        {
            get => (bool)GetValue(RelativeProperty);
            set => SetValue(RelativeProperty, value);
        }
        public static readonly DependencyProperty RelativeProperty = DependencyProperty.Register("Relative", typeof(bool), typeof(PathPicker), new UIPropertyMetadata(false));

        public string FilterName
        {
            get => (string)GetValue(FilterNameProperty);
            set => SetValue(FilterNameProperty, value);
        }
        public static readonly DependencyProperty FilterNameProperty = DependencyProperty.Register("FilterName", typeof(string), typeof(PathPicker), new UIPropertyMetadata(null));

        public string FilterExtensions
        {
            get => (string)GetValue(FilterExtensionsProperty);
            set => SetValue(FilterExtensionsProperty, value);
        }
        public static readonly DependencyProperty FilterExtensionsProperty = DependencyProperty.Register("FilterExtensions", typeof(string), typeof(PathPicker), new UIPropertyMetadata(null));

        public ICommand ChooseCommand
        {
            get => (ICommand)GetValue(ChooseCommandProperty);
            private set => SetValue(ChooseCommandPropertyKey, value);
        }
        public static readonly DependencyPropertyKey ChooseCommandPropertyKey = DependencyProperty.RegisterReadOnly("ChooseCommand", typeof(ICommand), typeof(PathPicker), new UIPropertyMetadata(null));
        public static readonly DependencyProperty ChooseCommandProperty = ChooseCommandPropertyKey.DependencyProperty;

        private void ChoosePath()
        {
            // Starts in About.Directory unless Path below points to a folder that exists.
            var dialog = new CommonOpenFileDialog
            {
                InitialDirectory = About.Directory,
                IsFolderPicker = IsFolder,
            };

            if (!string.IsNullOrEmpty(Path))
            {
                if (IsFolder)
                {
                    if (Directory.Exists(Path))
                    {
                        dialog.InitialDirectory = Path;
                    }
                }
                else
                {
                    // In file mode the dialog opens in the file's parent folder, and the file name
                    // is preselected only if the file itself exists.
                    var folder = System.IO.Path.GetDirectoryName(Path);
                    if (Directory.Exists(folder))
                    {
                        dialog.InitialDirectory = folder;
                        if (File.Exists(Path))
                        {
                            dialog.DefaultFileName = System.IO.Path.GetFileName(Path);
                        }
                    }
                }
            }

            // A filter is added only when extensions are given; FilterName may then still be null.
            if (!string.IsNullOrEmpty(FilterExtensions))
            {
                dialog.Filters.Add(new CommonFileDialogFilter(FilterName, FilterExtensions));
            }

            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                var result = dialog.FileName;
                // Folder results always end with a separator, so C:\Data becomes C:\Data\.
                if (IsFolder && !result.EndsWith($"{System.IO.Path.DirectorySeparatorChar}"))
                {
                    result += $"{System.IO.Path.DirectorySeparatorChar}";
                }
                if (Relative)
                {
                    // The base gets a trailing separator so Uri treats it as a folder; with base
                    // C:\App\, the path C:\App\cfg\a.bin becomes cfg\a.bin.
                    result = MakeRelative(result, $"{About.Directory}{System.IO.Path.DirectorySeparatorChar}");
                }
                Path = result;
            }
        }

        /// <summary>
        /// Builds the relative path by comparing file URIs; with folder C:\App\ and path
        /// C:\Other\x.bin, the result is ..\Other\x.bin.
        /// </summary>
        private static string MakeRelative(string path, string folder)
        {
            var relative = new Uri(folder).MakeRelativeUri(new Uri(path));
            // A path on another drive cannot be made relative, so it is kept as it is.
            if (relative.IsAbsoluteUri)
            {
                return path;
            }
            // Uri escapes characters such as spaces, so My%20Files is turned back into My Files
            // after the slashes become platform separators.
            return Uri.UnescapeDataString(relative.ToString()
                                          .Replace('/', System.IO.Path.DirectorySeparatorChar));
        }
    }
}
