namespace AutoMachineDAL
{
    /// <summary>
    /// 下载卡下载设置
    /// </summary>
    public class ConfigDownLoad
    {
        /// <summary>下载前检查卡版本</summary>
        public bool IsCheckVersion { get; set; }
        /// <summary>直接下载卡内参数（否则下载参数文件）</summary>
        public bool IsDirectDownLoad { get; set; }
        /// <summary>参数文件</summary>
        public string DownParamFile { get; set; } = "";
    }
}
