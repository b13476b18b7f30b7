// 替身(stand-in): ECT 参数下载卡及其驱动 DLL。
// 一块内存中的卡：Present = 卡是否接上，FirmwareVersion = 卡固件版本（测试可设）；
// 下载的参数保存在 Parameters 中。返回 0 为成功，其它为错误码。
using System.IO;

namespace AutoMachineDAL
{
    public class ECTCard
    {
        /// <summary>驱动 DLL 支持的固件版本</summary>
        public const string DllVersion = "1.0";

        public static bool Present { get; set; } = true;
        public static string FirmwareVersion { get; set; } = DllVersion;
        /// <summary>卡中已下载的参数</summary>
        public static byte[] Parameters { get; set; }

        private bool connected;

        public int Connect()
        {
            connected = Present;
            return connected ? 0 : -1;
        }

        public int CheckVersion()
        {
            if (!connected) return -1;
            return FirmwareVersion == DllVersion ? 0 : -2;
        }

        /// <summary>直接下载：把卡内保存的参数重新写入</summary>
        public int DirectDownLoadConfig()
        {
            if (!connected) return -1;
            return Parameters != null ? 0 : -3;
        }

        public int DownLoadConfig(string file)
        {
            if (!connected) return -1;
            if (!File.Exists(file)) return -4;
            Parameters = File.ReadAllBytes(file);
            return 0;
        }
    }
}
