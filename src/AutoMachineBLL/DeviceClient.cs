using System;
using System.Collections.Generic;
using System.Net.Sockets;
using AutoMachineDAL;

namespace AutoMachineBLL
{
    /// <summary>
    /// TCP 客户端：启动时连接每个启用的客户端项，停止时断开
    /// </summary>
    public class DeviceClient : Device
    {
        private ConfigClient Config { get; set; }
        /// <summary>客户端名 -> 连接</summary>
        public Dictionary<string, TcpClient> Clients { get; } = new Dictionary<string, TcpClient>();

        public DeviceClient(ConfigClient config)
        {
            Config = config;
        }

        public override void DoInit() { }
        /// <summary>
        /// Only items with IsActive are connected. A failed connect closes that client and logs the
        /// error, so its name is left out of Clients and the remaining items are still tried. A
        /// later item with the same ClientName replaces the earlier entry.
        /// </summary>
        public override void DoStart()
        {
            foreach (var item in Config.ClientItems)
            {
                if (!item.IsActive) continue;
                var client = new TcpClient();
                try
                {
                    client.Connect(item.IP, item.Port);
                    Clients[item.ClientName] = client;
                }
                catch (Exception ex)
                {
                    client.Close();
                    LogHelper.WriteErrorLog(ex);
                }
            }
        }
        public override void DoStop()
        {
            // Closing every client and then clearing the map lets a later DoStart begin with an
            // empty map.
            foreach (var client in Clients.Values) client.Close();
            Clients.Clear();
        }
        public override void DoRelease() { }

        public override string DeviceType
        {
            get { return "DeviceClient"; }
        }
        public override string ToString()
        {
            return DeviceType;
        }
    }
}
