// 替身(stand-in): MVTec HALCON .NET API (HalconDotNet) 的控制元组 HTuple。
// 值为整数(long)、实数(double)、字符串的序列；运算按 HALCON 元组语义逐元素进行
// （单元素与多元素相配，整数与整数得整数，含字符串的 + 为字符串拼接，实数按 %g 转字符串）。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace HalconDotNet
{
    public class HTuple
    {
        readonly List<object> v = new List<object>();   // 元素：long / double / string
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public HTuple() { }
        public HTuple(int i) { v.Add((long)i); }
        public HTuple(long l) { v.Add(l); }
        public HTuple(double d) { v.Add(d); }
        public HTuple(string s) { v.Add(s); }
        public HTuple(params double[] d) { foreach (var x in d) v.Add(x); }
        HTuple(IEnumerable<object> items) { v.AddRange(items); }

        public int Length => v.Count;

        /// <summary>按下标读写；写到末尾之后时元组增长（中间补 0）</summary>
        public HTuple this[int index]
        {
            get => new HTuple(new[] { v[index] }.AsEnumerable());
            set
            {
                while (v.Count <= index) v.Add(0L);
                v[index] = value.v[0];
            }
        }

        public double D => Num(v[0]);
        public int I => (int)Lng(v[0]);
        public long L => Lng(v[0]);
        public string S => v[0] is string s ? s : throw new InvalidCastException("HTuple 元素不是字符串");
        public object O => v[0];

        static double Num(object o) => o is double d ? d : o is long l ? l : throw new InvalidCastException("HTuple 元素不是数值");
        static long Lng(object o) => o is long l ? l : o is double d ? (long)d : throw new InvalidCastException("HTuple 元素不是数值");

        public double[] ToDArr() => v.Select(Num).ToArray();

        public HTuple TupleConcat(HTuple t) => new HTuple(v.Concat(t.v));

        /// <summary>HALCON 格式串（无 %）：代码只用定点小数 "0.2f"、".3f"、".4f"（标志 0 无宽度时不补位）</summary>
        public HTuple TupleString(HTuple format) => new HTuple(v.Select(o => (object)Format(o, format.S)));

        /// <summary>
        /// Only the digits after the point are used, as a fixed-point precision, so width, flags
        /// and any conversion letter other than a trailing f are ignored. HALCON's tuple_string
        /// honours them: "10.3f" pads to width 10, and "d" prints an integer.
        /// </summary>
        static string Format(object o, string fmt) => Num(o).ToString("F" + fmt.Substring(fmt.IndexOf('.') + 1).TrimEnd('f'), Inv);

        /// <summary>C 的 %g</summary>
        static string G(double d, int p)
        {
            if (d == 0) return "0";
            if (double.IsNaN(d) || double.IsInfinity(d)) return d.ToString(Inv);
            int exp = (int)Math.Floor(Math.Log10(Math.Abs(double.Parse(d.ToString("E" + (p - 1), Inv), Inv))));
            if (exp < -4 || exp >= p)
            {
                string m = (d / Math.Pow(10, exp)).ToString("F" + (p - 1), Inv);
                if (m.Contains('.')) m = m.TrimEnd('0').TrimEnd('.');
                return m + "e" + (exp < 0 ? "-" : "+") + Math.Abs(exp).ToString("00");
            }
            string f = d.ToString("F" + Math.Max(0, p - 1 - exp), Inv);
            if (f.Contains('.')) f = f.TrimEnd('0').TrimEnd('.');
            return f;
        }

        static string Str(object o) => o is string s ? s : o is long l ? l.ToString(Inv) : G((double)o, 6);

        public override string ToString()
        {
            if (v.Count == 1) return v[0] is double d ? d.ToString(Inv) : Str(v[0]);
            return "[" + string.Join(",", v.Select(o => o is string s ? "\"" + s + "\"" : o is double d ? d.ToString(Inv) : Str(o))) + "]";
        }

        // —— 逐元素运算 ——
        static HTuple Op(HTuple a, HTuple b, Func<object, object, object> f)
        {
            if (a.Length == 0 || b.Length == 0) return new HTuple();
            if (a.Length != b.Length && a.Length != 1 && b.Length != 1) throw new ArgumentException("HTuple 长度不匹配");
            int n = Math.Max(a.Length, b.Length);
            var res = new List<object>(n);
            for (int k = 0; k < n; k++) res.Add(f(a.v[a.Length == 1 ? 0 : k], b.v[b.Length == 1 ? 0 : k]));
            return new HTuple(res);
        }

        static object Arith(object x, object y, Func<long, long, long> li, Func<double, double, double> di) =>
            x is long a && y is long b ? (object)li(a, b) : di(Num(x), Num(y));

        public static HTuple operator +(HTuple a, HTuple b) => Op(a, b, (x, y) => x is string || y is string ? Str(x) + Str(y) : Arith(x, y, (p, q) => p + q, (p, q) => p + q));
        public static HTuple operator -(HTuple a, HTuple b) => Op(a, b, (x, y) => Arith(x, y, (p, q) => p - q, (p, q) => p - q));
        public static HTuple operator *(HTuple a, HTuple b) => Op(a, b, (x, y) => Arith(x, y, (p, q) => p * q, (p, q) => p * q));
        public static HTuple operator /(HTuple a, HTuple b) => Op(a, b, (x, y) => Arith(x, y, (p, q) => p / q, (p, q) => p / q));

        static int Cmp(HTuple a, HTuple b)
        {
            for (int k = 0; k < Math.Min(a.Length, b.Length); k++)
            {
                object x = a.v[k], y = b.v[k];
                int c = x is string || y is string ? string.CompareOrdinal(Str(x), Str(y)) : Num(x).CompareTo(Num(y));
                if (c != 0) return c;
            }
            return a.Length.CompareTo(b.Length);
        }
        public static bool operator <(HTuple a, HTuple b) => Cmp(a, b) < 0;
        public static bool operator >(HTuple a, HTuple b) => Cmp(a, b) > 0;

        // —— 转换 ——
        public static implicit operator HTuple(int i) => new HTuple(i);
        public static implicit operator HTuple(long l) => new HTuple(l);
        public static implicit operator HTuple(double d) => new HTuple(d);
        public static implicit operator HTuple(string s) => new HTuple(s);
        public static implicit operator double(HTuple t) => t.D;
        public static implicit operator string(HTuple t) => t.S;
    }
}
