/*
 * Maintains the serial port entries held by the shared serial configuration: it adds default
 * entries, removes entries, saves them and finds one by name. The singleton keeps no state of its
 * own. Config reads through to ConfigManager on each access, so edits go straight into the shared
 * configuration. SaveSerial is what persists them.
 */
using AutoMachineDAL;
using AutoMachineModel;
using System;
using System.Collections.Generic;

namespace AutoMachineBLL
{
    /// <summary>
    /// 处理制具数据信息维护业务操作类型
    /// </summary>
    public class SerialDataHandal
    {
        private SerialDataHandal()
        {

        }

        public static SerialDataHandal Instance { get; } = new SerialDataHandal();

        /// <summary>
        /// 获取COM口配置对象
        /// </summary>
        public ConfigSerial Config
        {
            get { return ConfigManager.Instance.ConfigSerial; }
        }

        /// <summary>
        /// 添加COM口
        /// </summary>
        public void AddSerial()
        {
            // Appends a SerialItem with default values; nothing is persisted until SaveSerial.
            Config.SerialItems.Add(new SerialItem());
        }
        /// <summary>
        /// 删除COM口
        /// </summary>
        /// <param name="serial"></param>
        public void Delete(SerialItem serial)
        {
            // Removes only the first occurrence of this exact object.
            Config.SerialItems.Remove(serial);
        }
        /// <summary>
        /// 保存COM口配置信息
        /// </summary>
        public void SaveSerial()
        {
            Config.Save();
        }

        /// <summary>
        /// 获取指定名称的COM口信息对象
        /// </summary>
        /// <param name="Config"></param>
        /// <param name="serialName"></param>
        /// <returns></returns>
        public static SerialItem GetSerialByName(ConfigSerial Config, string serialName)
        {
            // Static, and takes the configuration as a parameter instead of using the Config
            // property.
            try
            {
                for (int i = 0; i < Config.SerialItems.Count; i++)
                {
                    // The first exact name match wins, so a later entry with the same name is
                    // never returned.
                    if (Config.SerialItems[i].SerialName == serialName)
                    {
                        return Config.SerialItems[i];
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                // Any exception, for example from a null Config, is logged and reported as null,
                // the same as no match.
                LogHelper.WriteErrorLog(ex);
                return null;
            }
        }

    }
}
