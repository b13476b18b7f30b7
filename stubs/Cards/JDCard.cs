// 替身(stand-in): JD 激光卡及其驱动 DLL。
// 一块内存中的卡：Present = 卡是否接上，Model = 所接激光器型号（测试可设）。
// 返回 1 为成功，其它为错误码。
using System.IO;

namespace AutoMachineDAL
{
    public class JDCard
    {
        public static bool Present { get; set; } = true;
        public static string Model { get; set; } = "";

        private bool opened;

        public int OpenLaser()
        {
            opened = Present;
            return opened ? 1 : -1;
        }

        public int CheckLaserModel(string model)
        {
            if (!opened) return -1;
            return model == Model ? 1 : 0;
        }

        public int ConfigLaser(string file)
        {
            if (!opened) return -1;
            return File.Exists(file) ? 1 : 0;
        }
    }
}
