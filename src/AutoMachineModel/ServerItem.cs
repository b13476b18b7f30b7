/*
 * Holds the settings for one TCP server endpoint to listen on, defaulting to local port 8000 and
 * disabled.
 */
namespace AutoMachineModel
{
    /// <summary>
    /// TCP 服务端项：在 IP:Port 上监听
    /// </summary>
    public class ServerItem
    {
        public string ServerName { get; set; } = "";
        public string IP { get; set; } = "127.0.0.1";
        public int Port { get; set; } = 8000;
        public bool IsActive { get; set; }
    }
}
