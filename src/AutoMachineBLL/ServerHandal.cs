/*
 * Routes outgoing text to the TCP server device by server name and dispatches incoming text by the
 * name of the server that received it.
 */
namespace AutoMachineBLL
{
    /// <summary>
    /// TCP 服务端收发
    /// </summary>
    public class ServerHandal
    {
        public static ServerHandal Instance { get; } = new ServerHandal();
        private ServerHandal() { }

        /// <summary>
        /// 发送给指定服务端的客户端
        /// </summary>
        public void ServerSend(string serverName, string text)
        {
            DeviceManager.Instance.DeviceServer.Send(serverName, text);
        }

        /// <summary>
        /// 服务端收到数据："RFID" 服务端的数据交给 RFID 解析
        /// </summary>
        public void ServerReceive(string serverName, string text)
        {
            // Only the RFID server is handled and text from other servers is dropped; this runs on
            // the receiving client's reader thread.
            switch (serverName)
            {
                case "RFID":
                    RfidHandle.Instance.RfidTest(text);
                    break;
            }
        }
    }
}
