namespace BraraLinCommonFiles.Models.Users
{
    /// <summary>
    /// The user a request's token names.
    /// </summary>
    public class TvtUser
    {
        public int Id { get; set; }
        public string Login { get; set; } = "";
        public string Email { get; set; } = "";
    }

    /// <summary>
    /// What the media endpoints know of the caller: the user, its e-mail and whether it calls as an AI agent.
    /// </summary>
    public class ViewBag
    {
        public TvtUser tvtUser { get; set; } = new TvtUser();
        public string userEmail { get; set; } = "";
        public bool IsAIAccess { get; set; }
    }
}
