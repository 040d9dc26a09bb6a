namespace QuaviZo.sources
{
    /// <summary>
    /// The option buffers of the database (tvt.tvto) and of the user (userOptions). The company's row of mainOptions
    /// holds one column a field (BraraLinLocalDatabase.session.cs); BraraLin's UpdateDatabaseStructure creates them.
    /// </summary>
    public class TVTBufOptions
    {
        public int[] bufVX = new int[30];
        public int[] bufVX1 = new int[30];
        public int[] bufVX2 = new int[30];
        public string[] bufSX = new string[30];
        public string[] bufSX1 = new string[30];
        public string braralinLocalDir = "";
    }
}
