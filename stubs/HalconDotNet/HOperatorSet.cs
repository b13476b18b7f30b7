// 替身(stand-in): MVTec HALCON .NET API (HalconDotNet) 的 HOperatorSet：只有本项目调用的算子，
// 按 HALCON 定义以最朴素的方式由输入算出结果（区域为像素集合，只支持代码传入的模式）。
// 视觉工具用的其余算子在 HOperatorSet.Tools.cs。
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace HalconDotNet
{
    public static partial class HOperatorSet
    {
        // —— 元组 ——
        static HTuple Map(HTuple t, Func<double, double> f) => new HTuple(t.ToDArr().Select(f).ToArray());

        public static void TupleAbs(HTuple t, out HTuple abs)
        {
            abs = new HTuple();
            for (int i = 0; i < t.Length; i++) abs[i] = t[i].O is long l ? new HTuple(Math.Abs(l)) : new HTuple(Math.Abs(t[i].D));
        }
        public static void TupleRad(HTuple deg, out HTuple rad) { rad = Map(deg, d => d * Math.PI / 180); }

        static readonly Stopwatch clock = Stopwatch.StartNew();
        public static void CountSeconds(out HTuple seconds) { seconds = clock.Elapsed.TotalSeconds; }
        /// <summary>
        /// Both arguments are ignored in this stub, so no setting changes; HALCON's set_system sets
        /// the named system parameter.
        /// </summary>
        public static void SetSystem(HTuple systemParameter, HTuple value) { }

        /// <summary>逐元素（单值与多值相配）</summary>
        static int N(params HTuple[] ts) => ts.Any(t => t.Length == 0) ? 0 : ts.Max(t => t.Length);
        static double At(HTuple t, int i) => t.Length == 1 ? t[0].D : t[i].D;

        // —— 几何 ——
        static double Dpl(double r, double c, double r1, double c1, double r2, double c2)
        {
            double dr = r2 - r1, dc = c2 - c1, len = Math.Sqrt(dr * dr + dc * dc);
            return len == 0 ? Math.Sqrt((r - r1) * (r - r1) + (c - c1) * (c - c1)) : Math.Abs(dr * (c - c1) - dc * (r - r1)) / len;
        }
        static double Dps(double r, double c, double r1, double c1, double r2, double c2)
        {
            double dr = r2 - r1, dc = c2 - c1, l2 = dr * dr + dc * dc;
            double t = l2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((r - r1) * dr + (c - c1) * dc) / l2));
            double pr = r1 + t * dr - r, pc = c1 + t * dc - c;
            return Math.Sqrt(pr * pr + pc * pc);
        }

        /// <summary>点到直线（无限长）的距离</summary>
        public static void DistancePl(HTuple row, HTuple column, HTuple row1, HTuple column1, HTuple row2, HTuple column2, out HTuple distance)
        {
            int n = N(row, column, row1, column1, row2, column2);
            var d = new double[n];
            for (int i = 0; i < n; i++) d[i] = Dpl(At(row, i), At(column, i), At(row1, i), At(column1, i), At(row2, i), At(column2, i));
            distance = new HTuple(d);
        }

        /// <summary>点到轮廓（折线各线段）的最小、最大距离</summary>
        public static void DistancePc(HObject contour, HTuple row, HTuple column, out HTuple distanceMin, out HTuple distanceMax)
        {
            var xlds = contour.Elements.Where(e => e.Kind == HObjKind.Xld).ToList();
            int n = N(row, column);
            var mn = new double[n]; var mx = new double[n];
            for (int i = 0; i < n; i++)
            {
                double r = At(row, i), c = At(column, i);
                mn[i] = double.MaxValue;
                foreach (var x in xlds)
                    for (int k = 0; k < x.Rows.Length; k++)
                    {
                        int k2 = Math.Min(k + 1, x.Rows.Length - 1);
                        mn[i] = Math.Min(mn[i], Dps(r, c, x.Rows[k], x.Cols[k], x.Rows[k2], x.Cols[k2]));
                        mx[i] = Math.Max(mx[i], Math.Sqrt((x.Rows[k] - r) * (x.Rows[k] - r) + (x.Cols[k] - c) * (x.Cols[k] - c)));
                    }
            }
            distanceMin = new HTuple(mn); distanceMax = new HTuple(mx);
        }

        /// <summary>"point_to_point"：两轮廓点之间；最小为最近点对，最大为各点到另一轮廓最近距离的最大值</summary>
        public static void DistanceCc(HObject contour1, HObject contour2, HTuple mode, out HTuple distanceMin, out HTuple distanceMax)
        {
            // mode is never read in this stub, so every call measures point to point; HALCON's
            // distance_cc also offers 'point_to_segment'.
            var a = contour1.Elements.First(e => e.Kind == HObjKind.Xld);
            var b = contour2.Elements.First(e => e.Kind == HObjKind.Xld);
            double mn = double.MaxValue, mx = 0;
            var bMin = Enumerable.Repeat(double.MaxValue, b.Rows.Length).ToArray();
            for (int i = 0; i < a.Rows.Length; i++)
            {
                double aMin = double.MaxValue;
                for (int j = 0; j < b.Rows.Length; j++)
                {
                    double dr = a.Rows[i] - b.Rows[j], dc = a.Cols[i] - b.Cols[j], d = Math.Sqrt(dr * dr + dc * dc);
                    aMin = Math.Min(aMin, d); bMin[j] = Math.Min(bMin[j], d);
                }
                mn = Math.Min(mn, aMin); mx = Math.Max(mx, aMin);
            }
            foreach (var d in bMin) mx = Math.Max(mx, d);
            distanceMin = mn; distanceMax = mx;
        }

        /// <summary>点到区域像素的最小、最大距离</summary>
        public static void DistancePr(HObject region, HTuple row, HTuple column, out HTuple distanceMin, out HTuple distanceMax)
        {
            var reg = RunRegion.Union(region.Regions());
            int n = N(row, column);
            var mn = new double[n]; var mx = new double[n];
            for (int i = 0; i < n; i++)
            {
                double r = At(row, i), c = At(column, i);
                mn[i] = double.MaxValue;
                foreach (var run in reg.Runs)
                {
                    double dr = run.Row - r, dc = c < run.C1 ? run.C1 - c : c > run.C2 ? c - run.C2 : 0;
                    double far = Math.Max(Math.Abs(run.C1 - c), Math.Abs(run.C2 - c));
                    mn[i] = Math.Min(mn[i], Math.Sqrt(dr * dr + dc * dc));
                    mx[i] = Math.Max(mx[i], Math.Sqrt(dr * dr + far * far));
                }
            }
            distanceMin = new HTuple(mn); distanceMax = new HTuple(mx);
        }

        /// <summary>HomMat2D 为 6 值 [a b tr; c d tc]（行主序），作用于 (row, col)</summary>
        public static void AffineTransPoint2d(HTuple homMat2D, HTuple px, HTuple py, out HTuple qx, out HTuple qy)
        {
            var m = homMat2D.ToDArr();
            int n = N(px, py);
            var x = new double[n]; var y = new double[n];
            for (int i = 0; i < n; i++)
            {
                double a = At(px, i), b = At(py, i);
                x[i] = m[0] * a + m[1] * b + m[2];
                y[i] = m[3] * a + m[4] * b + m[5];
            }
            qx = new HTuple(x); qy = new HTuple(y);
        }

        /// <summary>绕 (row1,col1) 旋转 angle2-angle1 后把该点移到 (row2,col2)</summary>
        public static void VectorAngleToRigid(HTuple row1, HTuple column1, HTuple angle1, HTuple row2, HTuple column2, HTuple angle2, out HTuple homMat2D)
        {
            double phi = angle2.D - angle1.D, cos = Math.Cos(phi), sin = Math.Sin(phi), r1 = row1.D, c1 = column1.D;
            homMat2D = new HTuple(cos, -sin, row2.D - (cos * r1 - sin * c1), sin, cos, column2.D - (sin * r1 + cos * c1));
        }

        public static void AffineTransContourXld(HObject contours, out HObject contoursAffineTrans, HTuple homMat2D)
        {
            contoursAffineTrans = new HObject(contours.Elements.Where(e => e.Kind == HObjKind.Xld).Select(e =>
            {
                AffineTransPoint2d(homMat2D, new HTuple(e.Rows), new HTuple(e.Cols), out HTuple r, out HTuple c);
                return HObject.Xld(r.ToDArr(), c.ToDArr()).Elements[0];
            }));
        }

        /// <summary>"nearest_neighbor"：输出像素逆变换后取最近的源像素</summary>
        public static void AffineTransRegion(HObject region, out HObject regionAffineTrans, HTuple homMat2D, HTuple interpolate)
        {
            // interpolate is never read in this stub, so the output is always nearest-neighbor;
            // HALCON's affine_trans_region also accepts 'constant'.
            var m = homMat2D.ToDArr();
            double det = m[0] * m[4] - m[1] * m[3];
            // 逆变换
            double i0 = m[4] / det, i1 = -m[1] / det, i3 = -m[3] / det, i4 = m[0] / det;
            double i2 = -(i0 * m[2] + i1 * m[5]), i5 = -(i3 * m[2] + i4 * m[5]);
            regionAffineTrans = HObject.FromRegions(region.Regions().Select(src =>
            {
                if (src.IsEmpty) return src;
                var (r1, c1, r2, c2) = src.Bounds;
                int w = c2 - c1 + 1, h = r2 - r1 + 1;
                var mask = new bool[w * h];
                foreach (var run in src.Runs) for (int c = run.C1; c <= run.C2; c++) mask[(run.Row - r1) * w + c - c1] = true;
                var cr = new[] { r1 - 0.5, r1 - 0.5, r2 + 0.5, r2 + 0.5 }; var cc = new[] { c1 - 0.5, c2 + 0.5, c1 - 0.5, c2 + 0.5 };
                var tr = cr.Select((r, k) => m[0] * r + m[1] * cc[k] + m[2]).ToArray();
                var tc = cr.Select((r, k) => m[3] * r + m[4] * cc[k] + m[5]).ToArray();
                var runs = new List<Run>();
                for (int y = (int)Math.Floor(tr.Min()); y <= (int)Math.Ceiling(tr.Max()); y++)
                {
                    // 本行内逆变换落在源外接矩形内的列区间
                    double lo = tc.Min() - 1, hi = tc.Max() + 1;
                    Clip(i1, i0 * y + i2, r1 - 0.5, r2 + 0.5, ref lo, ref hi);
                    Clip(i4, i3 * y + i5, c1 - 0.5, c2 + 0.5, ref lo, ref hi);
                    int start = -1;
                    for (int x = (int)Math.Floor(lo); x <= (int)Math.Ceiling(hi) + 1; x++)
                    {
                        int sr = (int)Math.Floor(i0 * y + i1 * x + i2 + 0.5) - r1, sc = (int)Math.Floor(i3 * y + i4 * x + i5 + 0.5) - c1;
                        bool on = sr >= 0 && sr < h && sc >= 0 && sc < w && mask[sr * w + sc];
                        if (on && start < 0) start = x;
                        if (!on && start >= 0) { runs.Add(new Run(y, start, x - 1)); start = -1; }
                    }
                }
                return RunRegion.FromRuns(runs);
            }));
        }

        /// <summary>k*x+b 落在 [min,max] 的 x 区间与 [lo,hi] 求交</summary>
        static void Clip(double k, double b, double min, double max, ref double lo, ref double hi)
        {
            if (Math.Abs(k) < 1e-12) { if (b < min - 1 || b > max + 1) hi = lo - 1; return; }
            double x1 = (min - b) / k, x2 = (max - b) / k;
            lo = Math.Max(lo, Math.Min(x1, x2) - 1); hi = Math.Min(hi, Math.Max(x1, x2) + 1);
        }

        /// <summary>区域的面积与重心；图像取其定义域</summary>
        public static void AreaCenter(HObject regions, out HTuple area, out HTuple row, out HTuple column)
        {
            area = new HTuple(); row = new HTuple(); column = new HTuple();
            int i = 0;
            foreach (var reg in regions.Regions())
            {
                long a = 0; double sr = 0, sc = 0;
                foreach (var run in reg.Runs)
                {
                    int len = run.C2 - run.C1 + 1;
                    a += len; sr += (double)run.Row * len; sc += (run.C1 + run.C2) * 0.5 * len;
                }
                area[i] = a; row[i] = a == 0 ? 0.0 : sr / a; column[i] = a == 0 ? 0.0 : sc / a; i++;
            }
        }

        /// <summary>把轮廓点当作点集：面积为点数，重心为点的平均</summary>
        public static void AreaCenterPointsXld(HObject xld, out HTuple area, out HTuple row, out HTuple column)
        {
            area = new HTuple(); row = new HTuple(); column = new HTuple();
            int i = 0;
            foreach (var e in xld.Elements.Where(x => x.Kind == HObjKind.Xld))
            {
                int n = e.Rows.Length;
                area[i] = (double)n; row[i] = n == 0 ? 0.0 : e.Rows.Average(); column[i] = n == 0 ? 0.0 : e.Cols.Average(); i++;
            }
        }

        /// <summary>区域主轴方向（-pi..pi），离重心最远的点决定朝向</summary>
        public static void OrientationRegion(HObject regions, out HTuple phi)
        {
            phi = new HTuple();
            int i = 0;
            foreach (var reg in regions.Regions())
            {
                double n = reg.Area, mr = 0, mc = 0;
                foreach (var p in reg.Pixels()) { mr += p.row; mc += p.col; }
                mr /= n; mc /= n;
                double rr = 0, cc = 0, rc = 0, far = -1, farC = 0;
                foreach (var p in reg.Pixels())
                {
                    double dr = p.row - mr, dc = p.col - mc;
                    rr += dr * dr; cc += dc * dc; rc += dr * dc;
                    double d2 = dr * dr + dc * dc;
                    if (d2 > far + 1e-9 || d2 > far - 1e-9 && dc > farC) { far = Math.Max(far, d2); farC = dc; }   // 等距时取列最大者
                }
                double a = 0.5 * Math.Atan2(-2 * rc, cc - rr);
                if (farC < 0) a += Math.PI;
                if (a > Math.PI) a -= 2 * Math.PI;
                phi[i++] = a;
            }
        }

        // —— 生成 ——
        public static void GenRegionLine(out HObject regionLines, HTuple beginRow, HTuple beginCol, HTuple endRow, HTuple endCol)
        {
            int n = N(beginRow, beginCol, endRow, endCol);
            regionLines = HObject.FromRegions(Enumerable.Range(0, n).Select(i => RunRegion.Line(At(beginRow, i), At(beginCol, i), At(endRow, i), At(endCol, i))));
        }

        public static void GenRegionPoints(out HObject region, HTuple rows, HTuple columns)
        {
            int n = N(rows, columns);
            region = HObject.FromRegion(RunRegion.FromPixels(Enumerable.Range(0, n).Select(i => ((int)Math.Round(At(rows, i)), (int)Math.Round(At(columns, i))))));
        }

        public static void GenCircle(out HObject circle, HTuple row, HTuple column, HTuple radius)
        {
            int n = N(row, column, radius);
            circle = HObject.FromRegions(Enumerable.Range(0, n).Select(i => RunRegion.Circle(At(row, i), At(column, i), At(radius, i))));
        }

        public static void GenContourPolygonXld(out HObject contour, HTuple row, HTuple col)
        {
            contour = HObject.Xld(row.ToDArr(), col.ToDArr());
        }

        /// <summary>每个点一个十字（两臂长 size，转 angle）</summary>
        public static void GenCrossContourXld(out HObject cross, HTuple row, HTuple column, HTuple size, HTuple angle)
        {
            int n = N(row, column);
            cross = new HObject();
            for (int i = 0; i < n; i++)
            {
                double r = At(row, i), c = At(column, i), h = At(size, 0) / 2, a = At(angle, 0), cos = Math.Cos(a) * h, sin = Math.Sin(a) * h;
                cross.Elements.Add(HObject.Xld(new[] { r + sin, r - sin, r, r - cos, r + cos }, new[] { c - cos, c + cos, c, c - sin, c + sin }).Elements[0]);
            }
        }

        // —— 图像与分割 ——
        static IEnumerable<HElement> Images(HObject o) => o.Elements.Where(e => e.Kind == HObjKind.Image);

        static RunRegion Select(HElement img, Func<byte, bool> keep)
        {
            var runs = new List<Run>();
            foreach (var run in img.FullDomain().Intersect(RunRegion.Rect(0, 0, img.Height - 1, img.Width - 1)).Runs)
            {
                int start = -1, o = run.Row * img.Width;
                for (int c = run.C1; c <= run.C2 + 1; c++)
                {
                    bool on = c <= run.C2 && keep(img.Channels[0][o + c]);
                    if (on && start < 0) start = c;
                    if (!on && start >= 0) { runs.Add(new Run(run.Row, start, c - 1)); start = -1; }
                }
            }
            return RunRegion.FromRuns(runs);
        }

        public static void Threshold(HObject image, out HObject region, HTuple minGray, HTuple maxGray)
        {
            double lo = minGray.D, hi = maxGray.D;
            region = HObject.FromRegions(Images(image).Select(img => Select(img, g => g >= lo && g <= hi)));
        }

        /// <summary>"max_separability"：Otsu 阈值 t；"dark" 取 g&lt;=t，"light" 取 g&gt;t</summary>
        public static void BinaryThreshold(HObject image, out HObject region, HTuple method, HTuple lightDark, out HTuple usedThreshold)
        {
            // method is never read in this stub, so the Otsu-style max_separability threshold is
            // always used, and any lightDark other than "dark" selects light pixels; HALCON's
            // binary_threshold also offers 'smooth_histo'.
            var regs = new List<RunRegion>();
            usedThreshold = new HTuple();
            int k = 0;
            foreach (var img in Images(image))
            {
                var hist = new double[256];
                double total = 0, sum = 0;
                foreach (var run in img.FullDomain().Runs)
                    for (int c = run.C1; c <= run.C2; c++) { hist[img.Gray(run.Row, c)]++; total++; }
                for (int g = 0; g < 256; g++) sum += g * hist[g];
                double w0 = 0, s0 = 0, best = -1; int t = 0;
                for (int g = 0; g < 255; g++)
                {
                    w0 += hist[g]; s0 += g * hist[g];
                    double w1 = total - w0;
                    if (w0 == 0 || w1 == 0) continue;
                    double m0 = s0 / w0, m1 = (sum - s0) / w1, between = w0 * w1 * (m0 - m1) * (m0 - m1);
                    if (between > best) { best = between; t = g; }
                }
                regs.Add(lightDark.S == "dark" ? Select(img, g => g <= t) : Select(img, g => g > t));
                usedThreshold[k++] = t;
            }
            region = HObject.FromRegions(regs);
        }

        /// <summary>新定义域 = 旧定义域 ∩ 区域</summary>
        public static void ReduceDomain(HObject image, HObject region, out HObject imageReduced)
        {
            var reg = RunRegion.Union(region.Regions());
            imageReduced = new HObject(Images(image).Select(img => img.WithDomain(img.FullDomain().Intersect(reg))));
        }

        /// <summary>g' = g*mult + add，截到 0..255</summary>
        public static void ScaleImage(HObject image, out HObject imageScaled, HTuple mult, HTuple add)
        {
            double m = mult.D, a = add.D;
            imageScaled = MapImage(image, (ch, w, h) => ch.Select(g => ToByte(g * m + a)).ToArray());
        }

        // —— 区域运算 ——
        static HObject EachRegion(HObject o, Func<RunRegion, RunRegion> f) => HObject.FromRegions(o.Regions().Select(f));

        public static void Difference(HObject region, HObject sub, out HObject regionDifference)
        {
            var s = RunRegion.Union(sub.Regions());
            regionDifference = EachRegion(region, r => r.Difference(s));
        }
        public static void Union1(HObject region, out HObject regionUnion) { regionUnion = HObject.FromRegion(RunRegion.Union(region.Regions())); }
        public static void ConcatObj(HObject objects1, HObject objects2, out HObject objectsConcat)
        {
            objectsConcat = new HObject((objects1?.Elements ?? new List<HElement>()).Concat(objects2?.Elements ?? new List<HElement>()));
        }

        public static void OpeningCircle(HObject region, out HObject regionOpening, HTuple radius) { var se = Se.Circle(radius.D); regionOpening = EachRegion(region, r => r.Erode(se).Dilate(se)); }
        public static void ClosingCircle(HObject region, out HObject regionClosing, HTuple radius) { var se = Se.Circle(radius.D); regionClosing = EachRegion(region, r => r.Dilate(se).Erode(se)); }
        public static void DilationCircle(HObject region, out HObject regionDilation, HTuple radius) { var se = Se.Circle(radius.D); regionDilation = EachRegion(region, r => r.Dilate(se)); }
        public static void ErosionCircle(HObject region, out HObject regionErosion, HTuple radius) { var se = Se.Circle(radius.D); regionErosion = EachRegion(region, r => r.Erode(se)); }
        public static void DilationRectangle1(HObject region, out HObject regionDilation, HTuple width, HTuple height) { var se = Se.Rect(width.I, height.I); regionDilation = EachRegion(region, r => r.Dilate(se)); }

        /// <summary>填洞：外接矩形外扩一圈，从边框做4邻域漫水，未到达者属于区域</summary>
        public static void FillUp(HObject region, out HObject regionFillUp)
        {
            regionFillUp = EachRegion(region, reg =>
            {
                if (reg.IsEmpty) return reg;
                var (r1, c1, r2, c2) = reg.Bounds;
                int w = c2 - c1 + 3, h = r2 - r1 + 3;
                var wall = new bool[w * h]; var outside = new bool[w * h];
                foreach (var run in reg.Runs) for (int c = run.C1; c <= run.C2; c++) wall[(run.Row - r1 + 1) * w + c - c1 + 1] = true;
                var stack = new Stack<int>(); stack.Push(0); outside[0] = true;
                while (stack.Count > 0)
                {
                    int p = stack.Pop(), y = p / w, x = p % w;
                    foreach (var q in new[] { x > 0 ? p - 1 : -1, x < w - 1 ? p + 1 : -1, y > 0 ? p - w : -1, y < h - 1 ? p + w : -1 })
                        if (q >= 0 && !outside[q] && !wall[q]) { outside[q] = true; stack.Push(q); }
                }
                return RunRegion.FromMask(outside.Select(o => !o).ToArray(), w, h, r1 - 1, c1 - 1);
            });
        }

        /// <summary>"convex" 凸包；"rectangle2" 最小外接任意方向矩形</summary>
        public static void ShapeTrans(HObject region, out HObject regionTrans, HTuple type)
        {
            // Any type other than "convex" yields the rectangle2 result in this stub; HALCON's
            // shape_trans supports further types such as 'rectangle1', 'ellipse' and
            // 'outer_circle'.
            string t = type.S;
            regionTrans = EachRegion(region, reg =>
            {
                if (reg.IsEmpty) return reg;
                var hull = Hull(reg.Runs.SelectMany(r => new[] { (r.Row, r.C1), (r.Row, r.C2) }).Distinct().ToList());
                if (t == "convex") return RunRegion.Polygon(hull.Select(p => (double)p.Item1).ToArray(), hull.Select(p => (double)p.Item2).ToArray());
                // rectangle2：沿每条凸包边方向求外接矩形，取面积最小
                double bestArea = double.MaxValue; double[] br = null, bc = null;
                for (int i = 0; i < hull.Count; i++)
                {
                    var p = hull[i]; var q = hull[(i + 1) % hull.Count];
                    double ang = Math.Atan2(q.Item1 - p.Item1, q.Item2 - p.Item2), ur = Math.Sin(ang), uc = Math.Cos(ang);
                    double minU = double.MaxValue, maxU = double.MinValue, minV = double.MaxValue, maxV = double.MinValue;
                    foreach (var h in hull)
                    {
                        double u = h.Item1 * ur + h.Item2 * uc, v = -h.Item1 * uc + h.Item2 * ur;
                        minU = Math.Min(minU, u); maxU = Math.Max(maxU, u); minV = Math.Min(minV, v); maxV = Math.Max(maxV, v);
                    }
                    double area = (maxU - minU) * (maxV - minV);
                    if (area < bestArea)
                    {
                        bestArea = area;
                        var us = new[] { minU, maxU, maxU, minU }; var vs = new[] { minV, minV, maxV, maxV };
                        br = us.Select((u, k) => u * ur - vs[k] * uc).ToArray();
                        bc = us.Select((u, k) => u * uc + vs[k] * ur).ToArray();
                    }
                }
                return RunRegion.Polygon(br, bc);
            });
        }

        /// <summary>单调链凸包</summary>
        static List<(int, int)> Hull(List<(int, int)> pts)
        {
            pts.Sort();
            if (pts.Count < 3) return pts;
            Func<(int, int), (int, int), (int, int), long> cross = (o, a, b) => (long)(a.Item1 - o.Item1) * (b.Item2 - o.Item2) - (long)(a.Item2 - o.Item2) * (b.Item1 - o.Item1);
            var h = new List<(int, int)>();
            for (int pass = 0; pass < 2; pass++)
            {
                int start = h.Count;
                foreach (var p in pass == 0 ? pts : Enumerable.Reverse(pts))
                {
                    while (h.Count >= start + 2 && cross(h[h.Count - 2], h[h.Count - 1], p) <= 0) h.RemoveAt(h.Count - 1);
                    h.Add(p);
                }
                h.RemoveAt(h.Count - 1);
            }
            return h;
        }

        // —— 读图与采集（文件夹即相机）——
        public static void ReadImage(out HObject image, HTuple fileName)
        {
            // fileName must be a full, existing path in this stub; HALCON's read_image also
            // searches the image_dir paths and tries default extensions.
            using (var bmp = new Bitmap(new MemoryStream(File.ReadAllBytes(fileName.S)))) image = HObject.FromBitmap(bmp);
        }

        /// <summary>句柄（采集、模板、码模型等）：编号 -> 对象</summary>
        static readonly Dictionary<long, object> toolHandles = new Dictionary<long, object>();
        static long nextToolHandle = 1;
        static HTuple NewHandle(object o) { lock (toolHandles) { toolHandles[nextToolHandle] = o; return new HTuple(nextToolHandle++); } }
        static T GetHandle<T>(HTuple h) { lock (toolHandles) return (T)toolHandles[h.L]; }

        /// <summary>"File" 相机：图像文件与下一张的位置</summary>
        class FileGrabber { public string[] Files; public int Next; }

        /// <summary>"File" 接口：CameraType（或 Device）为图像文件或文件夹</summary>
        public static void OpenFramegrabber(HTuple name, HTuple horizontalResolution, HTuple verticalResolution, HTuple imageWidth, HTuple imageHeight,
            HTuple startRow, HTuple startColumn, HTuple field, HTuple bitsPerChannel, HTuple colorSpace, HTuple generic, HTuple externalTrigger,
            HTuple cameraType, HTuple device, HTuple port, HTuple lineIn, out HTuple acqHandle)
        {
            // name and every parameter except cameraType and device are ignored in this stub, so
            // any interface name opens image files; HALCON loads the acquisition interface that
            // name selects.
            string path = File.Exists(cameraType.S) || Directory.Exists(cameraType.S) ? cameraType.S : device.S;
            var exts = new[] { ".bmp", ".png", ".jpg", ".jpeg", ".tif", ".tiff", ".gif" };
            var files = Directory.Exists(path)
                ? Directory.GetFiles(path).Where(f => exts.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f, StringComparer.Ordinal).ToArray()
                : File.Exists(path) ? new[] { path } : throw new IOException("HALCON: 图像源不存在 " + path);
            if (files.Length == 0) throw new IOException("HALCON: 文件夹中没有图像 " + path);
            acqHandle = NewHandle(new FileGrabber { Files = files });
        }

        public static void GrabImage(out HObject image, HTuple acqHandle)
        {
            var g = GetHandle<FileGrabber>(acqHandle);
            string file;
            lock (g)
            {
                file = g.Files[g.Next];
                g.Next = (g.Next + 1) % g.Files.Length;
            }
            ReadImage(out image, file);
        }

        public static void CloseFramegrabber(HTuple acqHandle) { lock (toolHandles) toolHandles.Remove(acqHandle.L); }

        // —— 窗口 ——
        public static void ClearWindow(HTuple windowHandle) { HWindowControl.Find(windowHandle).ClearWindow(); }

        /// <summary>把窗口画面（图像尺寸）写成 fileName.jpg</summary>
        public static void DumpWindow(HTuple windowHandle, HTuple device, HTuple fileName)
        {
            // Only the file extension follows device; the image is always encoded as JPEG, whereas
            // HALCON's dump_window writes the format that device names, such as 'png' or 'bmp'.
            string ext = "." + device.S.Split(' ')[0];
            string file = fileName.S.EndsWith(ext, StringComparison.OrdinalIgnoreCase) ? fileName.S : fileName.S + ext;
            using (var bmp = HWindowControl.Find(windowHandle).Render()) bmp.Save(file, ImageFormat.Jpeg);
        }
    }
}
