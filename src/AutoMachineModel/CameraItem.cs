namespace AutoMachineModel
{
    /// <summary>
    /// 相机项：HALCON 采集接口参数（OpenFramegrabber 的 Name / CameraType / Device）
    /// </summary>
    public class CameraItem
    {
        public string CameraName { get; set; } = "";
        /// <summary>采集接口，如 File、GigEVision</summary>
        public string InterfaceName { get; set; } = "File";
        public string CameraType { get; set; } = "default";
        /// <summary>设备，File 接口为图片文件夹</summary>
        public string Device { get; set; } = "default";
        public bool IsActive { get; set; }
    }
}
