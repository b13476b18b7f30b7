/*
 * Connects and prepares one hardware card chosen by the caller, and reports the outcome as an
 * integer code. Download looks up the card's configuration and stops at once if the card is
 * unusable. It then follows a sequence that depends on the card's name. For the download card
 * named ECT, it connects, clears and saves the rewrite flag, optionally checks the version, and
 * downloads configuration either directly or from the configured parameter file. For the laser
 * card named JD, it creates the card on first use, opens it, checks the model and applies the
 * configuration file.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using AutoMachineDAL;
using AutoMachineModel;
namespace AutoMachineBLL
{
    /// <summary>
    /// 加载下载DLL连接和设置方法 执行这个类
    /// </summary>
    public class DownLoadDLL
    { 

        /// <summary>
        /// A single shared instance is created eagerly, and the private constructor keeps callers
        /// on Instance.
        /// </summary>
        private static DownLoadDLL m_instance = new DownLoadDLL();
        public static DownLoadDLL Instance { get { return m_instance; } }
   
        private DownLoadDLL()
        {

        }
        #region
        /// <summary>
        /// 加载动态链接库下载DLL方法
        /// </summary>
        /// <returns></returns>
        public int Download(dynamic CD)
        {
            
            try
            {
                CardModel A = ConfigManager.Instance.ConfigDLL.GetCard(CD);
                // An unusable card yields 0, the same code an exception produces, so the caller
                // cannot tell the two apart.
                if (!A.IsUsable) return 0;
                if (CD == CardType.DownLoadCard)
                {
                    // For the download card, ECP needs no steps and counts as success (1); a name
                    // other than ECP or ECT falls through to the final return 1.
                    if (A.Name == "ECP")
                    {
                        return 1;
                    }
                    if (A.Name == "ECT")
                    {
                        // ECT result codes are: 2 connect failed, 3 version check failed, 4 direct
                        // download failed, 5 file download failed, 1 success.
                        int res = CardHandle.DownLoadCard.Connect();
                        if (res != 0) return 2;
                        {
                            // The rewrite flag is cleared and persisted right after a successful
                            // connect, before the version check or download, so it stays cleared
                            // even when a later step fails.
                            A.IsReWriteParam = false;
                            ConfigManager.Instance.ConfigSave.Save();
                            if (ConfigManager.Instance.ConfigDownLoad.IsCheckVersion)
                            {
                                res = CardHandle.DownLoadCard.CheckVersion();
                                if (res != 0) return 3;
                            }
                            if (ConfigManager.Instance.ConfigDownLoad.IsDirectDownLoad)
                            {
                                res = CardHandle.DownLoadCard.DirectDownLoadConfig();
                                if (res == 0) return 1;
                                return 4;
                            }
                            else
                            {
                                res = CardHandle.DownLoadCard.DownLoadConfig(AutoMachineDAL.ConfigManager.Instance.ConfigDownLoad.DownParamFile);
                                if (res == 0)
                                {
                                    return 1;
                                }
                                else
                                {
                                    return 5;
                                }
                            }
                        }

                    }
                }
                else if (CD == CardType.LaserCard)
                {
                    if (A.Name == "JD")
                    {
                        if (CardHandle.LaserCard == null)
                            CardHandle.LaserCard = new JDCard();
                        // The laser card treats 1 as success, unlike the download card's 0. Here 0
                        // means open failed, 2 means the model does not match the configured laser
                        // model, and 3 means the configuration file was rejected.
                        int res = CardHandle.LaserCard.OpenLaser();
                        if (res == 1)
                        {
                            if (CardHandle.LaserCard.CheckLaserModel(ConfigManager.Instance.ConfigDLL.LaserModel) == 1)
                            {
                                res = CardHandle.LaserCard.ConfigLaser(ConfigManager.Instance.ConfigDLL.LaserConfigFile);
                                if (res == 1)
                                {
                                    return 1;
                                }
                                else return 3;
                            }
                            return 2;
                        }
                        return 0;
                    }
                }
                // Card types or names without a branch above are reported as success.
                return 1;
            }
            catch(Exception ex)
            {
                // Any exception is logged and reported as 0.
                LogHelper.WriteErrorLog(ex);
                return 0;
            }
        }
        #endregion
    }
}
