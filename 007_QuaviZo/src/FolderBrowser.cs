namespace QuaviZo
{
    /// <summary>
    /// Asks for a folder (App.choisirDirectory before Windows Vista): the Windows folder dialog with its title;
    /// Flags keeps the options asked (the dialog always shows its edit box and its new style).
    /// </summary>
    public class FolderBrowser
    {
        public string Title = "";
        public BrowseFlags Flags = 0;
        public string DirectoryPath = "";

        public bool ShowDialog()
        {
            using (System.Windows.Forms.FolderBrowserDialog d = new System.Windows.Forms.FolderBrowserDialog())
            {
                d.Description = Title;
                d.ShowNewFolderButton = (Flags & BrowseFlags.BIF_NEWDIALOGSTYLE) != 0;
                if (d.ShowDialog() != System.Windows.Forms.DialogResult.OK) return false;
                DirectoryPath = d.SelectedPath;
                return true;
            }
        }
    }
}
