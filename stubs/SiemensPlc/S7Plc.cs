// 替身(stand-in): 西门子 S7 PLC 及其以太网驱动（如 S7.Net 的 Plc 类）。
// 每个 IP 地址一台内存中的 PLC，数据块(DB)按字节存放（大端，与 S7 相同）；
// 地址 DBn.DBXb.i / DBn.DBBb / DBn.DBWb / DBn.DBDb，类型 Bit Byte Word Int DWord DInt Real String。
// 测试可另开一个同 IP 的连接写值，相当于 PLC 程序改写数据。
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace SiemensPlc
{
    public class S7Plc
    {
        private static readonly Dictionary<string, Dictionary<int, byte[]>> plcs = new Dictionary<string, Dictionary<int, byte[]>>();
        private static readonly Regex addressRegex = new Regex(@"^DB(\d+)\.DB[XBWD](\d+)(?:\.([0-7]))?$", RegexOptions.IgnoreCase);

        public string IP { get; }
        public bool IsConnected { get; private set; }

        public S7Plc(string ip) { IP = ip; }

        /// <summary>
        /// Open only marks this object as connected and creates empty memory for its IP. Unlike a
        /// real Ethernet driver, it makes no network connection, so it never fails for an
        /// unreachable address.
        /// </summary>
        public void Open()
        {
            lock (plcs)
            {
                if (!plcs.ContainsKey(IP)) plcs[IP] = new Dictionary<int, byte[]>();
                IsConnected = true;
            }
        }

        public void Close() { IsConnected = false; }

        /// <summary>按地址、类型读取；VarCount 为 String 的字符数，其它类型大于 1 时返回数组</summary>
        public object Read(string address, string varType, int varCount)
        {
            lock (plcs)
            {
                Parse(address, out int db, out int start, out int bit);
                int size = Size(varType);
                if (varType == "String") return Encoding.ASCII.GetString(Bytes(db, start, varCount)).TrimEnd('\0');
                if (varCount <= 1) return Decode(varType, db, start, bit);
                var values = new object[varCount];
                for (int i = 0; i < varCount; i++)
                    values[i] = varType == "Bit" ? Decode(varType, db, start + (bit + i) / 8, (bit + i) % 8) : Decode(varType, db, start + i * size, 0);
                return values;
            }
        }

        public void Write(string address, string varType, object value)
        {
            lock (plcs)
            {
                Parse(address, out int db, out int start, out int bit);
                byte[] data;
                switch (varType)
                {
                    case "Bit":
                        var b = Bytes(db, start, 1);
                        if (Convert.ToBoolean(value)) b[0] |= (byte)(1 << bit); else b[0] &= (byte)~(1 << bit);
                        data = b; break;
                    case "Byte": data = new[] { Convert.ToByte(value) }; break;
                    case "Word": data = BitConverter.GetBytes(Convert.ToUInt16(value)); break;
                    case "Int": data = BitConverter.GetBytes(Convert.ToInt16(value)); break;
                    case "DWord": data = BitConverter.GetBytes(Convert.ToUInt32(value)); break;
                    case "DInt": data = BitConverter.GetBytes(Convert.ToInt32(value)); break;
                    case "Real": data = BitConverter.GetBytes(Convert.ToSingle(value)); break;
                    case "String": data = Encoding.ASCII.GetBytes(Convert.ToString(value)); break;
                    default: throw new ArgumentException("不支持的类型: " + varType);
                }
                if (BitConverter.IsLittleEndian && data.Length > 1 && varType != "String") Array.Reverse(data);
                Array.Copy(data, 0, Memory(db, start + data.Length), start, data.Length);
            }
        }

        private object Decode(string varType, int db, int start, int bit)
        {
            byte[] b = Bytes(db, start, Size(varType));
            if (BitConverter.IsLittleEndian && b.Length > 1) Array.Reverse(b);
            switch (varType)
            {
                case "Bit": return (b[0] & (1 << bit)) != 0;
                case "Byte": return b[0];
                case "Word": return BitConverter.ToUInt16(b, 0);
                case "Int": return BitConverter.ToInt16(b, 0);
                case "DWord": return BitConverter.ToUInt32(b, 0);
                case "DInt": return BitConverter.ToInt32(b, 0);
                case "Real": return BitConverter.ToSingle(b, 0);
                default: throw new ArgumentException("不支持的类型: " + varType);
            }
        }

        private static int Size(string varType)
        {
            switch (varType)
            {
                case "Word": case "Int": return 2;
                case "DWord": case "DInt": case "Real": return 4;
                default: return 1;
            }
        }

        private void Parse(string address, out int db, out int start, out int bit)
        {
            if (!IsConnected) throw new InvalidOperationException("PLC 未连接: " + IP);
            var m = addressRegex.Match(address ?? "");
            if (!m.Success) throw new ArgumentException("地址错误: " + address);
            db = int.Parse(m.Groups[1].Value);
            start = int.Parse(m.Groups[2].Value);
            bit = m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0;
        }

        private byte[] Bytes(int db, int start, int count)
        {
            var copy = new byte[count];
            Array.Copy(Memory(db, start + count), start, copy, 0, count);
            return copy;
        }

        // 数据块按需扩大
        private byte[] Memory(int db, int length)
        {
            var blocks = plcs[IP];
            blocks.TryGetValue(db, out var mem);
            // Any DB number and offset is accepted here, and the block is zero-filled and grown as
            // needed. A real S7 PLC instead answers with an error for a data block that does not
            // exist or an address past its end.
            if (mem == null || mem.Length < length)
            {
                var bigger = new byte[Math.Max(length, 64)];
                if (mem != null) Array.Copy(mem, bigger, mem.Length);
                blocks[db] = mem = bigger;
            }
            return mem;
        }
    }
}
