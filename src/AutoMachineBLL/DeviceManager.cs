/*
 * Holds one instance of each device type, built from ConfigManager settings when the singleton is
 * first created, and runs lifecycle calls across all of them. CreateDevices stores each device in
 * a typed property and also in DevicesCollection, keyed by its DeviceType string. DeviceInit,
 * DeviceStart, DeviceStop and DeviceRelease walk that collection and call the matching IDevice
 * method on every entry. Each call is caught on its own, so one device throwing is logged and the
 * others still run. The order of these calls is not enforced here, but DeviceSerial only opens
 * ports that its DoInit created, so Init must come before Start.
 */
using AutoMachineDAL;
using AutoMachineModel;
using System;
using System.Collections;
using System.Windows.Forms;

namespace AutoMachineBLL
{
    public class DeviceManager
    {
        #region -----------ATTRIBUTES & PROPERTIES-----------

        // 单例模式
        public static DeviceManager Instance { get; } = new DeviceManager();
        /// <summary>
        /// A failure while creating devices is logged, not thrown. Instance still exists but may
        /// hold only the devices created before the failure, with DevicesCollection partly filled.
        /// </summary>
        private DeviceManager()
        {
            try
            {
                CreateDevices();              
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }
        }

        // 窗体对象
        public Form Sender { get; set; }
        // 集合管理
        public SortedList DevicesCollection = new SortedList();

        //PLC对象
        public DevicePlcSiemens DevicePlcSiemens { get; set; }
        public DeviceSerial DeviceSerial { get; set; }
        public DeviceServer DeviceServer { get; set; }
        public DeviceClient DeviceClient { get; set; }
        public DeviceCamera DeviceCamera { get; set; }
        public DeviceIOBoard DeviceIOBoard { get; set; }
        #endregion

        #region -----------PUBLIC FUNC-----------
        public void DeviceInit()
        {
            // Devices are visited in ascending DeviceType order, so for example "DeviceCamera" is
            // initialized before "DeviceSerial".
            IDictionaryEnumerator readenum = DevicesCollection.GetEnumerator();

            while (readenum.MoveNext())
            {
                try
                {
                    // A value that is not an IDevice gives null from the as-cast, and the call
                    // then throws NullReferenceException, which the catch logs.
                    IDevice objDevice = readenum.Value as IDevice;
                    objDevice.Init();
                }
                catch (Exception ex)
                {
                    LogHelper.WriteErrorLog(ex);
                }
            }
        }
        public void DeviceStart()
        {
            IDictionaryEnumerator readenum = DevicesCollection.GetEnumerator();

            while (readenum.MoveNext())
            {
                try
                {
                    IDevice objDevice = readenum.Value as IDevice;
                    objDevice.Start();
                }
                catch (Exception ex)
                {
                    LogHelper.WriteErrorLog(ex);
                }
            }
        }
        public void DeviceStop()
        {
            IDictionaryEnumerator readenum = DevicesCollection.GetEnumerator();

            while (readenum.MoveNext())
            {
                try
                {
                    IDevice objDevice = readenum.Value as IDevice;
                    objDevice.Stop();
                }
                catch (Exception ex)
                {
                    LogHelper.WriteErrorLog(ex);
                }
            }
        }
        public void DeviceRelease()
        {
            IDictionaryEnumerator readenum = DevicesCollection.GetEnumerator();

            while (readenum.MoveNext())
            {
                try
                {
                    IDevice objDevice = readenum.Value as IDevice;
                    objDevice.Release();
                }
                catch (Exception ex)
                {
                    LogHelper.WriteErrorLog(ex);
                }
            }
        }
        #endregion
        /// <summary>
        /// Each device's DeviceType becomes its key. Two devices reporting the same type would make
        /// Add throw, which skips the remaining registrations; the constructor catches and logs it.
        /// </summary>
        private void CreateDevices()
        {
            DevicePlcSiemens = new DevicePlcSiemens(ConfigManager.Instance.ConfigSiemensPLC);
            DeviceSerial = new DeviceSerial(ConfigManager.Instance.ConfigSerial);
            DeviceServer = new DeviceServer(ConfigManager.Instance.ConfigServer);
            DeviceClient = new DeviceClient(ConfigManager.Instance.ConfigClient);
            DeviceCamera = new DeviceCamera(ConfigManager.Instance.ConfigCamera);
            DeviceIOBoard = new DeviceIOBoard();

            DevicesCollection.Add(this.DevicePlcSiemens.DeviceType, this.DevicePlcSiemens);
            DevicesCollection.Add(this.DeviceSerial.DeviceType, this.DeviceSerial);
            DevicesCollection.Add(this.DeviceServer.DeviceType, this.DeviceServer);
            DevicesCollection.Add(this.DeviceClient.DeviceType, this.DeviceClient);
            DevicesCollection.Add(this.DeviceCamera.DeviceType, this.DeviceCamera);
            DevicesCollection.Add(this.DeviceIOBoard.DeviceType, this.DeviceIOBoard);
        }
    }
}
