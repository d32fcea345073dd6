/*
 * A serializable session descriptor for sync requests, holding an id, language, device, OS,
 * resolution and client version strings.
 */
namespace Garmerel.Server
{
    [System.Serializable]
    public struct RequestSyncSession
    {
        public int sid;
        public string lang;
        public string device;
        public string os;
        public string os_version;
        public string resolution;
        public string client_version;
    }
}
