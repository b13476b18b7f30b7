/*
 * Stores named measurement offsets as a list so XmlSerializer can write them, and offers a
 * name-to-value dictionary view built from that list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AutoMachineDAL
{
    /// <summary>
    /// 补偿项（XmlSerializer 不能保存字典，存为列表）
    /// </summary>
    public class OffsetItem
    {
        public string Name { get; set; } = "";
        public double Value { get; set; }
    }

    /// <summary>
    /// 测量补偿值配置
    /// </summary>
    public class ConfigOffset : IConfigDefault
    {
        public List<OffsetItem> Offsets { get; set; } = new List<OffsetItem>();

        /// <summary>按名称取补偿值（由 Offsets 生成）</summary>
        [XmlIgnore]
        public Dictionary<string, double> Dic
        {
            get
            {
                // A new dictionary is built on every read, so changes made to it are not kept;
                // with a duplicate name the later entry wins, e.g. AA11 0.1 then AA11 0.2 gives
                // 0.2.
                var dic = new Dictionary<string, double>();
                foreach (OffsetItem item in Offsets)
                    dic[item.Name] = item.Value;
                return dic;
            }
        }

        /// <summary>
        /// 默认：Tweeter音圈尺寸同心度读取的补偿项，均为 0
        /// </summary>
        public void SetDefault()
        {
            foreach (string name in new[] { "AA11", "BB11", "CC11", "DD11", "EE11", "FF11" })
                Offsets.Add(new OffsetItem { Name = name });
        }

        /// <summary>
        /// 从 Config/ConfigOffset.xml 读取
        /// </summary>
        public static ConfigOffset Load()
        {
            // Shares ConfigManager's path, so a missing file also runs SetDefault.
            return ConfigManager.Load<ConfigOffset>();
        }
    }
}
