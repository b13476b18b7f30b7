/*
 * Holds all vision jobs, which Save writes to Config/ConfigVision.xml; the current selection
 * exists only at runtime.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using AutoMachineModel;

namespace AutoMachineDAL
{
    /// <summary>
    /// 视觉配置：所有流程及其工具参数
    /// </summary>
    public class ConfigVision
    {
        public List<VisionJob> VisionJobs { get; set; } = new List<VisionJob>();

        /// <summary>当前选中的流程（不保存）</summary>
        [XmlIgnore]
        public VisionJob CurrentVisionJob { get; set; }

        public void Save() { ConfigManager.Save(this); }

        /// <summary>按名称取流程，没有返回 null</summary>
        public static VisionJob GetVisionJobByName(string jobName)
        {
            // Searches the singleton's list rather than an instance's, and the first job with the
            // name wins.
            return ConfigManager.Instance.ConfigVision.VisionJobs.FirstOrDefault(j => j.JobName == jobName);
        }

        /// <summary>按名称取流程中的工具，没有返回 null</summary>
        public static VisionTool GetVisionToolByName(VisionJob visionJob, string toolName)
        {
            // A null job throws NullReferenceException here rather than returning null.
            return visionJob.GetVisionToolByName(toolName);
        }
    }
}
