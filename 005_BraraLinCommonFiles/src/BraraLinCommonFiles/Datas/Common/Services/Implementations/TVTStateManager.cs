using System.Collections.Concurrent;
using BraraLinCommonFiles.Datas.Common.Services.Interfaces;
using QuaviZo.sources;

namespace BraraLinCommonFiles.Datas.Common.Services.Implementations
{
    /// <summary>
    /// In-memory state of the server (one instance): the connected clients by session key, and the database
    /// version each master reported.
    /// </summary>
    public class TVTStateManager : ITVTStateManager
    {
        private readonly ConcurrentDictionary<string, ClientState> _sessions = new ConcurrentDictionary<string, ClientState>();
        private readonly ConcurrentDictionary<int, (int deviceId, int version)> _masterVersions = new ConcurrentDictionary<int, (int, int)>();

        public IDictionary<string, ClientState> GetAllSessions() => _sessions;

        public void UpdateMasterDBVersion(int masterId, int deviceId, int version) => _masterVersions[masterId] = (deviceId, version);

        public bool MasterDBVersionExists(int masterId) => _masterVersions.ContainsKey(masterId);
    }
}
