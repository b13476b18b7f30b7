/*
 * Holds the settings for one TCP client connection: target IP, port and an enable flag, defaulting
 * to local port 8001.
 */
namespace AutoMachineModel
{
    /// <summary>
    /// TCP 客户端项：连接到 IP:Port
    /// </summary>
    public class ClientItem
    {
        public string ClientName { get; set; } = "";
        public string IP { get; set; } = "127.0.0.1";
        public int Port { get; set; } = 8001;
        public bool IsActive { get; set; }
    }
}
