// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (CommonOpenFileDialog, CommonFileDialogFilter,
// CommonFileDialogResult), which NuGet does not serve here. Only the members that 004 (ASX
// Programming Utility) and 007 (Autosampler Alignment Utility) call; the work is done by the
// framework's own System.Windows.Forms OpenFileDialog and FolderBrowserDialog.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    /// <summary>
    /// A named filter; the extension list is separated by commas or semicolons, each given as
    /// "cup", ".cup" or "*.cup".
    /// </summary>
    public class CommonFileDialogFilter
    {
        public CommonFileDialogFilter(string displayName, string extensionList)
        {
            DisplayName = displayName;
            Extensions = (extensionList ?? string.Empty)
                .Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(e => "*." + e.Trim().TrimStart('*').TrimStart('.'))
                .ToArray();
        }

        public string DisplayName { get; }
        public string[] Extensions { get; }

        /// <summary>The filter in the form Windows Forms takes, e.g. "CUP (*.cup)|*.cup".</summary>
        internal string ToFormsFilter()
        {
            var patterns = string.Join(";", Extensions);
            return $"{DisplayName} ({patterns})|{patterns}";
        }
    }

    public class CommonOpenFileDialog : IDisposable
    {
        public CommonOpenFileDialog() { }

        public CommonOpenFileDialog(string title) { Title = title; }

        public string Title { get; set; }
        public Collection<CommonFileDialogFilter> Filters { get; } = new Collection<CommonFileDialogFilter>();
        public bool EnsurePathExists { get; set; }
        public bool IsFolderPicker { get; set; }
        public bool Multiselect { get; set; }
        public bool RestoreDirectory { get; set; }
        public string InitialDirectory { get; set; }
        public string DefaultDirectory { get; set; }
        public string DefaultFileName { get; set; }

        /// <summary>The chosen file or folder; kept after Dispose.</summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            var directory = string.IsNullOrEmpty(InitialDirectory) ? DefaultDirectory : InitialDirectory;
            if (IsFolderPicker)
            {
                using (var folder = new FolderBrowserDialog { Description = Title, SelectedPath = directory ?? string.Empty })
                {
                    if (folder.ShowDialog() != DialogResult.OK)
                        return CommonFileDialogResult.Cancel;
                    FileName = folder.SelectedPath;
                    return CommonFileDialogResult.Ok;
                }
            }

            using (var file = new OpenFileDialog
            {
                Title = Title,
                Filter = string.Join("|", Filters.Select(f => f.ToFormsFilter())),
                CheckPathExists = EnsurePathExists,
                Multiselect = Multiselect,
                RestoreDirectory = RestoreDirectory,
                InitialDirectory = directory,
                FileName = DefaultFileName
            })
            {
                if (file.ShowDialog() != DialogResult.OK)
                    return CommonFileDialogResult.Cancel;
                FileName = file.FileName;
                return CommonFileDialogResult.Ok;
            }
        }

        public void Dispose() { }
    }
}
