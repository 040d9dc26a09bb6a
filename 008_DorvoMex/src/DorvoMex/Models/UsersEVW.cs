namespace DorvoMex.Models
{
    /// <summary>The users of the web access, as their rights are named by the controllers.</summary>
    public static class UsersEVW
    {
        /// <summary>
        /// Indexes of TVTUser.R.rights the web reads: SpecialAdminCV, the right to work on the other
        /// clouds of coffres.xml (com 79, 91, 100), at 54, an index no other right uses; QuaviZo's
        /// rights window grants it.
        /// </summary>
        public enum RIGHTS
        {
            SpecialAdminCV = 54
        }
    }
}
