// 替身(stand-in): MVTec HALCON .NET API (HalconDotNet) 的图标对象 HObject。
// 不是 HALCON 引擎：图像为灰度或三通道字节，区域为像素集合（行程），XLD 为点列。
//
// 给写算子的人（HOperatorSet.Tools.cs）的 API：
//   HObject            元素列表 Elements（ConcatObj 后可多个）；CountObj()；new HObject() 为空对象；
//                      new HObject(params HElement[])；HObject.Image(w,h,gray) / Image(w,h,r,g,b)；
//                      HObject.FromRegion(RunRegion) / FromRegions(IEnumerable<RunRegion>)；HObject.Xld(rows, cols)；
//                      HObject.FromBitmap(Bitmap)（读图）；obj.Regions() 取所有区域元素的区域（图像元素取其定义域）。
//   HElement           Kind（Image/Region/Xld）。图像：Width, Height, Channels(byte[1或3][w*h]，通道0为灰度/红)，
//                      Domain（RunRegion，null=整幅），Gray(r,c)，FullDomain()，WithDomain(region)。
//                      区域：Region。XLD：Rows, Cols（double[]）。
//   RunRegion          像素集合，按(行,起列)排序且已合并的行程 Runs(Row, C1, C2 含端点)。
//                      FromRuns / FromPixels / FromMask(mask,w,h,row0,col0) / Rect / Circle / Line / Polygon(填充)；
//                      Pixels() 枚举 (row,col)；Contains；Area；Bounds；Union/Intersect/Difference；
//                      Dilate/Erode(结构元素 Se)；Se.Circle(r) / Se.Rect(w,h)；Boundary()。
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;

namespace HalconDotNet
{
    public enum HObjKind { Image, Region, Xld }

    public class HObject : IDisposable
    {
        public List<HElement> Elements = new List<HElement>();

        public HObject() { }
        public HObject(params HElement[] elements) { Elements.AddRange(elements); }
        public HObject(IEnumerable<HElement> elements) { Elements.AddRange(elements); }

        public int CountObj() => Elements.Count;

        public static HObject Image(int width, int height, byte[] gray) =>
            new HObject(new HElement { Kind = HObjKind.Image, Width = width, Height = height, Channels = new[] { gray } });
        public static HObject Image(int width, int height, byte[] r, byte[] g, byte[] b) =>
            new HObject(new HElement { Kind = HObjKind.Image, Width = width, Height = height, Channels = new[] { r, g, b } });
        public static HObject FromRegion(RunRegion region) => new HObject(new HElement { Kind = HObjKind.Region, Region = region });
        public static HObject FromRegions(IEnumerable<RunRegion> regions) => new HObject(regions.Select(r => new HElement { Kind = HObjKind.Region, Region = r }));
        public static HObject Xld(double[] rows, double[] cols) => new HObject(new HElement { Kind = HObjKind.Xld, Rows = rows, Cols = cols });

        /// <summary>区域元素的区域；图像元素给出其定义域</summary>
        public IEnumerable<RunRegion> Regions() =>
            Elements.Where(e => e.Kind != HObjKind.Xld).Select(e => e.Kind == HObjKind.Region ? e.Region : e.FullDomain());

        /// <summary>第一个图像元素（无则 null）</summary>
        public HElement FirstImage => Elements.FirstOrDefault(e => e.Kind == HObjKind.Image);

        public static HObject FromBitmap(Bitmap src)
        {
            int w = src.Width, h = src.Height;
            using (var bmp = new Bitmap(w, h, PixelFormat.Format24bppRgb))
            {
                using (var g = Graphics.FromImage(bmp)) g.DrawImage(src, 0, 0, w, h);
                var data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                var buf = new byte[data.Stride * h];
                Marshal.Copy(data.Scan0, buf, 0, buf.Length);
                bmp.UnlockBits(data);
                byte[] r = new byte[w * h], gg = new byte[w * h], b = new byte[w * h];
                bool gray = true;
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        int o = y * data.Stride + x * 3, i = y * w + x;
                        b[i] = buf[o]; gg[i] = buf[o + 1]; r[i] = buf[o + 2];
                        if (r[i] != gg[i] || gg[i] != b[i]) gray = false;
                    }
                return gray ? Image(w, h, r) : Image(w, h, r, gg, b);
            }
        }

        /// <summary>
        /// Dispose does nothing in this stub, so nothing is freed; HalconDotNet's HObject.Dispose
        /// releases the underlying iconic object.
        /// </summary>
        public void Dispose() { }
    }

    public class HElement
    {
        public HObjKind Kind;
        // 图像
        public int Width, Height;
        public byte[][] Channels;
        public RunRegion Domain;
        // 区域
        public RunRegion Region;
        // XLD
        public double[] Rows, Cols;

        public byte Gray(int r, int c) => Channels[0][r * Width + c];
        public RunRegion FullDomain() => Domain ?? RunRegion.Rect(0, 0, Height - 1, Width - 1);
        public HElement WithDomain(RunRegion domain) =>
            new HElement { Kind = HObjKind.Image, Width = Width, Height = Height, Channels = Channels, Domain = domain };
    }

    public struct Run
    {
        public int Row, C1, C2;
        public Run(int row, int c1, int c2) { Row = row; C1 = c1; C2 = c2; }
    }

    /// <summary>结构元素：每行 (dy, dx1, dx2)</summary>
    public class Se
    {
        public List<Run> Rows = new List<Run>();
        public static Se Circle(double radius)
        {
            var se = new Se();
            int n = (int)Math.Floor(radius);
            for (int dy = -n; dy <= n; dy++)
            {
                int hw = (int)Math.Floor(Math.Sqrt(radius * radius - dy * dy));
                se.Rows.Add(new Run(dy, -hw, hw));
            }
            return se;
        }
        public static Se Rect(int width, int height)
        {
            var se = new Se();
            for (int dy = -(height - 1) / 2; dy <= height / 2; dy++) se.Rows.Add(new Run(dy, -(width - 1) / 2, width / 2));
            return se;
        }
    }

    public class RunRegion
    {
        /// <summary>按行、起列排序，同行不重叠不相邻</summary>
        public readonly Run[] Runs;
        RunRegion(Run[] normalized) { Runs = normalized; }

        public static readonly RunRegion Empty = new RunRegion(new Run[0]);

        public static RunRegion FromRuns(IEnumerable<Run> runs)
        {
            var list = runs.Where(r => r.C2 >= r.C1).ToList();
            list.Sort((a, b) => a.Row != b.Row ? a.Row.CompareTo(b.Row) : a.C1.CompareTo(b.C1));
            var res = new List<Run>(list.Count);
            foreach (var r in list)
            {
                if (res.Count > 0)
                {
                    var last = res[res.Count - 1];
                    if (last.Row == r.Row && r.C1 <= last.C2 + 1)
                    {
                        if (r.C2 > last.C2) { last.C2 = r.C2; res[res.Count - 1] = last; }
                        continue;
                    }
                }
                res.Add(r);
            }
            return new RunRegion(res.ToArray());
        }

        public static RunRegion FromPixels(IEnumerable<(int row, int col)> pixels) => FromRuns(pixels.Select(p => new Run(p.row, p.col, p.col)));

        /// <summary>mask[y*w+x] 为真的像素，位置偏移 (row0,col0)</summary>
        public static RunRegion FromMask(bool[] mask, int w, int h, int row0 = 0, int col0 = 0)
        {
            var runs = new List<Run>();
            for (int y = 0; y < h; y++)
            {
                int x = 0;
                while (x < w)
                {
                    if (!mask[y * w + x]) { x++; continue; }
                    int s = x;
                    while (x < w && mask[y * w + x]) x++;
                    runs.Add(new Run(y + row0, s + col0, x - 1 + col0));
                }
            }
            return new RunRegion(runs.ToArray());
        }

        public static RunRegion Rect(int r1, int c1, int r2, int c2)
        {
            var runs = new List<Run>();
            for (int r = r1; r <= r2; r++) runs.Add(new Run(r, c1, c2));
            return FromRuns(runs);
        }

        /// <summary>像素中心到 (row,col) 距离不大于 radius 的像素</summary>
        public static RunRegion Circle(double row, double col, double radius)
        {
            var runs = new List<Run>();
            for (int r = (int)Math.Ceiling(row - radius); r <= (int)Math.Floor(row + radius); r++)
            {
                double hw = Math.Sqrt(Math.Max(0, radius * radius - (r - row) * (r - row)));
                runs.Add(new Run(r, (int)Math.Ceiling(col - hw), (int)Math.Floor(col + hw)));
            }
            return FromRuns(runs);
        }

        /// <summary>两端点间的数字直线（Bresenham，端点取整）</summary>
        public static RunRegion Line(double row1, double col1, double row2, double col2)
        {
            int r0 = (int)Math.Round(row1), c0 = (int)Math.Round(col1), r1 = (int)Math.Round(row2), c1 = (int)Math.Round(col2);
            var pts = new List<Run>();
            int dr = Math.Abs(r1 - r0), dc = Math.Abs(c1 - c0), sr = r0 < r1 ? 1 : -1, sc = c0 < c1 ? 1 : -1, err = dc - dr;
            while (true)
            {
                pts.Add(new Run(r0, c0, c0));
                if (r0 == r1 && c0 == c1) break;
                int e2 = 2 * err;
                if (e2 > -dr) { err -= dr; c0 += sc; }
                if (e2 < dc) { err += dc; r0 += sr; }
            }
            return FromRuns(pts);
        }

        /// <summary>填充多边形：像素中心在多边形内或边上</summary>
        public static RunRegion Polygon(double[] rows, double[] cols)
        {
            int n = rows.Length;
            if (n == 0) return Empty;
            var runs = new List<Run>();
            for (int i = 0; i < n; i++) runs.AddRange(Line(rows[i], cols[i], rows[(i + 1) % n], cols[(i + 1) % n]).Runs);
            int rmin = (int)Math.Ceiling(rows.Min()), rmax = (int)Math.Floor(rows.Max());
            for (int r = rmin; r <= rmax; r++)
            {
                var xs = new List<double>();
                for (int i = 0; i < n; i++)
                {
                    int j = (i + 1) % n;
                    double ra = rows[i], rb = rows[j];
                    if (ra == rb) continue;
                    if ((r >= Math.Min(ra, rb)) && (r < Math.Max(ra, rb)) || r == Math.Max(ra, rb) && r == rmax)
                        xs.Add(cols[i] + (r - ra) * (cols[j] - cols[i]) / (rb - ra));
                }
                xs.Sort();
                for (int k = 0; k + 1 < xs.Count; k += 2)
                    runs.Add(new Run(r, (int)Math.Ceiling(xs[k] - 1e-9), (int)Math.Floor(xs[k + 1] + 1e-9)));
            }
            return FromRuns(runs);
        }

        public IEnumerable<(int row, int col)> Pixels()
        {
            foreach (var r in Runs)
                for (int c = r.C1; c <= r.C2; c++) yield return (r.Row, c);
        }

        public long Area { get { long a = 0; foreach (var r in Runs) a += r.C2 - r.C1 + 1; return a; } }
        public bool IsEmpty => Runs.Length == 0;

        /// <summary>外接矩形 (r1,c1,r2,c2)；空区域为 (0,0,-1,-1)</summary>
        public (int r1, int c1, int r2, int c2) Bounds
        {
            get
            {
                if (Runs.Length == 0) return (0, 0, -1, -1);
                return (Runs[0].Row, Runs.Min(r => r.C1), Runs[Runs.Length - 1].Row, Runs.Max(r => r.C2));
            }
        }

        public bool Contains(int row, int col)
        {
            int lo = 0, hi = Runs.Length - 1;
            while (lo <= hi)
            {
                int m = (lo + hi) / 2;
                var r = Runs[m];
                if (r.Row < row || r.Row == row && r.C2 < col) lo = m + 1;
                else if (r.Row > row || r.C1 > col) hi = m - 1;
                else return true;
            }
            return false;
        }

        public static RunRegion Union(IEnumerable<RunRegion> regions) => FromRuns(regions.SelectMany(r => r.Runs));

        /// <summary>逐行合并两行程表，keep(inA,inB) 决定保留</summary>
        RunRegion Combine(RunRegion other, Func<bool, bool, bool> keep)
        {
            var res = new List<Run>();
            var a = Runs; var b = other.Runs;
            int i = 0, j = 0;
            while (i < a.Length || j < b.Length)
            {
                int row = j >= b.Length || i < a.Length && a[i].Row <= b[j].Row ? a[i].Row : b[j].Row;
                int ie = i, je = j;
                while (ie < a.Length && a[ie].Row == row) ie++;
                while (je < b.Length && b[je].Row == row) je++;
                // 扫描线：所有断点
                var cuts = new List<int>();
                for (int k = i; k < ie; k++) { cuts.Add(a[k].C1); cuts.Add(a[k].C2 + 1); }
                for (int k = j; k < je; k++) { cuts.Add(b[k].C1); cuts.Add(b[k].C2 + 1); }
                cuts.Sort();
                int pa = i, pb = j;
                for (int k = 0; k + 1 < cuts.Count; k++)
                {
                    int s = cuts[k], e = cuts[k + 1] - 1;
                    if (e < s) continue;
                    while (pa < ie && a[pa].C2 < s) pa++;
                    while (pb < je && b[pb].C2 < s) pb++;
                    bool inA = pa < ie && a[pa].C1 <= s, inB = pb < je && b[pb].C1 <= s;
                    if (keep(inA, inB))
                    {
                        if (res.Count > 0 && res[res.Count - 1].Row == row && res[res.Count - 1].C2 + 1 == s)
                        { var l = res[res.Count - 1]; l.C2 = e; res[res.Count - 1] = l; }
                        else res.Add(new Run(row, s, e));
                    }
                }
                i = ie; j = je;
            }
            return new RunRegion(res.ToArray());
        }

        public RunRegion Intersect(RunRegion other) => Combine(other, (x, y) => x && y);
        public RunRegion Difference(RunRegion other) => Combine(other, (x, y) => x && !y);

        /// <summary>闵可夫斯基和（结构元素对称时即膨胀）</summary>
        public RunRegion Dilate(Se se)
        {
            var runs = new List<Run>(Runs.Length * se.Rows.Count);
            foreach (var r in Runs)
                foreach (var s in se.Rows) runs.Add(new Run(r.Row + s.Row, r.C1 + s.C1, r.C2 + s.C2));
            return FromRuns(runs);
        }

        /// <summary>腐蚀：结构元素平移到 p 后完全落在区域内的 p</summary>
        public RunRegion Erode(Se se)
        {
            RunRegion res = null;
            foreach (var s in se.Rows)
            {
                var part = FromRuns(Runs.Select(r => new Run(r.Row - s.Row, r.C1 - s.C1, r.C2 - s.C2)));
                res = res == null ? part : res.Intersect(part);
            }
            return res ?? this;
        }

        /// <summary>边界像素（4邻域有区域外像素者）</summary>
        public RunRegion Boundary() => Difference(Erode(new Se { Rows = { new Run(-1, 0, 0), new Run(0, -1, 1), new Run(1, 0, 0) } }));
    }
}
