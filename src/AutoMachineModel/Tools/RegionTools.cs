/*
 * Region tools: threshold segmentation, a fixed rectangle ROI, loading a region from file, and 1D
 * and 2D code reading. Threshold and the code readers take their image through InputImage with
 * RoiToolName, so another tool's region can limit where they look. The code readers create their
 * HALCON model on the first run and reuse it afterwards. Their decoded text is set only on a
 * successful read and is cleared by Reset.
 */
using System.IO;
using System.Xml.Serialization;
using AutoMachineDAL;
using HalconDotNet;

namespace AutoMachineModel
{
    /// <summary>
    /// 二值化：RoiToolName 区域内（空为整幅）灰度在 MinGray..MaxGray 的区域，面积在 MinArea..MaxArea 为成功
    /// </summary>
    public class CtrlThresholdTool : VisionTool
    {
        public string RoiToolName = "";
        public double MinGray = 0, MaxGray = 128;
        public double MinArea = 0, MaxArea = 999999999;

        public override void Method()
        {
            HObject image = InputImage(RoiToolName);
            IsSuccess = false;
            if (image == null) return;
            // Produces one region, which may be empty, holding every pixel within the gray range.
            HOperatorSet.Threshold(image, out outRegion, MinGray, MaxGray);
            // Area of the whole region; an empty region gives 0, and with MinArea 100 an area of
            // 80 fails.
            HOperatorSet.AreaCenter(outRegion, out outArea, out _, out _);
            IsSuccess = outArea.D >= MinArea && outArea.D <= MaxArea;
        }
    }

    /// <summary>
    /// Roi：矩形区域
    /// </summary>
    public class CtrlRoiTool : VisionTool
    {
        public double Row1 = 0, Column1 = 0, Row2 = 100, Column2 = 100;

        public override void Method()
        {
            // Needs no image, so it always succeeds.
            HOperatorSet.GenRectangle1(out outRegion, Row1, Column1, Row2, Column2);
            IsSuccess = true;
        }
    }

    /// <summary>
    /// LoadRegion：读区域文件（WriteRegion 写的文本），相对路径在 Vision/流程名/ 下
    /// </summary>
    public class CtrlLoadRegionTool : VisionTool
    {
        public string FileName = "";

        public override void Method()
        {
            // Unlike the matrix loader, relative names resolve inside this job's folder under
            // Vision.
            string file = Path.IsPathRooted(FileName) ? FileName : Path.Combine(FolderHelper.AppPath, "Vision", JobName, FileName);
            IsSuccess = File.Exists(file);
            // When the file is missing, nothing is read and only failure is marked.
            if (IsSuccess) HOperatorSet.ReadRegion(out outRegion, file);
        }
    }

    /// <summary>
    /// 一维码：RoiToolName 区域内读条码，outString 为内容，outRegion 为条码区域
    /// </summary>
    public class CtrlBarCodeTool : VisionTool
    {
        public string RoiToolName = "";
        /// <summary>码制，auto 为任意一维码</summary>
        public string CodeType = "auto";

        [XmlIgnore] public string outString = "";
        private HTuple barCodeHandle;

        public override void Method()
        {
            HObject image = InputImage(RoiToolName);
            IsSuccess = false;
            if (image == null) return;
            // The bar code model is created once and kept for later runs.
            if (barCodeHandle == null) HOperatorSet.CreateBarCodeModel(new HTuple(), new HTuple(), out barCodeHandle);
            // Every decoded symbol is returned, but only the first string is kept.
            HOperatorSet.FindBarCode(image, out outRegion, barCodeHandle, CodeType, out HTuple decoded);
            if (decoded.Length == 0) return;
            outString = decoded[0].S;
            IsSuccess = true;
        }

        public override void Reset() { base.Reset(); outString = ""; }

        protected override string ResultText() { return base.ResultText() + " " + outString; }
    }

    /// <summary>
    /// 二维码：RoiToolName 区域内读二维码，outString 为内容，outRegion 为码的区域，outRow/outColumn 为其中心
    /// </summary>
    public class CtrlDataCodeTool : VisionTool
    {
        public string RoiToolName = "";
        /// <summary>QR Code / Data Matrix ECC 200</summary>
        public string SymbolType = "QR Code";

        [XmlIgnore] public string outString = "";
        private HTuple dataCodeHandle;

        public override void Method()
        {
            HObject image = InputImage(RoiToolName);
            IsSuccess = false;
            if (image == null) return;
            // SymbolType is read only when the model is first created.
            if (dataCodeHandle == null) HOperatorSet.CreateDataCode2dModel(SymbolType, new HTuple(), new HTuple(), out dataCodeHandle);
            HOperatorSet.FindDataCode2d(image, out HObject symbolXlds, dataCodeHandle, new HTuple(), new HTuple(), out _, out HTuple decoded);
            if (decoded.Length == 0) return;
            outString = decoded[0].S;
            // The symbol's XLD outline is filled into a region, so its area centre gives outRow
            // and outColumn.
            HOperatorSet.GenRegionContourXld(symbolXlds, out outRegion, "filled");
            HOperatorSet.AreaCenter(outRegion, out _, out HTuple row, out HTuple col);
            SetPoint(row, col);
            IsSuccess = true;
        }

        public override void Reset() { base.Reset(); outString = ""; }

        protected override string ResultText() { return base.ResultText() + " " + outString; }
    }
}
