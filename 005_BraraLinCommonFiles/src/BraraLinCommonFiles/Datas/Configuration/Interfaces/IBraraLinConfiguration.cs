namespace BraraLinCommonFiles.Datas.Configuration.Interfaces
{
    /// <summary>
    /// Settings of the BraraLin server: the SQL Server connection and the medias and BraraLin folders.
    /// </summary>
    public interface IBraraLinConfiguration
    {
        string ConnectionString { get; }
        string MediasDir { get; }
        string BraraLinDir { get; }
        string? EhpadPath { get; }
        string? EhpadURL { get; }
    }
}
