namespace BraraLinCommonFiles.Datas.Configuration.Interfaces
{
    /// <summary>
    /// Company name, password and licence key of one server row (table Serveurs).
    /// </summary>
    public interface IConfigurationRepository
    {
        Task UpdateCompanyNameAndPasswordAsync(int serverId, string companyName, string password);
        Task<string> ChangeKeyAsync(int serverId, string key);
        Task<string> SearchKeyAsync(int serverId);
    }
}
