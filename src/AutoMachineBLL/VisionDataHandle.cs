/*
 * Manages the vision jobs held in ConfigManager's ConfigVision. It lists jobs in a ListBox, adds
 * and deletes them together with their folders under AppPath/Vision, and selects the current job.
 * It also binds windows and text boxes to jobs and adds tools to the current job. Changes go
 * straight into the shared configuration and are persisted only by SaveVisionJob. AddVisionTool
 * needs a current job set by AddVisionJob or SelectCurrentJob, because AddTool copies that job's
 * name, window and text box into each tool.
 */
using AutoMachineDAL;
using AutoMachineModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace AutoMachineBLL
{
    /// <summary>
    /// 视觉业务类
    /// </summary>
    public class VisionDataHandle
    {
        #region 构造函数
        private VisionDataHandle()
        {
        }
        #endregion

        #region 一、与全局属性字段定义
        /// <summary>
        /// 实例化当前类的静态方法
        /// </summary>
        public static VisionDataHandle Instance { get; } = new VisionDataHandle();

        /// <summary>
        /// 获取视觉配置对象
        /// </summary>
        public ConfigVision Config
        {
            // Reads and replaces ConfigManager's vision configuration directly; this class keeps
            // no copy.
            get { return ConfigManager.Instance.ConfigVision; }
            set { ConfigManager.Instance.ConfigVision = value; }
        }

        #endregion
        /// <summary>
        /// 刷新流程列表
        /// </summary>
        /// <param name="listBox"></param>
        public void RefreshJobList(ListBox listBox)
        {
            // The box is cleared first, so a null Config leaves it empty.
            listBox.Items.Clear();

            if (Config != null)
            {
                foreach (var job in Config.VisionJobs)
                {
                    // Names go in list order, so a ListBox index matches the VisionJobs index.
                    listBox.Items.Add(job.JobName);
                }
            }
        }

        /// <summary>
        /// 在列表中选择新建流程名称的重复性检测
        /// </summary>
        public bool CheckForDuplication(string JobName)
        {
            // An exact, case-sensitive comparison; true means the name is already taken.
            var nums = Config.VisionJobs.Where(item => item.JobName == JobName);
            if (nums.Count() > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 列表中添加流程，创建文件夹并保存
        /// </summary>
        public void AddVisionJob(string JobName)
        {
            // A duplicate name is ignored silently: no folder, no job and no save.
            if (!CheckForDuplication(JobName))
            {
                // The folder AppPath/Vision/<name> is created before the job joins the list.
                FolderHelper.CreateDirectory(FolderHelper.AppPath + "/Vision/" + JobName);
                VisionJob visionJob = new VisionJob();
                visionJob.JobName = JobName;
                Config.VisionJobs.Add(visionJob);
                // The new job becomes current, so the next tools added go into it.
                Config.CurrentVisionJob = visionJob;
                // Saves the whole vision configuration, not just this job.
                SaveVisionJob();
            }
        }

        /// <summary>
        /// 删除列表流程，删除对应的文件夹
        /// </summary>
        /// <param name="JobName"></param>
        public void DeleteVisionJob(string JobName)
        {
            if (GetVisionJobByName(JobName) != null)
            {
                // Remove takes the first job with this name, the same one the lookup returns.
                Config.VisionJobs.Remove(GetVisionJobByName(JobName));
                // The folder is deleted after the job leaves the list; the save then persists the
                // shorter list.
                FolderHelper.DeleteDirectory(FolderHelper.AppPath + "/Vision/" + JobName);
                SaveVisionJob();
            }

        }

        /// <summary>
        /// 根据流程名称字段返回对应流程数据类型
        /// </summary>
        public VisionJob GetVisionJobByName(string JobName)
        {
            try
            {
                // A linear scan that returns the first exact match, or null when there is none.
                for (int i = 0; i < Config.VisionJobs.Count; i++)
                {
                    if (Config.VisionJobs[i].JobName == JobName)
                    {
                        return Config.VisionJobs[i];
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                // Any exception, for example from a null Config, is logged and reported as null,
                // like a miss.
                LogHelper.WriteErrorLog(ex);
                return null;
            }
        }

        /// <summary>
        /// 对应名称的选中
        /// </summary>
        public bool SelectCurrentJob(string JobName, ViewWindow.HalconWind hwim)
        {
            try
            {
                // A name with no match sets the current job to null, so a failed selection also
                // clears the previous one.
                Config.CurrentVisionJob = GetVisionJobByName(JobName);
                if (Config.CurrentVisionJob != null)
                {
                    // BindingHwim first reassigns every job's window from DisplayWindow. The
                    // selected job's hwim is then replaced by the given window, while its tools
                    // keep the window BindingHwim gave them.
                    BindingHwim();
                    Config.CurrentVisionJob.hwim = hwim;
                    return true;
                }
                else return false;
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Gives each job one of the four runtime windows by DisplayWindow and copies that window
        /// into all of the job's tools.
        /// </summary>
        public void BindingHwim()
        {
            foreach (VisionJob visionJob in ConfigManager.Instance.ConfigVision.VisionJobs)
            {
                switch (visionJob.DisplayWindow)
                {
                    // DisplayWindow 0 to 3 selects RunTimeWind1 to RunTimeWind4. Any other value
                    // leaves the job's hwim unchanged, and its tools still copy it.
                    case 0:
                        visionJob.hwim = UiModel.Instance.RunTimeWind1;
                        break;
                    case 1:
                        visionJob.hwim = UiModel.Instance.RunTimeWind2;
                        break;
                    case 2:
                        visionJob.hwim = UiModel.Instance.RunTimeWind3;
                        break;
                    case 3:
                        visionJob.hwim = UiModel.Instance.RunTimeWind4;
                        break;
                    default:
                        break;
                }
                foreach (var item in visionJob.ToolList)
                {
                    item.hwim1 = visionJob.hwim;
                }
            }
        }
        /// <summary>
        /// Uses the same DisplayWindow mapping as BindingHwim, but for TxtBox1 to TxtBox4, copied
        /// into each tool's txtbox.
        /// </summary>
        public void BindingTextbox()
        {
            foreach (VisionJob visionJob in ConfigManager.Instance.ConfigVision.VisionJobs)
            {
                switch (visionJob.DisplayWindow)
                {
                    case 0:
                        visionJob.textBox = UiModel.Instance.TxtBox1;
                        break;
                    case 1:
                        visionJob.textBox = UiModel.Instance.TxtBox2;
                        break;
                    case 2:
                        visionJob.textBox = UiModel.Instance.TxtBox3;
                        break;
                    case 3:
                        visionJob.textBox = UiModel.Instance.TxtBox4;
                        break;
                    default:
                        break;
                }
                foreach (var item in visionJob.ToolList)
                {
                    item.txtbox = visionJob.textBox;
                }
            }
        }
        /// <summary>
        /// 为当前流程添加对应的工具
        /// </summary>
        /// <param name="tooltype"></param>
        /// <param name="toolname"></param>
        /// <param name="flowLayoutPanel"></param>
        public VisionTool AddVisionTool(string tooltype, string toolname, FlowLayoutPanel flowLayoutPanel)
        {
            // Without a current job nothing is created; the user is told, and null is returned.
            if (Config.CurrentVisionJob == null)
            {
                MessageBox.Show("请先选中一个流程");
                return null;
            }
            // For an unknown tooltype this plain VisionTool is returned: not null, not initialised
            // and not added to any job.
            VisionTool NewTool = new VisionTool();

            //获根据工具类型获取工具对象、添加工具对象到视觉工具管理列表，设置工具UI界面、参数初始化、加载、加入控件管理列表并显示
            switch (tooltype)
            {
                // Each case creates the matching tool subclass and passes it to AddTool; tooltype
                // must equal the case label exactly.
                case "Halcon采集":
                    NewTool = new CtrlHalconGrabTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                case "采集":
                    NewTool = new CtrlGrabTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                case "形状匹配":
                    NewTool = new CtrlShapeModelTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                case "旋转镜像":
                    NewTool = new CtrlRotate_MirrorTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                case "圆形卡尺":
                    NewTool = new CtrlFitCircleTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                case "直线卡尺":
                    NewTool = new CtrlFitLineTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                case "两线关系":
                    NewTool = new CtrlTwoLineRelationTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                case "两点连线":
                    NewTool = new CtrlLineFromTwoPointsTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                case "一维码":
                    NewTool = new CtrlBarCodeTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                case "二维码":
                    NewTool = new CtrlDataCodeTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                case "边缘增强":
                    NewTool = new CtrlEmphasizeTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                case "局部光照增强":
                    NewTool = new CtrlilluminateTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                case "RGB转灰度":
                    NewTool = new CtrlRGBtoGrayTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                case "上相机（手眼一体）":
                    NewTool = new CtrlEyeInHandUpCameraTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                case "判断OKNG":
                    NewTool = new CtrlJudgeOKNGTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                case "下相机":
                    NewTool = new CtrlEyeToHandDownCameraTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                case "像素转世界":
                    NewTool = new CtrlPixelToWorldTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                case "九点标定":
                    NewTool = new CtrlNinePointCalibrationTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                case "Roi":
                    NewTool = new CtrlRoiTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                case "获取直线中心点":
                    NewTool = new CtrlGetLineCenterTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                case "LoadRegion":
                    NewTool = new CtrlLoadRegionTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                case "二值化":
                    NewTool = new CtrlThresholdTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                case "输出矩阵":
                    NewTool = new CtrlOutPutHomMat2DTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                case "6条边求中心点":
                    NewTool = new CtrlTweeterM150CenterTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                case "OPT":
                    NewTool = new CtrlOPTLightControlTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                case "共线联合":
                    NewTool = new CtrlTwoLineUnionTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                case "求中角线":
                    NewTool = new CtrlTwoLineMiddleCornerLineTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                case "灰度腐蚀":
                    NewTool = new CtrlGrayErosionRectTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                case "圆和直线的交点":
                    NewTool = new CtrlLineCircleIntersectionTool();
                    AddTool(NewTool, toolname, flowLayoutPanel);
                    break;
                default:
                    break;
            }
            return NewTool;
        }

        /// <summary>
        /// 添加工具
        /// </summary>
        /// <param name="newTool"></param>
        /// <param name="toolname"></param>
        /// <param name="flowLayoutPanel"></param>
        private void AddTool(VisionTool newTool, string toolname, FlowLayoutPanel flowLayoutPanel)
        {
            // The job name, window, text box and panel are set before Init and Afterdraw run.
            newTool.JobName = Config.CurrentVisionJob.JobName;
            newTool.toolname = toolname;
            newTool.hwim1 = Config.CurrentVisionJob.hwim;
            // A job without a text box falls back to TxtBox1.
            newTool.txtbox = Config.CurrentVisionJob.textBox ?? UiModel.Instance.TxtBox1;
            newTool.pannel = flowLayoutPanel;
            newTool.Init();
            newTool.Afterdraw();
            // The tool joins the job's list before temp is set, so temp includes the tool itself.
            Config.CurrentVisionJob.ToolList.Add(newTool);
            newTool.temp = Config.CurrentVisionJob.ToolList;
            // The tool's con1 control goes into the panel last, after the tool is registered in
            // the job.
            flowLayoutPanel.Controls.Add(newTool.con1);
        }
        /// <summary>
        /// 保存列表所有流程
        /// </summary>
        public void SaveVisionJob()
        {
            // Persists the entire vision configuration; every add and delete above ends here.
            Config.Save();
        }
    }
}
