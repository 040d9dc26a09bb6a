namespace DorvoMex.Models
{
    /// <summary>The users of the web access, as their rights are named by the controllers.</summary>
    public static class UsersEVW
    {
        /// <summary>
        /// Indexes of TVTUser.R.rights: those of the rights window (the languages' messages 1000
        /// and on, 5 to 53), the extra levels of the players at 460 to 469 (five pairs of a level and
        /// its flags; 470 to 539 hold the other folder pairs), and SpecialAdminCV, the right to work
        /// on the other clouds of coffres.xml (com 79, 91, 100), at 54, an index no other right uses.
        /// </summary>
        public enum RIGHTS
        {
            EditPdfSlides = 5, PublishPdfSlides = 8, UpdateLocal = 13, UpdateInternet = 14, EditDatabases = 16,
            EditMediaInfo = 31, EncryptVideos = 35, MoveMedias = 36, MediaProperties = 40, AdminUser = 41,
            PlaylistsView = 42, PlaylistsEdit = 49, PlaylistsCreate = 50, PlaylistsDelete = 52, PlaylistsPublish = 53,
            ExtraLevels = 460, SpecialAdminCV = 54
        }
    }
}
