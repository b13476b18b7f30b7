/*
 * Image preprocessing tools. Each takes the current input image, applies one HALCON operator, and
 * puts the result in outImage. Each fails without output when InputImage returns null.
 */
using HalconDotNet;

namespace AutoMachineModel
{
    /// <summary>
    /// 旋转镜像：图像绕中心逆时针旋转 Angle 度，再按 MirrorMode（row 上下 / column 左右，空为不镜像）镜像
    /// </summary>
    public class CtrlRotate_MirrorTool : VisionTool
    {
        public double Angle = 0;
        public string MirrorMode = "";

        public override void Method()
        {
            HObject image = InputImage();
            IsSuccess = image != null;
            if (!IsSuccess) return;
            // An angle of 0 skips rotation entirely, so an unchanged image does not go through
            // bilinear resampling.
            if (Angle != 0) HOperatorSet.RotateImage(image, out image, Angle, "bilinear");
            // Rotation always runs before mirroring when both are set.
            if (MirrorMode != "") HOperatorSet.MirrorImage(image, out image, MirrorMode);
            // With Angle 0 and no mirror mode, the input object itself becomes the output.
            outImage = image;
        }
    }

    /// <summary>
    /// 边缘增强（emphasize）
    /// </summary>
    public class CtrlEmphasizeTool : VisionTool
    {
        /// <summary>
        /// The mask size sets how coarse the sharpened detail is, and Factor scales the added
        /// contrast, 1 by default.
        /// </summary>
        public int MaskWidth = 7, MaskHeight = 7;
        public double Factor = 1;

        public override void Method()
        {
            HObject image = InputImage();
            IsSuccess = image != null;
            if (IsSuccess) HOperatorSet.Emphasize(image, out outImage, MaskWidth, MaskHeight, Factor);
        }
    }

    /// <summary>
    /// 局部光照增强（illuminate）
    /// </summary>
    public class CtrlilluminateTool : VisionTool
    {
        /// <summary>
        /// Large 101-pixel masks estimate the slowly varying brightness that illuminate evens out,
        /// and Factor 0.7 sets the strength.
        /// </summary>
        public int MaskWidth = 101, MaskHeight = 101;
        public double Factor = 0.7;

        public override void Method()
        {
            HObject image = InputImage();
            IsSuccess = image != null;
            if (IsSuccess) HOperatorSet.Illuminate(image, out outImage, MaskWidth, MaskHeight, Factor);
        }
    }

    /// <summary>
    /// RGB转灰度
    /// </summary>
    public class CtrlRGBtoGrayTool : VisionTool
    {
        public override void Method()
        {
            HObject image = InputImage();
            IsSuccess = image != null;
            if (IsSuccess) HOperatorSet.Rgb1ToGray(image, out outImage);
        }
    }

    /// <summary>
    /// 灰度腐蚀（矩形掩模内取最小灰度）
    /// </summary>
    public class CtrlGrayErosionRectTool : VisionTool
    {
        /// <summary>
        /// Height is passed before width, matching the operator's argument order.
        /// </summary>
        public int MaskHeight = 5, MaskWidth = 5;

        public override void Method()
        {
            HObject image = InputImage();
            IsSuccess = image != null;
            if (IsSuccess) HOperatorSet.GrayErosionRect(image, out outImage, MaskHeight, MaskWidth);
        }
    }
}
