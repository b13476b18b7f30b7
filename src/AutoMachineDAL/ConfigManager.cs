/*
 * Loads every configuration object once, when the singleton is first used, from an XML file in the
 * Config folder named after its class. A missing or unreadable file falls back to a new instance,
 * and types implementing IConfigDefault then fill in their defaults. Save writes any configuration
 * object back under its runtime class name and replaces the old file.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace AutoMachineDAL
{
    /// <summary>
    /// 无配置文件时填入默认项（列表的默认项不能放在构造函数里，否则读取文件时会重复）
    /// </summary>
    public interface IConfigDefault
    {
        void SetDefault();
    }

    /// <summary>
    /// 配置管理：每个配置对象从 exe 旁的 Config/&lt;类名&gt;.xml 读取，文件不存在时用默认值
    /// </summary>
    public class ConfigManager
    {
        public static ConfigManager Instance { get; } = new ConfigManager();

        private ConfigManager()
        {
            // Load is static and does not touch Instance, so calling it from this constructor does
            // not recurse; ConfigOffset.Load goes through the same method.
            ConfigSave = Load<ConfigSave>();
            ConfigRfid = Load<ConfigRFID>();
            ConfigSerial = Load<ConfigSerial>();
            ConfigSiemensPLC = Load<ConfigPlcSiemens>();
            ConfigVision = Load<ConfigVision>();
            ConfigOffset = ConfigOffset.Load();
            ConfigMachineID = Load<ConfigMachineID>();
            ConfigUser = Load<ConfigUser>();
            ConfigServer = Load<ConfigServer>();
            ConfigClient = Load<ConfigClient>();
            ConfigCamera = Load<ConfigCamera>();
            ConfigDownLoad = Load<ConfigDownLoad>();
            ConfigDLL = Load<ConfigDLL>();
        }

        public ConfigSave ConfigSave { get; set; }
        public ConfigRFID ConfigRfid { get; set; }
        public ConfigSerial ConfigSerial { get; set; }
        public ConfigPlcSiemens ConfigSiemensPLC { get; set; }
        public ConfigVision ConfigVision { get; set; }
        public ConfigOffset ConfigOffset { get; set; }
        public ConfigMachineID ConfigMachineID { get; set; }
        public ConfigUser ConfigUser { get; set; }
        public ConfigServer ConfigServer { get; set; }
        public ConfigClient ConfigClient { get; set; }
        public ConfigCamera ConfigCamera { get; set; }
        public ConfigDownLoad ConfigDownLoad { get; set; }
        public ConfigDLL ConfigDLL { get; set; }

        /// <summary>
        /// 配置文件夹
        /// </summary>
        public static string ConfigPath => Path.Combine(FolderHelper.AppPath, "Config");

        /// <summary>
        /// 读取配置，文件不存在或读取失败时返回默认配置
        /// </summary>
        public static T Load<T>() where T : new()
        {
            string file = Path.Combine(ConfigPath, typeof(T).Name + ".xml");
            try
            {
                if (File.Exists(file))
                {
                    using (var stream = File.OpenRead(file))
                    {
                        // A file that fails to deserialize is logged and left on disk; the
                        // defaults then exist in memory only.
                        return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }
            T config = new T();
            (config as IConfigDefault)?.SetDefault();
            return config;
        }

        /// <summary>
        /// 保存配置到 Config/&lt;类名&gt;.xml
        /// </summary>
        public static void Save(object config)
        {
            Directory.CreateDirectory(ConfigPath);
            // The runtime type names the file, so a ConfigSave object goes to
            // Config/ConfigSave.xml, the same name Load<ConfigSave> reads.
            string file = Path.Combine(ConfigPath, config.GetType().Name + ".xml");
            // File.Create empties an existing file first, and unlike in Load, errors here are not
            // caught and reach the caller.
            using (var stream = File.Create(file))
            {
                new XmlSerializer(config.GetType()).Serialize(stream, config);
            }
        }
    }
}
