/*
 * Describes one PLC connection by ID and IP together with its variables, which are kept in a
 * BindingList so changes to the list notify bound controls.
 */
using System.ComponentModel;

namespace AutoMachineModel
{
    /// <summary>
    /// 单个西门子PLC
    /// </summary>
    public class SinglePlc
    {
        public string PlcID { get; set; } = "";
        public string IP { get; set; } = "";
        public string MachineName { get; set; } = "";
        public string Descrip { get; set; } = "";
        public bool IsActive { get; set; }
        public BindingList<PlcItem> PLCItems { get; set; } = new BindingList<PlcItem>();
    }
}
