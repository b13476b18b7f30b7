/*
 * Describes one PLC variable by address, type and count, with activation and trigger flags; the
 * latest value is held only in memory and is not saved to XML.
 */
using System.Xml.Serialization;

namespace AutoMachineModel
{
    /// <summary>
    /// PLC变量项
    /// </summary>
    public class PlcItem
    {
        public string ItemName { get; set; } = "";
        public bool IsActive { get; set; }
        /// <summary>值变化时触发</summary>
        public bool PlcTrigger { get; set; }
        public string Address { get; set; } = "";
        public string VarType { get; set; } = "";
        /// <summary>
        /// Defaults to a single element.
        /// </summary>
        public int VarCount { get; set; } = 1;
        public string Descrip { get; set; } = "";
        /// <summary>最新读到的值</summary>
        [XmlIgnore]
        public object ValueNew { get; set; }
    }
}
