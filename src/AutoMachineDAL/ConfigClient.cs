/*
 * Client list read by ConfigManager from Config/ConfigClient.xml; with no file the list starts
 * empty.
 */
using System.Collections.Generic;
using AutoMachineModel;

namespace AutoMachineDAL
{
    /// <summary>
    /// TCP 客户端配置
    /// </summary>
    public class ConfigClient
    {
        public List<ClientItem> ClientItems { get; set; } = new List<ClientItem>();
    }
}
