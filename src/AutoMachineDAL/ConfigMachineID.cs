namespace AutoMachineDAL
{
    /// <summary>
    /// 机台检测流程选择（VisionHandle.Trigger 按此选择流程）
    /// </summary>
    public class ConfigMachineID
    {
        public string MachineID { get; set; } = "";
    }
}
