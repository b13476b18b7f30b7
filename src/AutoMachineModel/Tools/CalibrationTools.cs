/*
 * Vision tools for calibration. The nine-point tool fits a 2D affine matrix from paired pixel and
 * world points and saves it, and a second tool reloads a saved matrix. The pixel-to-world tool
 * applies either matrix to the point outputs of another tool. The eye-in-hand and eye-to-hand
 * variants run that transform first, then shift the result by the robot's offset or subtract a
 * taught reference. The conversion tools read HomMat2D and point outputs from the tools named in
 * their fields, so those tools need results in place before the conversion runs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AutoMachineDAL;
using HalconDotNet;

namespace AutoMachineModel
{
    /// <summary>
    /// 九点标定：像素点 (PixelRows,PixelColumns) 与世界点 (WorldX,WorldY) 求最小二乘仿射矩阵 HomMat2D，
    /// 并写入 Vision/流程名/工具名.tup
    /// </summary>
    public class CtrlNinePointCalibrationTool : VisionTool
    {
        public List<double> PixelRows = new List<double>(), PixelColumns = new List<double>();
        public List<double> WorldX = new List<double>(), WorldY = new List<double>();
        /// <summary>标定结果</summary>
        public List<double> HomMat2D = new List<double>();

        public override void Method()
        {
            int n = PixelRows.Count;
            // Needs at least three point pairs, with all four lists the same length; for example,
            // 9 rows with 8 world X values fails before HALCON is called.
            IsSuccess = n >= 3 && PixelColumns.Count == n && WorldX.Count == n && WorldY.Count == n;
            if (!IsSuccess) return;
            // Solves the least-squares affine transform from (row, column) to (x, y); the 6-value
            // result is copied into HomMat2D, where the conversion tools read it.
            HOperatorSet.VectorToHomMat2d(new HTuple(PixelRows.ToArray()), new HTuple(PixelColumns.ToArray()), new HTuple(WorldX.ToArray()), new HTuple(WorldY.ToArray()), out HTuple homMat2D);
            HomMat2D = homMat2D.ToDArr().ToList();
            // The matrix is saved as Vision/<JobName>/<toolname>.tup; CreateDirectory does nothing
            // if the folder already exists.
            string dir = Path.Combine(FolderHelper.AppPath, "Vision", JobName);
            Directory.CreateDirectory(dir);
            HOperatorSet.WriteTuple(homMat2D, Path.Combine(dir, toolname + ".tup"));
        }
    }

    /// <summary>
    /// 输出矩阵：读标定矩阵文件（相对 Vision 文件夹，如 "标定/九点标定.tup"）输出 HomMat2D
    /// </summary>
    public class CtrlOutPutHomMat2DTool : VisionTool
    {
        public string FileName = "";
        public List<double> HomMat2D = new List<double>();

        public override void Method()
        {
            // Relative names resolve under Vision without the job folder, whereas the nine-point
            // tool saves inside the job folder, so a saved matrix is referenced by job folder plus
            // file name.
            string file = Path.IsPathRooted(FileName) ? FileName : Path.Combine(FolderHelper.AppPath, "Vision", FileName);
            IsSuccess = File.Exists(file);
            if (!IsSuccess) return;
            HOperatorSet.ReadTuple(file, out HTuple homMat2D);
            HomMat2D = homMat2D.ToDArr().ToList();
            // A tuple of any other length marks failure, although HomMat2D still holds what was
            // read.
            IsSuccess = HomMat2D.Count == 6;
        }
    }

    /// <summary>
    /// 像素转世界：PointToolName 的点经 CalibToolName（九点标定或输出矩阵）的矩阵变换，outRow/outColumn 为世界 X/Y
    /// </summary>
    public class CtrlPixelToWorldTool : VisionTool
    {
        public string CalibToolName = "", PointToolName = "";

        public override void Method()
        {
            VisionTool calib = Tool(CalibToolName), point = Tool(PointToolName);
            // Either calibration tool type supplies the matrix; any other type, or no tool at all,
            // gives null and the run fails.
            List<double> homMat2D = (calib as CtrlNinePointCalibrationTool)?.HomMat2D ?? (calib as CtrlOutPutHomMat2DTool)?.HomMat2D;
            IsSuccess = Ok(point) && homMat2D != null && homMat2D.Count == 6;
            if (!IsSuccess) return;
            // Row is passed as the first coordinate and column as the second, the same order the
            // nine-point fit used, so the outputs are world X and Y.
            HOperatorSet.AffineTransPoint2d(new HTuple(homMat2D.ToArray()), point.outRow, point.outColumn, out HTuple x, out HTuple y);
            SetPoint(x, y);
            // An empty point angle is replaced by 0.0; otherwise the point's angle is passed
            // through unchanged.
            outAngle = point.outAngle.Length > 0 ? point.outAngle : new HTuple(0.0);
        }
    }

    /// <summary>
    /// 上相机（手眼一体）：相机随机械手移动，世界坐标 = 标定位置下的坐标 + (拍照位置 - 标定位置)
    /// </summary>
    public class CtrlEyeInHandUpCameraTool : CtrlPixelToWorldTool
    {
        public double RobotX, RobotY, CalibRobotX, CalibRobotY;

        public override void Method()
        {
            base.Method();
            if (!IsSuccess) return;
            // Adds the robot's offset from its calibration pose; for example, world X 10 with
            // RobotX 105 and CalibRobotX 100 gives 15.
            SetPoint(outRow + (RobotX - CalibRobotX), outColumn + (RobotY - CalibRobotY));
        }
    }

    /// <summary>
    /// 下相机：固定相机看机械手上的产品，输出相对示教位置 (RefX,RefY,RefAngle 度) 的偏差 outRow/outColumn/outAngle
    /// </summary>
    public class CtrlEyeToHandDownCameraTool : CtrlPixelToWorldTool
    {
        public double RefX, RefY, RefAngle;

        public override void Method()
        {
            base.Method();
            if (!IsSuccess) return;
            // RefAngle is in degrees while outAngle is in radians, so it is converted before
            // subtracting.
            HOperatorSet.TupleRad(RefAngle, out HTuple refPhi);
            // For example, world (52, 30) with RefX 50 and RefY 30 gives a deviation of (2, 0).
            SetPoint(outRow - RefX, outColumn - RefY);
            outAngle = outAngle - refPhi;
        }
    }
}
