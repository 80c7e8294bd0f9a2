// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (the package is not served here): only the members
// Shared's Form.Helper calls, handing on to WPF's OpenFolderDialog and OpenFileDialog.
namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult { None, Ok, Cancel }

    public class CommonFileDialogFilter
    {
        /// <summary>
        /// The list is kept as given and later joined into WPF's filter unchanged, whereas the code
        /// pack throws on an empty list and splits it at commas and semicolons into bare
        /// extensions.
        /// </summary>
        public CommonFileDialogFilter(string displayName, string extensionList)
        {
            DisplayName = displayName;
            ExtensionList = extensionList;
        }

        public string DisplayName { get; }
        public string ExtensionList { get; }
    }

    public class CommonOpenFileDialog
    {
        public string Title { get; set; }
        public bool IsFolderPicker { get; set; }
        public bool EnsurePathExists { get; set; }
        public bool EnsureFileExists { get; set; }
        public bool Multiselect { get; set; }
        public string InitialDirectory { get; set; }
        public string FileName { get; private set; }
        public List<CommonFileDialogFilter> Filters { get; } = new();

        public CommonFileDialogResult ShowDialog()
        {
            Microsoft.Win32.CommonItemDialog dialog;
            if (IsFolderPicker)
            {
                dialog = new Microsoft.Win32.OpenFolderDialog { Multiselect = Multiselect };
            }
            else
            {
                dialog = new Microsoft.Win32.OpenFileDialog
                {
                    Multiselect = Multiselect,
                    CheckFileExists = EnsureFileExists,
                    CheckPathExists = EnsurePathExists,
                    Filter = string.Join("|", Filters.Select(f => f.DisplayName + "|" + f.ExtensionList))
                };
            }
            dialog.Title = Title;
            dialog.InitialDirectory = InitialDirectory;
            if (dialog.ShowDialog() != true) return CommonFileDialogResult.Cancel;
            FileName = dialog is Microsoft.Win32.OpenFolderDialog folder ? folder.FolderName : ((Microsoft.Win32.OpenFileDialog)dialog).FileName;
            return CommonFileDialogResult.Ok;
        }
    }
}
