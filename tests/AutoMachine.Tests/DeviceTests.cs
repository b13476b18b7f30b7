/*
 * Drives the device layer through DeviceManager and the handle singletons: the IO card input
 * thread, TCP server and client, a folder-backed camera, serial receive, a Siemens PLC, and the
 * download and laser cards. On the simulated IOC0640 card an output reads 0 while on and 1 while
 * off. Tests wait for effects with Wait, which polls instead of sleeping for a fixed time. Vision
 * jobs made by NewJob start with a null thread, so a thread turning non-null proves a run was
 * started. Each test restores in finally the configuration lists, delegates and card settings it
 * changed, because the singletons live for the whole test process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AutoMachineBLL;
using AutoMachineDAL;
using AutoMachineModel;
using csIOC0640;
using Xunit;

namespace AutoMachine.Tests
{
    /// <summary>设备与通讯：IO卡、相机、TCP、串口接收、西门子PLC、下载卡/激光卡</summary>
    public class DeviceTests
    {
        /// <summary>
        /// Polls done about every millisecond and returns false once ms milliseconds pass without
        /// success. Some callers assert the result, while cleanup steps ignore it.
        /// </summary>
        private static bool Wait(Func<bool> done, int ms = 3000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (!done())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(1);
            }
            return true;
        }

        private static int FreePort()
        {
            // Binding port 0 lets the OS choose a free loopback port. The listener is stopped
            // again so the code under test can bind that port.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static VisionJob NewJob(string name)
        {
            VisionDataHandle.Instance.AddVisionJob(name);
            var job = VisionDataHandle.Instance.GetVisionJobByName(name);
            // The thread is cleared so that a later non-null thread shows this job was started
            // during the test.
            job.thread = null;
            return job;
        }

        // IO 输入线程每个进程只开一个（主界面启动时也会开，见 StartTests），并等它读完初始输入
        private static void EnsureIoThread()
        {
            // The flag is shared with StartTests, so only one input thread runs however the tests
            // are ordered.
            if (StartTests.IoThreadStarted) return;
            StartTests.IoThreadStarted = true;
            // InPut[5] is preset to true, so its return to false shows the thread has made its
            // first read of the card.
            IOBoardHandle.Instance.InPut[5] = true;
            IOBoardHandle.Instance.IoBoardInPutThread();
            Assert.True(Wait(() => !IOBoardHandle.Instance.InPut[5]));
        }

        // 输入2上升沿一次：等结果脉冲（OK 输出5，无产品 输出3）结束，再放开输入2
        private static void Cycle(ushort pulse = 5)
        {
            // Only a rising edge on input 2 starts a cycle, so input 2 is released at the end and
            // the thread must see it drop before the next Cycle.
            IOC0640.SetInBit(0, 2, true);
            // The pulse output must first go on (0) and then off (1), which marks the end of the
            // cycle. The default output 5 is the OK result.
            Assert.True(Wait(() => IOC0640.ioc_read_outbit(0, pulse) == 0), "输出" + pulse + "未脉冲");
            Assert.True(Wait(() => IOC0640.ioc_read_outbit(0, pulse) == 1));
            IOC0640.SetInBit(0, 2, false);
            Wait(() => !IOBoardHandle.Instance.InPut[2]);
        }

        [Fact]
        public void IoInput2_RunsTriggerStepsStation_Input4NoCount_Input3Resets()
        {
            var cfg = ConfigManager.Instance;
            string oldId = cfg.ConfigMachineID.MachineID;
            var oldUi = VisionHandle.Instance.DelUpdateUI;
            var oldReset = IOBoardHandle.Instance.DelResetLight;
            int resets = 0;
            bool out4On = false;
            try
            {
                DeviceManager.Instance.DeviceIOBoard.Init();
                cfg.ConfigMachineID.MachineID = "";   //无流程：结果 0
                VisionHandle.VisionRuning = true;
                EnsureIoThread();
                IOBoardHandle.Instance.DelResetLight = () => resets++;
                // The UI delegate runs during detection, so it samples output 4 there. The loop
                // below then checks that output 4 reads 1 again after the cycle.
                VisionHandle.Instance.DelUpdateUI = (r, t) => out4On = IOC0640.ioc_read_outbit(0, 4) == 0;
                CurrentInfo.Trigger = 0;

                int n = cfg.ConfigSave.StationNumber;
                // Runs StationNumber + 1 cycles. With 4 stations, Trigger goes 1, 2, 3, 4 and then
                // wraps back to 1, and DelResetLight fires once in all these cycles.
                for (int k = 1; k <= n + 1; k++)
                {
                    out4On = false;
                    Cycle();
                    Assert.Equal(k > n ? 1 : k, CurrentInfo.Trigger);
                    Assert.True(out4On, "检测中输出4应为ON");
                    Assert.Equal(1, IOC0640.ioc_read_outbit(0, 4));
                }
                Assert.Equal(1, resets);

                // 输入4有信号（点检）：不计穴位、不计产量
                double all = cfg.ConfigSave.SaveModel.AllNumber[0];
                IOC0640.SetInBit(0, 4, true);
                Wait(() => IOBoardHandle.Instance.InPut[4]);
                Cycle();
                Assert.Equal(1, CurrentInfo.Trigger);
                Assert.Equal(all, cfg.ConfigSave.SaveModel.AllNumber[0]);
                IOC0640.SetInBit(0, 4, false);
                Wait(() => !IOBoardHandle.Instance.InPut[4]);

                // 无产品（流程"有无"失败，结果10）
                VisionTestKit.NewJob("ModuleMesh位置度检测", VisionTestKit.SaveImages(VisionTestKit.NewImage(60, 40, 255)));
                VisionTestKit.AddTool<CtrlThresholdTool>("二值化", "有无", t => { t.MinGray = 0; t.MaxGray = 128; t.MinArea = 1; });
                cfg.ConfigMachineID.MachineID = "手动线ModelMesh位置度";
                Cycle(3);
                Assert.Equal(2, CurrentInfo.Trigger);

                // 输入3：穴位归零、关报警输出
                IOBoardHandle.Instance.SetOutPut(1, true);
                IOC0640.SetInBit(0, 3, true);
                Assert.True(Wait(() => CurrentInfo.Trigger == 0 && IOC0640.ioc_read_outbit(0, 1) == 1 && resets == 2));
            }
            finally
            {
                IOC0640.SetInBit(0, 3, false);
                Wait(() => !IOBoardHandle.Instance.InPut[3]);   //输入线程读到后再停
                VisionHandle.VisionRuning = false;
                VisionHandle.Instance.DelUpdateUI = oldUi;
                IOBoardHandle.Instance.DelResetLight = oldReset;
                cfg.ConfigMachineID.MachineID = oldId;
                CurrentInfo.Trigger = 0;
                VisionDataHandle.Instance.DeleteVisionJob("ModuleMesh位置度检测");
            }
        }

        [Fact]
        public void Server_RfidPeerTextIsParsed_ServerSendReachesPeer()
        {
            var cfg = ConfigManager.Instance.ConfigServer;
            var rfid = ConfigManager.Instance.ConfigRfid;
            var oldItems = cfg.ServerItems;
            var oldRfid = rfid.RFID;
            int port = FreePort();
            cfg.ServerItems = new List<ServerItem> { new ServerItem { ServerName = "RFID", IP = "127.0.0.1", Port = port, IsActive = true } };
            // Start and Stop are 1-based inclusive positions, so "T012xx07" gives 工装号 "T012" from
            // 1–4 and 站号 "07" from 7–8.
            rfid.RFID = new RFIDSetting { Length = "8" };
            rfid.RFID.List.Add(new RFIDModel { Name = "工装号", Start = "1", Stop = "4" });
            rfid.RFID.List.Add(new RFIDModel { Name = "站号", Start = "7", Stop = "8" });
            var dev = DeviceManager.Instance.DeviceServer;
            try
            {
                dev.Init();
                dev.Start();
                using (var peer = new TcpClient("127.0.0.1", port))
                {
                    var stream = peer.GetStream();
                    var data = Encoding.ASCII.GetBytes("T012xx07");
                    stream.Write(data, 0, data.Length);
                    // The test waits on the last field, because its value appears only after the
                    // received text has been parsed.
                    Assert.True(Wait(() => rfid.RFID.List[1].Value == "07"));
                    Assert.Equal("T012", rfid.RFID.List[0].Value);
                    ServerHandal.Instance.ServerSend("其它", "NG");   //未配置的服务端：不发送
                    ServerHandal.Instance.ServerSend("RFID", "OK");
                    var buf = new byte[16];
                    stream.ReadTimeout = 3000;
                    // ServerSend to "RFID" writes exactly "OK" to the connected peer. The 3-second
                    // ReadTimeout makes the read fail rather than hang if nothing arrives.
                    Assert.Equal("OK", Encoding.ASCII.GetString(buf, 0, stream.Read(buf, 0, 16)));
                    Exception unhandled = null;     //对端仍连接时停止并释放：接收线程安静结束
                    UnhandledExceptionEventHandler onUnhandled = (s, e) => unhandled = (Exception)e.ExceptionObject;
                    AppDomain.CurrentDomain.UnhandledException += onUnhandled;
                    dev.Stop();
                    dev.Release();
                    // Read returning 0 shows the server closed the connection to the peer.
                    Assert.Equal(0, stream.Read(buf, 0, 16));
                    // Gives the receive thread up to 500 ms to raise an unhandled exception before
                    // the handler is removed.
                    Wait(() => unhandled != null, 500);
                    AppDomain.CurrentDomain.UnhandledException -= onUnhandled;
                    Assert.Null(unhandled);
                }
            }
            finally
            {
                // Stop and Release run again after the in-test calls, so the test expects both to
                // be callable twice.
                dev.Stop();
                dev.Release();
                cfg.ServerItems = oldItems;
                rfid.RFID = oldRfid;
            }
        }

        [Fact]
        public void Client_ConnectsActiveItemsOnStart_ClosesOnStop()
        {
            var cfg = ConfigManager.Instance.ConfigClient;
            var oldItems = cfg.ClientItems;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Both items point at the same listener, so a second pending connection would show the
            // inactive item also connected.
            cfg.ClientItems = new List<ClientItem>
            {
                new ClientItem { ClientName = "上位机", IP = "127.0.0.1", Port = port, IsActive = true },
                new ClientItem { ClientName = "未启用", IP = "127.0.0.1", Port = port }
            };
            var dev = DeviceManager.Instance.DeviceClient;
            try
            {
                dev.Start();
                Assert.True(Wait(() => listener.Pending()));
                using (var peer = listener.AcceptTcpClient())
                {
                    Thread.Sleep(100);
                    // After 100 ms no further connection is waiting, so only the active item
                    // connected.
                    Assert.False(listener.Pending());
                    dev.Stop();
                    peer.GetStream().ReadTimeout = 3000;
                    // After Stop the client side is closed, and the peer reads 0 bytes instead of
                    // timing out.
                    Assert.Equal(0, peer.GetStream().Read(new byte[1], 0, 1));
                }
            }
            finally
            {
                dev.Stop();
                listener.Stop();
                cfg.ClientItems = oldItems;
            }
        }

        [Fact]
        public void Camera_OpensActiveItem_GrabsFromFolder_UnknownIsNull()
        {
            var cfg = ConfigManager.Instance.ConfigCamera;
            var oldItems = cfg.CameraItems;
            string dir = Path.Combine(Path.GetTempPath(), "cam" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            using (var bmp = new System.Drawing.Bitmap(8, 6)) bmp.Save(Path.Combine(dir, "a.bmp"));
            // The "File" interface reads images from the folder in Device, which holds one 8×6
            // bitmap.
            cfg.CameraItems = new List<CameraItem> { new CameraItem { CameraName = "相机1", InterfaceName = "File", Device = dir, IsActive = true } };
            var dev = DeviceManager.Instance.DeviceCamera;
            try
            {
                dev.Init();
                Assert.NotNull(dev.GrabImage("相机1"));
                // A camera name that is not configured gives null instead of an exception.
                Assert.Null(dev.GrabImage("相机2"));
            }
            finally
            {
                dev.Release();
                cfg.CameraItems = oldItems;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void SerialReceive_ReachesEvent_ChargeBoxStartRunsJob2()
        {
            var job = NewJob("2");
            string got = null;
            SerialHandal.DelSerialReceive show = s => got = s;
            SerialHandal.Instance.Evt_SerialReceive += show;
            try
            {
                var item = new SerialItem { SerialName = "充电盒", ComePort = "/tmp/ttyA", MachineName = "充电盒测试", DataReceive = "开始测试\r\n" };
                SerialHandal.Instance.SerialReceive(item);
                // The event text is the port, one space, the serial name, three spaces, then "接收："
                // and the data as received.
                Assert.Equal("/tmp/ttyA 充电盒   接收：开始测试\r\n", got);
                // "开始测试" from the 充电盒 item starts vision job "2" on its own thread.
                Assert.True(Wait(() => job.thread != null));
            }
            finally
            {
                SerialHandal.Instance.Evt_SerialReceive -= show;
                VisionDataHandle.Instance.DeleteVisionJob("2");
            }
        }

        [Fact]
        public void Plc_ReadWriteByMachineAndItem_TriggerOnlyForMemoryLine()
        {
            var all = ConfigManager.Instance.ConfigSiemensPLC.AllSimensPLC;
            var line = new SinglePlc { PlcID = "P1", IP = "127.0.0.1", MachineName = "内存条组装", IsActive = true };
            line.PLCItems.Add(new PlcItem { ItemName = "触发视觉", IsActive = true, PlcTrigger = true, Address = "DB1.DBX0.0", VarType = "Bit" });
            line.PLCItems.Add(new PlcItem { ItemName = "计数", IsActive = true, Address = "DB1.DBW2", VarType = "Int" });
            var other = new SinglePlc { PlcID = "P2", IP = "127.0.0.2", MachineName = "其它", IsActive = true };
            other.PLCItems.Add(new PlcItem { ItemName = "触发视觉", IsActive = true, PlcTrigger = true, Address = "DB1.DBX0.0", VarType = "Bit" });
            all.Add(line);
            all.Add(other);
            // This is a trigger item on the other machine that holds two Int values. The change
            // handler counts only events for this item.
            var state = new PlcItem { ItemName = "状态", IsActive = true, PlcTrigger = true, Address = "DB2.DBW0", VarType = "Int", VarCount = 2 };
            other.PLCItems.Add(state);
            int stateChanges = 0;
            SiemensPlcHelper.DelPlcValueChanged onChange = (i, v) => { if (i == state) stateChanges++; };
            var job = NewJob("1");
            var dev = DeviceManager.Instance.DevicePlcSiemens;
            var plc = SiemensPLCHandle.Instance;
            dev.SiemensPlcClient.PLC_ValueChanged += onChange;
            try
            {
                dev.Init();
                dev.Start();
                plc.WritePLC("P1", "计数", 123);
                // An Int item reads back as a short, and an item name that is not on that PLC
                // reads as null.
                Assert.Equal((short)123, plc.ReadPLC("P1", "计数"));
                Assert.Null(plc.ReadPLC("P2", "计数"));

                plc.WritePLC("P2", "触发视觉", true);   //其它机台：不启动视觉
                // Gives the PLC polling time to act, so the null thread shows the trigger on
                // machine 其它 really did not start a job.
                Thread.Sleep(300);
                Assert.Null(job.thread);
                Assert.Equal(1, stateChanges);   //多个值的触发项：值不变不再触发
                plc.WritePLC("P1", "触发视觉", true);
                // Only the trigger of the 内存条组装 machine starts vision job "1".
                Assert.True(Wait(() => job.thread != null), "触发视觉未启动流程1");
            }
            finally
            {
                dev.SiemensPlcClient.PLC_ValueChanged -= onChange;
                dev.Stop();
                dev.Release();
                // The two PLCs were added to the shared configuration list, so they are removed
                // again here.
                all.Remove(line);
                all.Remove(other);
                VisionDataHandle.Instance.DeleteVisionJob("1");
            }
        }

        [Theory]
        [InlineData(CardType.DownLoadCard, "ECT", false, false, false, true, 0)]  //未启用
        [InlineData(CardType.DownLoadCard, "ECP", true, false, false, true, 1)]
        [InlineData(CardType.DownLoadCard, "ECT", true, false, false, true, 2)]   //卡未接上
        [InlineData(CardType.DownLoadCard, "ECT", true, true, false, false, 3)]   //版本不符
        [InlineData(CardType.DownLoadCard, "ECT", true, false, true, false, 4)]   //卡内无参数
        [InlineData(CardType.DownLoadCard, "ECT", true, true, true, true, 1)]
        [InlineData(CardType.DownLoadCard, "ECT", true, false, false, false, 5)]  //参数文件不存在
        [InlineData(CardType.DownLoadCard, "ECT", true, false, false, true, 1)]
        [InlineData(CardType.LaserCard, "JD", true, false, false, false, 0)]      //激光卡未接
        [InlineData(CardType.LaserCard, "JD", true, true, false, false, 2)]       //型号不符
        [InlineData(CardType.LaserCard, "JD", true, true, true, false, 3)]        //配置文件不存在
        [InlineData(CardType.LaserCard, "JD", true, true, true, true, 1)]
        public void DownLoad_ReturnCodeFollowsSettingsAndCard(CardType type, string name, bool usable, bool flag1, bool flag2, bool dataOk, int expected)
        {
            // 下载卡：flag1 = 检查版本（版本相符与否看 dataOk），flag2 = 直接下载（expected 为 2：卡未接上）；激光卡：flag1 = 卡已接，flag2 = 型号相符
            var dll = ConfigManager.Instance.ConfigDLL;
            var down = ConfigManager.Instance.ConfigDownLoad;
            var card = dll.GetCard(type);
            // Snapshots the seven settings the cases change, and the tuple deconstruction in
            // finally writes them all back.
            var saved = (card.Name, card.IsUsable, down.IsCheckVersion, down.IsDirectDownLoad, down.DownParamFile, dll.LaserModel, dll.LaserConfigFile);
            // The temp file exists and serves as a present parameter or config file. Adding
            // ".none" gives a path that does not exist.
            string file = Path.GetTempFileName();
            // ConfigSave.xml is deleted afterwards only when it did not exist before the test.
            string saveXml = Path.Combine(ConfigManager.ConfigPath, "ConfigSave.xml");
            bool hadSaveXml = File.Exists(saveXml);
            try
            {
                card.Name = name;
                card.IsUsable = usable;
                if (type == CardType.DownLoadCard)
                {
                    // The card is absent only in the row that expects 2.
                    ECTCard.Present = expected != 2;
                    down.IsCheckVersion = flag1;
                    // dataOk decides whether the card's firmware matches ECTCard.DllVersion or is
                    // "0.9".
                    ECTCard.FirmwareVersion = dataOk ? ECTCard.DllVersion : "0.9";
                    down.IsDirectDownLoad = flag2;
                    // Null parameters stand for a card that holds no parameters.
                    ECTCard.Parameters = dataOk ? new byte[1] : null;
                    down.DownParamFile = dataOk ? file : file + ".none";
                }
                else
                {
                    // For the laser card, flag1 says the card is present, and flag2 chooses a
                    // model that matches JD-20W or one that does not.
                    JDCard.Present = flag1;
                    JDCard.Model = "JD-20W";
                    dll.LaserModel = flag2 ? "JD-20W" : "JD-30W";
                    dll.LaserConfigFile = dataOk ? file : file + ".none";
                }
                // For example, ECT usable with version checking on and dataOk false has firmware
                // "0.9", so Download returns 3. With a missing parameter file and neither flag set
                // it returns 5, and with a card named ECP it returns 1.
                Assert.Equal(expected, DownLoadDLL.Instance.Download(type));
            }
            finally
            {
                (card.Name, card.IsUsable, down.IsCheckVersion, down.IsDirectDownLoad, down.DownParamFile, dll.LaserModel, dll.LaserConfigFile) = saved;
                // The temp file is deleted in every case. The ".none" path was never created.
                File.Delete(file);
                if (!hadSaveXml) File.Delete(saveXml);
            }
        }
    }
}
