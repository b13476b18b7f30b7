/*
 * Two image acquisition tools. The HALCON tool opens a framegrabber from its interface, camera
 * type and device, keeps the handle open between runs, and reopens it only when those settings
 * change. The other tool asks the shared device manager for an image by camera name. Both set
 * IsSuccess from whether an image object came back, and both draw that image before the base
 * display.
 */
using AutoMachineBLL;
using HalconDotNet;

namespace AutoMachineModel
{
    /// <summary>
    /// Halcon采集：由采集接口参数打开取像设备并取一张图
    /// </summary>
    public class CtrlHalconGrabTool : VisionTool
    {
        /// <summary>采集接口（File 接口：CameraType 为图片文件或文件夹）</summary>
        public string InterfaceName = "File";
        public string CameraType = "default";
        public string Device = "default";

        /// <summary>
        /// The handle stays open between runs, and acqParam records the settings it was opened
        /// with.
        /// </summary>
        private HTuple acqHandle;
        /// <summary>打开设备时的接口参数</summary>
        private string acqParam;

        public override void Method()
        {
            // Joining the three settings into one key means a change to any of them closes and
            // reopens the device.
            string param = InterfaceName + "|" + CameraType + "|" + Device;
            if (acqHandle != null && param != acqParam)
            {
                HOperatorSet.CloseFramegrabber(acqHandle);
                acqHandle = null;
            }
            if (acqHandle == null)
            {
                // Size, colour and port arguments stay at their defaults; only the interface,
                // camera type and device vary.
                HOperatorSet.OpenFramegrabber(InterfaceName, 1, 1, 0, 0, 0, 0, "default", -1, "default", -1, "false",
                    CameraType, Device, 0, -1, out acqHandle);
                acqParam = param;
            }
            HOperatorSet.GrabImage(out outImage, acqHandle);
            IsSuccess = outImage.CountObj() > 0;
        }

        public override void Dispresult()
        {
            if (IsSuccess) hwim1?.DispImage(outImage);
            base.Dispresult();
        }
    }

    /// <summary>
    /// 采集：从相机设备按相机名取图
    /// </summary>
    public class CtrlGrabTool : VisionTool
    {
        public string CameraName = "";

        public override void Method()
        {
            // A null from the device manager becomes an empty object, so CountObj still runs and
            // reports failure.
            outImage = DeviceManager.Instance.DeviceCamera.GrabImage(CameraName) ?? new HObject();
            IsSuccess = outImage.CountObj() > 0;
        }

        public override void Dispresult()
        {
            if (IsSuccess) hwim1?.DispImage(outImage);
            base.Dispresult();
        }
    }
}
