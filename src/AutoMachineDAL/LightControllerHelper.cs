namespace AutoMachineDAL
{
    /// <summary>
    /// 光源控制器命令（OPT 数字光源控制器 ASCII 协议）
    /// </summary>
    public static class LightControllerHelper
    {
        /// <summary>
        /// 设置通道亮度："$" + 命令字 3 + 通道(1位十六进制) + 亮度(3位十六进制) + 前面各字符异或校验(2位十六进制)，
        /// 如通道 4 亮度 255 为 "$340FF13"
        /// </summary>
        public static string SetLightPrame2(byte channel, byte value)
        {
            string cmd = "$3" + channel.ToString("X1") + value.ToString("X3");
            int check = 0;
            foreach (char c in cmd) check ^= c;
            return cmd + check.ToString("X2");
        }
    }
}
