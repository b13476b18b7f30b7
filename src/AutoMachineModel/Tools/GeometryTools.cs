/*
 * Geometry tools that combine the outputs of other named tools. They compute the distance and
 * angle between lines, a segment between two points, a line's midpoint, the merge of two nearly
 * collinear segments, the bisector of two lines, line–circle intersections, and the mean of
 * several line centres. Each reads its inputs' endpoint fields (outRow/outColumn and
 * outRow2/outColumn2) or centre fields, returns early when Ok reports false, and writes its result
 * through SetPoint or SetLine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HalconDotNet;

namespace AutoMachineModel
{
    /// <summary>
    /// 两线关系：直线2中点到直线1的距离 outSize，直线1到直线2的夹角 outAngle（弧度）
    /// </summary>
    public class CtrlTwoLineRelationTool : VisionTool
    {
        public string Line1Name = "", Line2Name = "";

        public override void Method()
        {
            VisionTool a = Tool(Line1Name), b = Tool(Line2Name);
            IsSuccess = Ok(a, b);
            if (!IsSuccess) return;
            HOperatorSet.DistancePl(b.outCenterRow, b.outCenterColumn, a.outRow, a.outColumn, a.outRow2, a.outColumn2, out outSize);
            HOperatorSet.AngleLl(a.outRow, a.outColumn, a.outRow2, a.outColumn2, b.outRow, b.outColumn, b.outRow2, b.outColumn2, out outAngle);
        }
    }

    /// <summary>
    /// 两点连线：点1到点2的线段，outSize 为长度
    /// </summary>
    public class CtrlLineFromTwoPointsTool : VisionTool
    {
        public string Point1Name = "", Point2Name = "";

        public override void Method()
        {
            VisionTool a = Tool(Point1Name), b = Tool(Point2Name);
            IsSuccess = Ok(a, b);
            if (!IsSuccess) return;
            SetLine(a.outRow, a.outColumn, b.outRow, b.outColumn);
            // Euclidean length; for example, (0,0) to (3,4) gives 5.
            HOperatorSet.DistancePp(a.outRow, a.outColumn, b.outRow, b.outColumn, out outSize);
        }
    }

    /// <summary>
    /// 获取直线中心点
    /// </summary>
    public class CtrlGetLineCenterTool : VisionTool
    {
        public string LineName = "";

        public override void Method()
        {
            VisionTool a = Tool(LineName);
            IsSuccess = Ok(a);
            // Midpoint of the endpoints; for example, (0,0)-(10,20) gives (5,10).
            if (IsSuccess) SetPoint((a.outRow + a.outRow2) / 2.0, (a.outColumn + a.outColumn2) / 2.0);
        }
    }

    /// <summary>
    /// 共线联合：两条（近似共线的）线段的端点拟合成一条线段
    /// </summary>
    public class CtrlTwoLineUnionTool : VisionTool
    {
        public string Line1Name = "", Line2Name = "";

        public override void Method()
        {
            VisionTool a = Tool(Line1Name), b = Tool(Line2Name);
            IsSuccess = Ok(a, b);
            if (!IsSuccess) return;
            double ur = a.outRow2 - a.outRow, uc = a.outColumn2 - a.outColumn;
            var pts = Ends(a).Concat(Ends(b)).OrderBy(p => p.Item1 * ur + p.Item2 * uc).ToArray();
            HOperatorSet.GenContourPolygonXld(out HObject contour, new HTuple(pts.Select(p => p.Item1).ToArray()), new HTuple(pts.Select(p => p.Item2).ToArray()));
            // Regression fit of the four sorted points; the returned begin and end are the first
            // and last points projected onto the fitted line, so the result spans both segments.
            HOperatorSet.FitLineContourXld(contour, "regression", -1, 0, 0, 2, out HTuple rb, out HTuple cb, out HTuple re, out HTuple ce, out _, out _, out _);
            SetLine(rb, cb, re, ce);
        }

        /// <summary>
        /// Yields a line's two endpoints as (row, column); the bisector tool uses it as well.
        /// </summary>
        internal static IEnumerable<Tuple<double, double>> Ends(VisionTool line)
        {
            yield return Tuple.Create(line.outRow.D, line.outColumn.D);
            yield return Tuple.Create(line.outRow2.D, line.outColumn2.D);
        }
    }

    /// <summary>
    /// 求中角线：两条直线的角平分线（平行时为中线），线段范围为两线端点在其上的投影
    /// </summary>
    public class CtrlTwoLineMiddleCornerLineTool : VisionTool
    {
        public string Line1Name = "", Line2Name = "";

        public override void Method()
        {
            VisionTool a = Tool(Line1Name), b = Tool(Line2Name);
            IsSuccess = Ok(a, b);
            if (!IsSuccess) return;
            double ar = a.outRow2 - a.outRow, ac = a.outColumn2 - a.outColumn, la = Math.Sqrt(ar * ar + ac * ac);
            double br = b.outRow2 - b.outRow, bc = b.outColumn2 - b.outColumn, lb = Math.Sqrt(br * br + bc * bc);
            if (ar * br + ac * bc < 0) lb = -lb;
            // Adding the two unit vectors and normalizing gives the bisector's direction.
            double dr = ar / la + br / lb, dc = ac / la + bc / lb, ld = Math.Sqrt(dr * dr + dc * dc);
            dr /= ld; dc /= ld;
            HOperatorSet.IntersectionLl(a.outRow, a.outColumn, a.outRow2, a.outColumn2, b.outRow, b.outColumn, b.outRow2, b.outColumn2,
                out HTuple row, out HTuple col, out HTuple isParallel);
            // Parallel lines have no intersection, so the mean of the two centres anchors the
            // midline; otherwise the bisector passes through the intersection.
            double pr = isParallel.I == 1 ? (a.outCenterRow.D + b.outCenterRow.D) / 2 : row.D;
            double pc = isParallel.I == 1 ? (a.outCenterColumn.D + b.outCenterColumn.D) / 2 : col.D;
            // Each endpoint is projected onto the bisector as a signed distance t from the anchor;
            // the smallest and largest t set the output segment's ends.
            var ts = CtrlTwoLineUnionTool.Ends(a).Concat(CtrlTwoLineUnionTool.Ends(b)).Select(p => (p.Item1 - pr) * dr + (p.Item2 - pc) * dc).ToArray();
            SetLine(pr + ts.Min() * dr, pc + ts.Min() * dc, pr + ts.Max() * dr, pc + ts.Max() * dc);
        }
    }

    /// <summary>
    /// 圆和直线的交点：沿直线方向排序的第 Index 个交点
    /// </summary>
    public class CtrlLineCircleIntersectionTool : VisionTool
    {
        public string LineName = "", CircleName = "";
        public int Index = 0;

        public override void Method()
        {
            VisionTool l = Tool(LineName), c = Tool(CircleName);
            IsSuccess = false;
            if (!Ok(l, c)) return;
            HOperatorSet.IntersectionLineCircle(l.outRow, l.outColumn, l.outRow2, l.outColumn2, c.outRow, c.outColumn, c.outRadius,
                0, 2 * Math.PI, "positive", out HTuple row, out HTuple col);
            // Index selects one of the returned intersections; an Index at or past their count,
            // such as Index 1 when only one is found, leaves IsSuccess false.
            if (row.Length <= Index) return;
            SetPoint(row[Index], col[Index]);
            IsSuccess = true;
        }
    }

    /// <summary>
    /// 6条边求中心点：所列各边中点的平均
    /// </summary>
    public class CtrlTweeterM150CenterTool : VisionTool
    {
        public List<string> LineNames = new List<string>();

        public override void Method()
        {
            // Each name is resolved through Tool; an empty name list fails instead of averaging
            // nothing.
            var lines = LineNames.Select(Tool).ToArray();
            IsSuccess = lines.Length > 0 && Ok(lines);
            // Plain mean of the line centres; for example, centre rows 10, 20 and 30 give row 20.
            if (IsSuccess) SetPoint(lines.Average(l => l.outCenterRow.D), lines.Average(l => l.outCenterColumn.D));
        }
    }
}
