// Stand-in for the Windows API Code Pack (Microsoft.WindowsAPICodePack.Dialogs, .Shell): the common file and
// folder dialogs, shown by WPF's own OpenFileDialog, OpenFolderDialog and SaveFileDialog.
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>
    /// Shows a WPF open-file, open-folder or save dialog. ShowDialog returns Cancel for any result
    /// but true and sets FileName only on Ok.
    /// </summary>
    public enum CommonFileDialogResult { None, Ok, Cancel }

    public abstract class CommonFileDialog
    {
        public string Title { get; set; }
        public string InitialDirectory { get; set; }
        public string DefaultDirectory { get; set; }
        public string DefaultFileName { get; set; }
        public string DefaultExtension { get; set; }
        /// <summary>
        /// EnsureReadOnly and AllowNonFileSystemItems are stored but never passed to a WPF dialog.
        /// </summary>
        public bool EnsureReadOnly { get; set; }
        public bool AllowNonFileSystemItems { get; set; }
        public string FileName { get; protected set; }

        protected abstract CommonDialog Create();
        protected abstract string Chosen(CommonDialog dialog);

        public CommonFileDialogResult ShowDialog()
        {
            CommonDialog dialog = Create();
            if (dialog.ShowDialog() != true) return CommonFileDialogResult.Cancel;
            FileName = Chosen(dialog);
            return CommonFileDialogResult.Ok;
        }

        protected string Directory => InitialDirectory ?? DefaultDirectory;
    }

    public class CommonOpenFileDialog : CommonFileDialog
    {
        public bool IsFolderPicker { get; set; }

        protected override CommonDialog Create()
        {
            if (IsFolderPicker) return new OpenFolderDialog { Title = Title, InitialDirectory = Directory, DefaultDirectory = DefaultDirectory };
            return new OpenFileDialog { Title = Title, InitialDirectory = Directory, FileName = DefaultFileName, DefaultExt = DefaultExtension };
        }

        protected override string Chosen(CommonDialog dialog)
        {
            return dialog is OpenFolderDialog folder ? folder.FolderName : ((OpenFileDialog)dialog).FileName;
        }
    }

    public class CommonSaveFileDialog : CommonFileDialog
    {
        protected override CommonDialog Create()
        {
            return new SaveFileDialog { Title = Title, InitialDirectory = Directory, FileName = DefaultFileName, DefaultExt = DefaultExtension, AddExtension = DefaultExtension != null };
        }

        protected override string Chosen(CommonDialog dialog) { return ((SaveFileDialog)dialog).FileName; }
    }
}

namespace Microsoft.WindowsAPICodePack.Shell
{
    /// <summary>QuaviZo imports this namespace and calls nothing in it.</summary>
    internal static class NamespaceDeclaration { }
}
