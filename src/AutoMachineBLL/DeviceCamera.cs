/*
 * Opens a HALCON frame grabber for each active camera item, keeps the handles by camera name,
 * grabs single images on request and closes all handles on release. DoInit must run before
 * GrabImage. A camera that failed to open has no handle, so GrabImage returns null for it just as
 * it does for an unknown name.
 */
using System;
using System.Collections.Generic;
using AutoMachineDAL;
using HalconDotNet;

namespace AutoMachineBLL
{
    /// <summary>
    /// 相机（HALCON 采集接口）
    /// </summary>
    public class DeviceCamera : Device
    {
        private ConfigCamera Config { get; set; }
        /// <summary>相机名 -> 采集句柄</summary>
        private readonly Dictionary<string, HTuple> handles = new Dictionary<string, HTuple>();

        public DeviceCamera(ConfigCamera config)
        {
            Config = config;
        }

        /// <summary>
        /// 打开每个启用的相机
        /// </summary>
        public override void DoInit()
        {
            foreach (var item in Config.CameraItems)
            {
                if (!item.IsActive) continue;
                // A failure to open one camera is logged and the loop goes on, so the other
                // cameras still open.
                try
                {
                    HOperatorSet.OpenFramegrabber(item.InterfaceName, 1, 1, 0, 0, 0, 0, "default", -1, "default", -1, "false",
                        item.CameraType, item.Device, 0, -1, out HTuple handle);
                    handles[item.CameraName] = handle;
                }
                catch (Exception ex)
                {
                    LogHelper.WriteErrorLog(ex);
                }
            }
        }
        public override void DoStart() { }
        public override void DoStop() { }
        public override void DoRelease()
        {
            // Each close is tried on its own, so one failing handle does not stop the rest from
            // closing; the map is cleared afterwards even if some closes failed.
            foreach (var handle in handles.Values)
            {
                try
                {
                    HOperatorSet.CloseFramegrabber(handle);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteErrorLog(ex);
                }
            }
            handles.Clear();
        }

        /// <summary>
        /// 采集一张图像，未知相机返回 null
        /// </summary>
        public HObject GrabImage(string cameraName)
        {
            if (!handles.TryGetValue(cameraName, out var handle)) return null;
            // Errors from the grab itself are not caught here and reach the caller.
            HOperatorSet.GrabImage(out HObject image, handle);
            return image;
        }

        public override string DeviceType
        {
            get { return "DeviceCamera"; }
        }
        public override string ToString()
        {
            return DeviceType;
        }
    }
}
