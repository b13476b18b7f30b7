// 替身(stand-in): 雷赛(Leadshine) IOC0640 IO 卡驱动 csIOC0640.IOC0640 (IOC0640.dll)。
// 内存中的输入/输出位，低电平有效：0 = 有信号(ON)，1 = 无信号(OFF)；卡未打开时读写返回错误。
// SetInBit 供测试/模拟程序设置输入（相当于传感器接线）。
using System.Collections.Generic;

namespace csIOC0640
{
    public static class IOC0640
    {
        private const int BitCount = 32;
        private static readonly object locker = new object();
        private static bool opened;
        private static readonly Dictionary<ushort, ushort[]> inBits = new Dictionary<ushort, ushort[]>();
        private static readonly Dictionary<ushort, ushort[]> outBits = new Dictionary<ushort, ushort[]>();

        private static ushort[] Bits(Dictionary<ushort, ushort[]> all, ushort card)
        {
            if (!all.TryGetValue(card, out var bits))
            {
                bits = new ushort[BitCount];
                for (int i = 0; i < BitCount; i++) bits[i] = 1;
                all[card] = bits;
            }
            return bits;
        }

        /// <summary>初始化卡，返回卡数</summary>
        public static int ioc_board_init()
        {
            // Always reports one card without looking for hardware, while the real driver returns
            // the number of cards it finds, which can be zero.
            lock (locker) { opened = true; return 1; }
        }

        public static void ioc_board_close()
        {
            lock (locker) { opened = false; }
        }

        /// <summary>读输入位：0 = ON，1 = OFF，-1 = 卡未打开或位号错误</summary>
        public static int ioc_read_inbit(ushort cardno, ushort bitno)
        {
            lock (locker) { return opened && bitno < BitCount ? Bits(inBits, cardno)[bitno] : -1; }
        }

        /// <summary>写输出位：0 = ON，1 = OFF；返回 0 成功</summary>
        public static int ioc_write_outbit(ushort cardno, ushort bitno, ushort on_off)
        {
            lock (locker)
            {
                if (!opened || bitno >= BitCount) return -1;
                Bits(outBits, cardno)[bitno] = on_off == 0 ? (ushort)0 : (ushort)1;
                return 0;
            }
        }

        public static int ioc_read_outbit(ushort cardno, ushort bitno)
        {
            lock (locker) { return opened && bitno < BitCount ? Bits(outBits, cardno)[bitno] : -1; }
        }

        /// <summary>测试/模拟用：设置输入位（on = true 即有信号，读出 0）</summary>
        public static void SetInBit(ushort cardno, ushort bitno, bool on)
        {
            lock (locker) { Bits(inBits, cardno)[bitno] = on ? (ushort)0 : (ushort)1; }
        }
    }
}
