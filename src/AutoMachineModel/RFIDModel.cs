/*
 * Describes how a received RFID string is split into named fields: the setting holds start and
 * stop marks, a total length and the field list, and each field gives 1-based inclusive positions
 * stored as text.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AutoMachineModel
{
    /// <summary>
    /// RFID字段：在接收字符串中的起止位置（从1开始，含两端）
    /// </summary>
    public class RFIDModel
    {
        public string Name { get; set; } = "";
        /// <summary>
        /// Start 1 and Stop 1 select only the first character; Start 3 and Stop 5 would cover
        /// characters 3, 4 and 5.
        /// </summary>
        public string Start { get; set; } = "1";
        public string Stop { get; set; } = "1";
        /// <summary>
        /// Runtime only: it is not written to XML.
        /// </summary>
        [XmlIgnore]
        public string Value { get; set; } = "";
    }

    /// <summary>
    /// RFID设置：起始/结束标记、总长度、字段列表
    /// </summary>
    public class RFIDSetting
    {
        public string Start { get; set; } = "";
        public string Stop { get; set; } = "";
        public string Length { get; set; } = "0";
        public List<RFIDModel> List { get; set; } = new List<RFIDModel>();
    }
}
