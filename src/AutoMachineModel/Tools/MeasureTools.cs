/*
 * Caliper measurement tools and an NCC template matcher. The line and circle tools place
 * MeasureNum measuring rectangles along a ROI line or circle. They collect at most one edge point
 * from each rectangle through the shared Edge helper and fit a line or circle to the points. The
 * matcher builds an NCC model from a rectangle of a reference image the first time it runs and
 * keeps the model between runs, rebuilding it only when the image path, rectangle or angle range
 * changes. Each tool clears IsSuccess first and sets it true only after its full result is
 * written.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using HalconDotNet;

namespace AutoMachineModel
{
    /// <summary>
    /// 直线卡尺：沿 ROI 直线 (Row1,Column1)-(Row2,Column2) 均布 MeasureNum 个垂直卡尺，
    /// 卡尺方向为沿直线看向右侧（从左到右的水平线即从上到下），每个卡尺取一个边缘点，拟合成线段
    /// </summary>
    public class CtrlFitLineTool : VisionTool
    {
        public double Row1 = 0, Column1 = 0, Row2 = 0, Column2 = 100;
        public int MeasureNum = 10;
        /// <summary>卡尺半长（垂直于直线）、半宽（沿直线）</summary>
        public double MeasureLength = 20, MeasureWidth = 5;
        public double Sigma = 1, Threshold = 30;
        /// <summary>positive 暗到亮 / negative 亮到暗 / all</summary>
        public string Transition = "all";
        /// <summary>first / last</summary>
        public string Select = "first";

        public override void Method()
        {
            HObject image = InputImage();
            IsSuccess = false;
            if (image == null) return;
            // phi is the ROI line's angle to the column axis; subtracting π/2 turns each caliper's
            // measuring direction perpendicular to the line.
            HOperatorSet.AngleLx(Row1, Column1, Row2, Column2, out HTuple phi);
            var rows = new List<double>();
            var cols = new List<double>();
            for (int i = 0; i < MeasureNum; i++)
            {
                // t spreads the calipers evenly from end to end; for example, MeasureNum 5 gives t
                // = 0, 0.25, 0.5, 0.75 and 1. A single caliper sits at the middle, which also
                // avoids dividing by zero.
                double t = MeasureNum == 1 ? 0.5 : (double)i / (MeasureNum - 1);
                MeasureTools.Edge(image, Row1 + t * (Row2 - Row1), Column1 + t * (Column2 - Column1), phi.D - Math.PI / 2,
                    MeasureLength, MeasureWidth, Sigma, Threshold, Transition, Select, rows, cols);
            }
            // A caliper that finds no edge adds nothing, so fewer points than MeasureNum can
            // arrive; a line needs at least two.
            if (rows.Count < 2) return;
            HOperatorSet.GenContourPolygonXld(out HObject contour, new HTuple(rows.ToArray()), new HTuple(cols.ToArray()));
            // Tukey weighting with 5 iterations and clipping factor 2 reduces the pull of outlying
            // edge points on the fitted line.
            HOperatorSet.FitLineContourXld(contour, "tukey", -1, 0, 5, 2, out HTuple rb, out HTuple cb, out HTuple re, out HTuple ce, out _, out _, out _);
            SetLine(rb, cb, re, ce);
            IsSuccess = true;
        }
    }

    /// <summary>
    /// 圆形卡尺：沿 ROI 圆 (Row,Column,Radius) 均布 MeasureNum 个径向卡尺（由内向外），边缘点拟合成圆
    /// </summary>
    public class CtrlFitCircleTool : VisionTool
    {
        public double Row = 100, Column = 100, Radius = 50;
        public int MeasureNum = 24;
        public double MeasureLength = 20, MeasureWidth = 5;
        public double Sigma = 1, Threshold = 30;
        public string Transition = "all";
        public string Select = "first";

        public override void Method()
        {
            HObject image = InputImage();
            IsSuccess = false;
            if (image == null) return;
            var rows = new List<double>();
            var cols = new List<double>();
            for (int i = 0; i < MeasureNum; i++)
            {
                // a runs counterclockwise from the column axis, and the row term is subtracted
                // because image rows grow downward; for example, a = π/2 puts the caliper directly
                // above the centre, measuring outward.
                double a = 2 * Math.PI * i / MeasureNum;
                MeasureTools.Edge(image, Row - Radius * Math.Sin(a), Column + Radius * Math.Cos(a), a,
                    MeasureLength, MeasureWidth, Sigma, Threshold, Transition, Select, rows, cols);
            }
            // A circle needs at least three edge points.
            if (rows.Count < 3) return;
            HOperatorSet.GenContourPolygonXld(out HObject contour, new HTuple(rows.ToArray()), new HTuple(cols.ToArray()));
            // The fitted radius goes straight into outRadius, and the centre goes into row and
            // col.
            HOperatorSet.FitCircleContourXld(contour, "algebraic", -1, 0, 0, 3, 2, out HTuple row, out HTuple col, out outRadius, out _, out _, out _);
            SetPoint(row, col);
            // The fitted circle is also written to outLine as a full contour.
            HOperatorSet.GenCircleContourXld(out outLine, row, col, outRadius, 0, 2 * Math.PI, "positive", 1);
            IsSuccess = true;
        }
    }

    static class MeasureTools
    {
        /// <summary>一个卡尺（中心、方向 phi）的边缘点加入列表</summary>
        public static void Edge(HObject image, double row, double col, double phi, double length, double width,
            double sigma, double threshold, string transition, string select, List<double> rows, List<double> cols)
        {
            // The measure object needs the image size, so it is read for each caliper.
            HOperatorSet.GetImageSize(image, out HTuple w, out HTuple h);
            HOperatorSet.GenMeasureRectangle2(row, col, phi, length, width, w, h, "bilinear", out HTuple handle);
            HOperatorSet.MeasurePos(image, handle, sigma, threshold, transition, select, out HTuple er, out HTuple ec, out _, out _);
            // The handle is closed right after measuring, so no handles accumulate across
            // calipers.
            HOperatorSet.CloseMeasure(handle);
            // When no edge is found, nothing is added; otherwise only the first returned edge is
            // kept, even when Select is all.
            if (er.Length == 0) return;
            rows.Add(er[0].D);
            cols.Add(ec[0].D);
        }
    }

    /// <summary>
    /// 形状匹配：参考图 ModelImagePath 上 (ModelRow1,ModelColumn1)-(ModelRow2,ModelColumn2) 的图案为模板，
    /// 在当前图（RoiToolName 的区域内，空为整幅）中按归一化互相关查找；outRow/outColumn 为模板区域中心所在位置
    /// </summary>
    public class CtrlShapeModelTool : VisionTool
    {
        public string ModelImagePath = "";
        public double ModelRow1, ModelColumn1, ModelRow2 = 50, ModelColumn2 = 50;
        /// <summary>角度范围（度）</summary>
        public double AngleStart = 0, AngleExtent = 0;
        public double MinScore = 0.7;
        public string RoiToolName = "";

        [XmlIgnore] public HTuple outScore = new HTuple();
        private HTuple modelID;
        /// <summary>建模板时的参考图、模板矩形与角度范围</summary>
        private string modelParam;

        public override void Method()
        {
            HObject image = InputImage(RoiToolName);
            IsSuccess = false;
            if (image == null) return;
            // Angles are set in degrees but HALCON takes radians; for example, 90 becomes about
            // 1.571.
            HOperatorSet.TupleRad(AngleStart, out HTuple angleStart);
            HOperatorSet.TupleRad(AngleExtent, out HTuple angleExtent);
            // Every input to model creation is part of this key, so editing any of them clears the
            // old model and builds a new one.
            string param = ModelImagePath + "|" + ModelRow1 + "|" + ModelColumn1 + "|" + ModelRow2 + "|" + ModelColumn2 + "|" + AngleStart + "|" + AngleExtent;
            if (modelID != null && param != modelParam)
            {
                HOperatorSet.ClearNccModel(modelID);
                modelID = null;
            }
            if (modelID == null)
            {
                HOperatorSet.ReadImage(out HObject refImage, ModelImagePath);
                HOperatorSet.GenRectangle1(out HObject rect, ModelRow1, ModelColumn1, ModelRow2, ModelColumn2);
                HOperatorSet.ReduceDomain(refImage, rect, out HObject template);
                // Pyramid levels and angle step are chosen automatically, and with use_polarity a
                // pattern with inverted contrast does not match.
                HOperatorSet.CreateNccModel(template, "auto", angleStart, angleExtent, "auto", "use_polarity", out modelID);
                modelParam = param;
                // The reference image, rectangle and reduced template are released once the model
                // exists; the model itself is kept.
                refImage.Dispose(); rect.Dispose(); template.Dispose();
            }
            // Searches the same angle range the model covers, returning at most one match scoring
            // at least MinScore, with subpixel position.
            HOperatorSet.FindNccModel(image, modelID, angleStart, angleExtent, MinScore, 1, 0.5, "true", 0,
                out HTuple row, out HTuple col, out HTuple angle, out outScore);
            // When no match reaches MinScore, IsSuccess stays false and outScore stays empty.
            if (outScore.Length == 0) return;
            SetPoint(row, col);
            outAngle = angle;
            IsSuccess = true;
        }

        public override void Reset()
        {
            base.Reset();
            // Clearing outScore keeps an old score out of ResultText.
            outScore = new HTuple();
        }

        protected override string ResultText()
        {
            // The score is shown to three decimals; for example, 0.8734 appears as 0.873.
            return base.ResultText() + (outScore.Length > 0 ? " Score:" + outScore.TupleString(".3f").S : "");
        }
    }
}
