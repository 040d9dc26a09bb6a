namespace BraraLinCommonFiles.Datas.Common.Types
{
    public static class Global
    {
        /// <summary>
        /// Kinds of media item (MediaItems.type) the download of an asset accepts.
        /// </summary>
        public enum EDbDocType
        {
            DefaultMedia = 0,
            Info = 1
        }
    }
}
