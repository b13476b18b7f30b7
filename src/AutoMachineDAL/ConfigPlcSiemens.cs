/*
 * Holds every configured PLC in a BindingList for UI binding; the selected PLC, the edited PLC and
 * the edited item exist only at runtime and are null after loading.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using AutoMachineModel;

namespace AutoMachineDAL
{
    /// <summary>
    /// 西门子PLC配置
    /// </summary>
    public class ConfigPlcSiemens
    {
        public BindingList<SinglePlc> AllSimensPLC { get; set; } = new BindingList<SinglePlc>();

        /// <summary>当前选中的PLC</summary>
        [XmlIgnore]
        public SinglePlc CurrentPlc { get; set; }
        /// <summary>正在编辑的PLC</summary>
        [XmlIgnore]
        public SinglePlc EditPlc { get; set; }
        /// <summary>正在编辑的变量项</summary>
        [XmlIgnore]
        public PlcItem EditItem { get; set; }
    }
}
