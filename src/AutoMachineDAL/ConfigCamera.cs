/*
 * Camera list read by ConfigManager from Config/ConfigCamera.xml; with no file the list starts
 * empty.
 */
using System.Collections.Generic;
using AutoMachineModel;

namespace AutoMachineDAL
{
    /// <summary>
    /// 相机配置
    /// </summary>
    public class ConfigCamera
    {
        public List<CameraItem> CameraItems { get; set; } = new List<CameraItem>();
    }
}
