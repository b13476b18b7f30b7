using System.Collections.Generic;
using AutoMachineModel;

namespace AutoMachineDAL
{
    /// <summary>
    /// TCP 服务端配置
    /// </summary>
    public class ConfigServer : IConfigDefault
    {
        public List<ServerItem> ServerItems { get; set; } = new List<ServerItem>();

        /// <summary>
        /// 默认一个未启用的 "RFID" 服务端（代码按此名发送）
        /// </summary>
        public void SetDefault()
        {
            ServerItems.Add(new ServerItem { ServerName = "RFID" });
        }
    }
}
