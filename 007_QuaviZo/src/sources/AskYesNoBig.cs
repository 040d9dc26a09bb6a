namespace QuaviZo.sources
{
    /// <summary>
    /// The question box of App.TVTMessageBoxBig: AskYesNo with its message in a larger font.
    /// </summary>
    public class AskYesNoBig : AskYesNo
    {
        public AskYesNoBig(string windowTitle, string title, double width, int mode)
            : base(windowTitle, title, width, mode)
        {
            message.FontSize = 16;
        }
    }
}
