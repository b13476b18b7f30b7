/*
 * Base for one step of a vision job: public parameter fields are saved with the job, while
 * IsSuccess, the out... results and the UI references are XmlIgnore and live only at runtime. The
 * XmlInclude list registers the concrete tool types so the serializer can read and write them
 * inside a List<VisionTool>. Init, Method, Afterdraw and Dispresult are virtual hooks. The
 * protected helpers let a tool find earlier tools of the same job by name or by position and read
 * their results, which stay in place from one run to the next until Reset replaces them with empty
 * values.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using AutoMachineDAL;
using HalconDotNet;
using ViewWindow;
using VisonControl;

namespace AutoMachineModel
{
    /// <summary>
    /// 视觉工具基类：参数为公有字段随流程保存，结果 out... 只在运行时有效
    /// </summary>
    [XmlInclude(typeof(CtrlHalconGrabTool)), XmlInclude(typeof(CtrlGrabTool)), XmlInclude(typeof(CtrlShapeModelTool)),
     XmlInclude(typeof(CtrlRotate_MirrorTool)), XmlInclude(typeof(CtrlFitCircleTool)), XmlInclude(typeof(CtrlFitLineTool)),
     XmlInclude(typeof(CtrlTwoLineRelationTool)), XmlInclude(typeof(CtrlLineFromTwoPointsTool)), XmlInclude(typeof(CtrlBarCodeTool)),
     XmlInclude(typeof(CtrlDataCodeTool)), XmlInclude(typeof(CtrlEmphasizeTool)), XmlInclude(typeof(CtrlilluminateTool)),
     XmlInclude(typeof(CtrlRGBtoGrayTool)), XmlInclude(typeof(CtrlEyeInHandUpCameraTool)), XmlInclude(typeof(CtrlJudgeOKNGTool)),
     XmlInclude(typeof(CtrlEyeToHandDownCameraTool)), XmlInclude(typeof(CtrlPixelToWorldTool)), XmlInclude(typeof(CtrlNinePointCalibrationTool)),
     XmlInclude(typeof(CtrlRoiTool)), XmlInclude(typeof(CtrlGetLineCenterTool)), XmlInclude(typeof(CtrlLoadRegionTool)),
     XmlInclude(typeof(CtrlThresholdTool)), XmlInclude(typeof(CtrlOutPutHomMat2DTool)), XmlInclude(typeof(CtrlTweeterM150CenterTool)),
     XmlInclude(typeof(CtrlOPTLightControlTool)), XmlInclude(typeof(CtrlTwoLineUnionTool)), XmlInclude(typeof(CtrlTwoLineMiddleCornerLineTool)),
     XmlInclude(typeof(CtrlGrayErosionRectTool)), XmlInclude(typeof(CtrlLineCircleIntersectionTool))]
    public class VisionTool
    {
        /// <summary>
        /// This is the lookup key for Tool and VisionJob.GetVisionToolByName; with duplicate names,
        /// the first tool in list order is found.
        /// </summary>
        public string toolname = "";
        public bool toolenable = true;
        /// <summary>
        /// Lets temp find the owning job's list after loading, because that list reference is
        /// XmlIgnore and is not saved.
        /// </summary>
        public string JobName = "";

        #region 运行结果
        [XmlIgnore] public bool IsSuccess;
        /// <summary>
        /// Results start as empty tuples, so the Length checks in Dispresult and ResultText skip
        /// any value a tool never set.
        /// </summary>
        [XmlIgnore] public HTuple outRow = new HTuple(), outColumn = new HTuple(), outRow2 = new HTuple(), outColumn2 = new HTuple();
        [XmlIgnore] public HTuple outAngle = new HTuple(), outCenterRow = new HTuple(), outCenterColumn = new HTuple();
        [XmlIgnore] public HTuple outRadius = new HTuple(), outSize = new HTuple(), outArea = new HTuple();
        /// <summary>直线/圆的 XLD 轮廓</summary>
        [XmlIgnore] public HObject outLine = new HObject();
        [XmlIgnore] public HObject outImage = new HObject();
        [XmlIgnore] public HObject outRegion = new HObject();
        #endregion

        #region 运行时对象
        [XmlIgnore] public HalconWind hwim1;
        [XmlIgnore] public TextBox txtbox;
        [XmlIgnore] public FlowLayoutPanel pannel;
        [XmlIgnore] public ToolControl con1;
        private List<VisionTool> _temp;
        /// <summary>所在流程的工具列表（读取配置后按 JobName 找回）</summary>
        [XmlIgnore]
        public List<VisionTool> temp
        {
            // Null when no list was assigned and no job named JobName is found; Tool and
            // InputImage then both return null.
            get { return _temp ?? ConfigVision.GetVisionJobByName(JobName)?.ToolList; }
            set { _temp = value; }
        }
        #endregion

        /// <summary>初始化：建面板控件</summary>
        public virtual void Init()
        {
            con1 = new ToolControl(toolname, GetType().Name);
        }

        /// <summary>画完 ROI 之后（本程序 ROI 来自参数）</summary>
        public virtual void Afterdraw() { }

        public virtual void Method() { }

        /// <summary>结果画到窗口并写日志</summary>
        public virtual void Dispresult()
        {
            Color color = IsSuccess ? Color.LimeGreen : Color.Red;
            if (hwim1 != null)
            {
                // Draws the region, then the contour, then the cross, each only if present; with a
                // null hwim1 nothing is drawn.
                if (outRegion.CountObj() > 0) hwim1.DispObj(outRegion, color);
                if (outLine.CountObj() > 0) hwim1.DispObj(outLine, color);
                if (outRow.Length > 0 && outColumn.Length > 0)
                {
                    HOperatorSet.GenCrossContourXld(out HObject cross, outRow, outColumn, 30, 0);
                    hwim1.DispObj(cross, color);
                }
            }
            // The log line is written even without a window; e.g. tool "C1" succeeding with outRow
            // 12.5 and outColumn 40 logs "C1 OK  Row:12.500 Column:40.000".
            LogHelper.WriteVisionLog(txtbox, toolname + (IsSuccess ? " OK " : " NG ") + ResultText());
        }

        /// <summary>日志中的结果值</summary>
        protected virtual string ResultText()
        {
            string s = "";
            // Column is appended whenever Row has values, without checking outColumn's own length.
            if (outRow.Length > 0) s += " Row:" + outRow.TupleString(".3f").S + " Column:" + outColumn.TupleString(".3f").S;
            if (outAngle.Length > 0) s += " Angle:" + outAngle.TupleString(".4f").S;
            if (outRadius.Length > 0) s += " Radius:" + outRadius.TupleString(".3f").S;
            if (outSize.Length > 0) s += " Size:" + outSize.TupleString(".3f").S;
            if (outArea.Length > 0) s += " Area:" + outArea.ToString();
            return s;
        }

        /// <summary>清除上次结果</summary>
        public virtual void Reset()
        {
            IsSuccess = false;
            // New empty objects are assigned rather than the old ones being emptied, so a tool
            // that kept a reference to an old result still sees the old value.
            outRow = new HTuple(); outColumn = new HTuple(); outRow2 = new HTuple(); outColumn2 = new HTuple();
            outAngle = new HTuple(); outCenterRow = new HTuple(); outCenterColumn = new HTuple();
            outRadius = new HTuple(); outSize = new HTuple(); outArea = new HTuple();
            outLine = new HObject(); outImage = new HObject(); outRegion = new HObject();
        }

        #region 工具共用
        /// <summary>同流程中的工具</summary>
        protected VisionTool Tool(string name)
        {
            return temp?.FirstOrDefault(t => t.toolname == name);
        }

        /// <summary>所给工具都存在且成功</summary>
        protected static bool Ok(params VisionTool[] tools)
        {
            // Example: Ok(a, null) is false, while Ok() with no tools is true, because All over an
            // empty array is true.
            return tools.All(t => t != null && t.IsSuccess);
        }

        /// <summary>输入图像：前面最近一个有 outImage 的工具</summary>
        protected HObject InputImage()
        {
            var list = temp;
            // If this tool is not in the list, i is -1 and the backward loop below does not run.
            int i = list == null ? -1 : list.IndexOf(this);
            for (int k = i - 1; k >= 0; k--)
                if (list[k].outImage != null && list[k].outImage.CountObj() > 0) return list[k].outImage;
            return null;
        }

        /// <summary>输入图像限制到 ROI 工具的区域（名称为空时整幅）</summary>
        protected HObject InputImage(string roiToolName)
        {
            HObject image = InputImage();
            if (image == null || string.IsNullOrEmpty(roiToolName)) return image;
            VisionTool roiTool = Tool(roiToolName);
            // A named ROI tool that cannot be found gives null, which is the same result as having
            // no input image.
            if (roiTool == null) return null;
            // The new domain is the old one intersected with the ROI tool's outRegion, so an ROI
            // tool with an empty outRegion leaves an empty domain.
            HOperatorSet.ReduceDomain(image, roiTool.outRegion, out HObject reduced);
            return reduced;
        }

        /// <summary>点结果</summary>
        protected void SetPoint(HTuple row, HTuple column)
        {
            outRow = row; outColumn = column; outCenterRow = row; outCenterColumn = column;
        }

        /// <summary>线段结果：两端、中点、角度、XLD</summary>
        protected void SetLine(double row1, double column1, double row2, double column2)
        {
            outRow = row1; outColumn = column1; outRow2 = row2; outColumn2 = column2;
            // Example: (10,20) to (30,60) gives center (20,40).
            outCenterRow = (row1 + row2) / 2; outCenterColumn = (column1 + column2) / 2;
            // angle_lx measures from the horizontal axis with rows pointing down, so the same line
            // gives about -0.4636 rad, which is atan2(-20, 40).
            HOperatorSet.AngleLx(row1, column1, row2, column2, out outAngle);
            HOperatorSet.GenContourPolygonXld(out outLine, new HTuple(row1, row2), new HTuple(column1, column2));
        }
        #endregion
    }
}
