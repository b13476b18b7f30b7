/*
 * Runs xUnit tests against the application's singletons (ConfigManager, UserDataHandle,
 * PlcDataHandle, SerialDataHandal, RfidHandle, VisionHandle) and the simulated IO card, so most
 * tests work on state shared by the whole test process. Changes to that state are made inside
 * try/finally or through WithEmpty and WithDefaultRfid, which put the old content back and, for
 * lists, save it again so the stored configuration ends as it began. The production tests pass
 * VisionHandle.UpdateProductionData a result code, where 0 counts as OK, 1 as NG and 10 as no
 * product. They read the counts from ConfigSave.SaveModel, where index 0 holds the whole machine
 * and the index equal to CurrentInfo.Trigger holds the current station.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AutoMachineBLL;
using AutoMachineDAL;
using AutoMachineModel;
using csIOC0640;
using Xunit;

namespace AutoMachine.Tests
{
    // 配置与数据：用户、PLC设置、串口设置、RFID、保存路径、产量统计
    public class DataTests
    {
        private static ConfigManager Cfg => ConfigManager.Instance;
        private static VisionHandle Vh => VisionHandle.Instance;
        /// <summary>
        /// Fifty characters: a 4-character fixture number, four 10-character serials and three
        /// 2-character fields. The RFID test checks that the default RFID settings read exactly
        /// these positions and refuse 49 or 51 characters.
        /// </summary>
        private const string RfidText = "1111" + "AAAAAAAAAA" + "BBBBBBBBBB" + "CCCCCCCCCC" + "DDDDDDDDDD" + "010203";

        // 代码里的 MessageBox.Show 是模态的：用定时器关掉弹出的窗体
        private static void DismissingBoxes(Action action)
        {
            // A Windows Forms timer ticks through this thread's message loop, so it can only run
            // while action is blocked in a modal loop that pumps messages. Disposing the timer at
            // the end of the using block stops it.
            using (var timer = new Timer { Interval = 100 })
            {
                // The forms are copied into an ArrayList first, because closing a form removes it
                // from Application.OpenForms while the loop would still be enumerating it.
                timer.Tick += (s, e) => { foreach (Form f in new ArrayList(Application.OpenForms)) f.Close(); };
                timer.Start();
                action();
            }
        }

        /// <summary>
        /// Returns today's log text of the given kind, or "" when no such file exists yet. Callers
        /// note the Length before an action and take Substring after it, so only text written by
        /// that action is searched.
        /// </summary>
        private static string Log(string kind)
        {
            // For kind "Alarm" the file is Log under AppPath, named as the date in yyyy-MM-dd form
            // plus "_Alarm.log".
            string file = Path.Combine(FolderHelper.AppPath, "Log", DateTime.Now.ToString("yyyy-MM-dd") + "_" + kind + ".log");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        /// <summary>
        /// Replaces all five per-index arrays with zeroed arrays of the same length, so the station
        /// indexing stays valid while every count starts again from 0.
        /// </summary>
        private static void ResetCounts()
        {
            var m = Cfg.ConfigSave.SaveModel;
            int n = m.AllNumber.Length;
            m.AllNumber = new double[n]; m.OkNumber = new double[n]; m.NgNumber = new double[n];
            m.ContinuousNG = new double[n]; m.Yield = new double[n];
        }

        /// <summary>
        /// Outputs on the simulated card read 0 while on and 1 while off, so this is true only for
        /// an output that is on.
        /// </summary>
        private static bool OutOn(int bit) => IOC0640.ioc_read_outbit(0, (ushort)bit) == 0;

        /// <summary>
        /// Sets both the card input and IOBoardHandle's cached InPut[4], so code that reads the
        /// cache sees the change without waiting for the IO input thread.
        /// </summary>
        private static void SetInput4(bool on) { IOC0640.SetInBit(0, 4, on); IOBoardHandle.Instance.InPut[4] = on; }

        /// <summary>
        /// Swaps in a fresh default RFID configuration and puts the old object back in finally,
        /// even when the action throws.
        /// </summary>
        private static void WithDefaultRfid(Action action)
        {
            var old = Cfg.ConfigRfid;
            Cfg.ConfigRfid = new ConfigRFID();
            Cfg.ConfigRfid.SetDefault();
            try { action(); } finally { Cfg.ConfigRfid = old; }
        }

        // 清空列表执行，之后放回原内容
        private static void WithEmpty<T>(IList<T> list, Action action, Action save)
        {
            // The old items are snapshotted before Clear, because they are put back after the
            // action.
            var old = list.ToList();
            list.Clear();
            // The finally clears anything the action added, restores the snapshot in its old
            // order, then calls save so the stored file matches again.
            try { action(); }
            finally { list.Clear(); old.ForEach(list.Add); save(); }
        }

        [Fact]
        public void Users_AddEditDeleteLogin_ComeBackAfterReload()
        {
            var h = UserDataHandle.Instance;
            string oldPass = h.Config.SupperPassWord;
            WithEmpty(h.Config.AllUser, () =>
            {
                // With the list empty, CheckSupperUser puts Admin in first, so the count of 3
                // below is Admin, op1 and op2.
                h.CheckSupperUser();
                h.AddUser(new User { UserName = "op1", PassWord = "1" });
                h.AddUser(new User { UserName = "op2", PassWord = "2" });
                // A second op2 is refused behind a message box, so the count stays 3 and op2 keeps
                // password "2".
                DismissingBoxes(() => h.AddUser(new User { UserName = "op2", PassWord = "x" }));
                Assert.Equal(3, h.Config.AllUser.Count);
                Assert.Equal("2", UserDataHandle.GetUserByName(h.Config, "op2").PassWord);

                h.EditUser(new User { UserName = "op1", PassWord = "9", Level = Authority.管理员 });
                h.DeleteUser("op2");
                // Loading ConfigUser again shows that EditUser and DeleteUser saved their changes:
                // Admin is still first and op1 now has password "9".
                var reloaded = ConfigManager.Load<ConfigUser>().AllUser;
                Assert.Equal(new[] { "Admin", "op1" }, reloaded.Select(u => u.UserName));
                Assert.Equal("9", reloaded[1].PassWord);

                Assert.Equal(Authority.超级管理员, h.UserLogin("Admin", "Admin").Level);
                Assert.Equal(Authority.管理员, h.UserLogin("op1", "9").Level);
                // After the edit, op1's old password no longer logs in and gives null.
                Assert.Null(h.UserLogin("op1", "1"));

                var grid = new DataGridView();
                h.ShowUserList(grid);   // 除第一个（超级管理员）外
                Assert.Equal(new[] { "op1" }, ((List<User>)grid.DataSource).Select(u => u.UserName));

                h.Config.SupperPassWord = "s1";   // 超级管理员密码取自配置
                h.CheckSupperUser();
                Assert.Equal(Authority.超级管理员, h.UserLogin("Admin", "s1").Level);
            }, () => { h.Config.SupperPassWord = oldPass; h.Save(); });
        }

        [Fact]
        public void Plc_AddEditWithDuplicateChecks_SavedAndReloaded()
        {
            var h = PlcDataHandle.Instance;
            var all = h.Config.AllSimensPLC;
            WithEmpty(all, () =>
            {
                h.AddPlc(new SinglePlc { PlcID = "P1" });
                h.AddPlc(new SinglePlc { PlcID = "B" });
                // PlcEdit chooses which PLC the following EditPlc calls change. EditPlc returns
                // true only when it applies the edit.
                h.PlcEdit = PlcDataHandle.GetPlcByID(h.Config, "P1");
                Assert.True(h.EditPlc(false, "P2", "127.0.0.1", "内存条组装", ""));
                bool ok = true;
                DismissingBoxes(() => ok = h.EditPlc(true, "B", "", "", ""));   // 重复ID
                Assert.False(ok);
                Assert.True(h.EditPlc(false, "P2", "127.0.0.1", "内存条组装", ""));   // 保留自己的ID
                h.CurrentPlc = PlcDataHandle.GetPlcByID(h.Config, "P2");
                h.AddItem("触发视觉", true, true, "DB1.DBX0.0", "Bit", "1", "");
                h.AddItem("心跳", true, false, "DB1.DBW2", "Int", "1", "");
                // PlcItemEdit marks 心跳 as the item being edited, so ItemRepeatabilityCheck ignores
                // that item's own name and reports only names taken by other items.
                h.PlcItemEdit = PlcDataHandle.GetItemByName(h.CurrentPlc.PLCItems, "心跳");
                Assert.False(h.ItemRepeatabilityCheck("心跳"));   // 编辑项自己的名称
                Assert.True(h.ItemRepeatabilityCheck("触发视觉"));
                // This edits 心跳 in place into 计数, with DB1.DBW4 and count 2, as the reloaded
                // values further down show.
                h.EditItem("计数", true, false, "DB1.DBW4", "Int", "2", "");
                // The count "两" is not a number, so EditItem returns false and leaves the item as
                // it was.
                Assert.False(h.EditItem("X", false, true, "DB9.DBW0", "Real", "两", ""));   // 数量不是数字：不改
                // all[1] is the PLC "B" added above, so only P2 is left to save.
                h.DeletePlc(all[1]);
                ConfigManager.Save(h.Config);

                // Single() confirms the saved list has exactly one PLC, and the reload shows the
                // rename, the new IP and machine name, and the edited item.
                var plc = ConfigManager.Load<ConfigPlcSiemens>().AllSimensPLC.Single();
                Assert.Equal("P2/127.0.0.1/内存条组装", string.Join("/", plc.PlcID, plc.IP, plc.MachineName));
                Assert.Equal(new[] { "触发视觉", "计数" }, plc.PLCItems.Select(i => i.ItemName));
                Assert.Equal("DB1.DBW4/2", plc.PLCItems[1].Address + "/" + plc.PLCItems[1].VarCount);

                h.CurrentPlc = all[0];
                // PlcItemEdit still refers to the item renamed to 计数, so deleting it leaves only
                // 触发视觉.
                h.DeleteItem(h.PlcItemEdit);
                Assert.Null(PlcDataHandle.GetItemByName(all[0].PLCItems, "计数"));
                h.DeletePlc(all[0]);
                Assert.Empty(all);
                // Deleting the PLC that is current also clears CurrentPlc.
                Assert.Null(h.CurrentPlc);
                // The edit pointers are cleared by hand so the singleton holds no removed objects
                // for later tests.
                h.PlcEdit = null; h.PlcItemEdit = null;
            }, () => ConfigManager.Save(h.Config));
        }

        [Fact]
        public void Serial_AddFindSaveDelete()
        {
            var h = SerialDataHandal.Instance;
            var items = h.Config.SerialItems;
            WithEmpty(items, () =>
            {
                // AddSerial appends a blank item. Its fields are then set directly and SaveSerial
                // writes them, which the reload confirms by name.
                h.AddSerial();
                items[0].SerialName = "充电盒";
                items[0].MachineName = "充电盒测试";
                h.SaveSerial();
                Assert.Equal("充电盒测试", SerialDataHandal.GetSerialByName(ConfigManager.Load<ConfigSerial>(), "充电盒").MachineName);
                h.Delete(items[0]);
                Assert.Empty(items);
            }, h.SaveSerial);
        }

        [Fact]
        public void Rfid_FillsFieldsByPosition_OtherLengthRefused()
        {
            WithDefaultRfid(() =>
            {
                string Value(string name) => RFIDDataHandle.GetRfidByName(Cfg.ConfigRfid, name).Value;
                // RfidTest returns true and fills each field's Value by position. For example,
                // 序列号4 is the fourth 10-character block, DDDDDDDDDD.
                Assert.True(RfidHandle.Instance.RfidTest(RfidText));
                Assert.Equal("1111/AAAAAAAAAA/DDDDDDDDDD/01/02/03", string.Join("/", new[] { "工装号", "序列号1", "序列号4", "绕线机号", "线号", "站号" }.Select(Value)));

                Assert.False(RfidHandle.Instance.RfidTest(RfidText.Substring(1)));
                Assert.False(RfidHandle.Instance.RfidTest(RfidText + "9"));
            });
        }

        [Fact]
        public void SavePath_DatedFolders_DummyWhileInput4_EmptyWhenOff()
        {
            var save = Cfg.ConfigSave;
            int trigger = CurrentInfo.Trigger;
            save.SavePath = "img";
            save.DummySavePath = "dummy";
            try
            {
                WithDefaultRfid(() =>
                {
                    SetInput4(false);
                    // Normal mode with SaveActive still false gives "", meaning no image is saved.
                    Assert.Equal("", GetSavePath.GetImageFile());
                    save.SaveActive = true;
                    string path = GetSavePath.GetImageFile();
                    // Under SavePath the folders are a two-digit year, month, day and hour,
                    // separated by backslashes, because the format escapes each backslash as a
                    // literal.
                    Assert.Equal("img\\" + DateTime.Now.ToString(@"yy\\MM\\dd\\HH"), path);

                    RfidHandle.Instance.RfidTest(RfidText);
                    CurrentInfo.Trigger = 2;
                    // The result false gives the NG prefix. Then come fixture 1111, Trigger 2,
                    // serial BBBBBBBBBB, and fields 01, 02 and 03; only the start of the name is
                    // checked.
                    Assert.StartsWith(path + "\\NG_1111_2_BBBBBBBBBB_01_02_03_", GetSavePath.GetImagePath(path, false));

                    SetInput4(true);   // 点检：只看 DummySaveActive
                    // Input 4 is on and DummySaveActive is false, so nothing is saved even though
                    // SaveActive is true.
                    Assert.Equal("", GetSavePath.GetImageFile());
                    save.DummySaveActive = true;
                    Assert.StartsWith("dummy\\", GetSavePath.GetImageFile());
                });
            }
            finally
            {
                SetInput4(false);
                save.SaveActive = save.DummySaveActive = false;
                CurrentInfo.Trigger = trigger;
            }
        }

        [Fact]
        public void Production_CountsYieldForMachineAndStation()
        {
            var shown = new List<string>();
            int trigger = CurrentInfo.Trigger;
            DeviceManager.Instance.DeviceIOBoard.Init();
            // Each call of the delegate records the current station's total, OK, NG and yield as
            // one "a/b/c/d" string.
            Vh.DelShowProductData = (all, ok, ng, y) => shown.Add(string.Join("/", all, ok, ng, y));
            ResetCounts();
            try
            {
                var m = Cfg.ConfigSave.SaveModel;
                CurrentInfo.Trigger = 1;
                // With Trigger 1, result 0 counts OK (1/1/0/1) and result 1 counts NG, giving
                // yield 1 of 2 = 0.5. Result 10 adds nothing and calls nothing.
                foreach (int r in new[] { 0, 1, 10 }) Vh.UpdateProductionData(r);   // 10 无产品：不计数
                Assert.Equal(new[] { "1/1/0/1", "2/1/1/0.5" }, shown);
                Assert.Equal(new double[] { 2, 1, 1, 0.5 }, new[] { m.AllNumber[1], m.OkNumber[1], m.NgNumber[1], m.Yield[1] });

                CurrentInfo.Trigger = 0;   // 复位后只计整机
                Vh.UpdateProductionData(0);
                // Index 0 counted all three results with a product, while the stations still total
                // only the two counted at station 1.
                Assert.Equal(3, m.AllNumber[0]);
                Assert.Equal(2, m.AllNumber.Skip(1).Sum());
            }
            finally
            {
                Vh.DelShowProductData = null;
                CurrentInfo.Trigger = trigger;
                ResetCounts();
            }
        }

        [Fact]
        public void Production_ContinuousNgAndYieldAlarms_LoggedAndOnOutputs()
        {
            var m = Cfg.ConfigSave.SaveModel;
            int trigger = CurrentInfo.Trigger;
            DeviceManager.Instance.DeviceIOBoard.Init();
            ResetCounts();
            // Alarms are on: yield below 0.6 raises the alarm, and yield below 0.8 raises the
            // early warning.
            m.AlarmActive = true; m.WarningYield = 0.6; m.EarlyWarningYield = 0.8;
            CurrentInfo.Trigger = 3;
            try
            {
                // Four OK results then one NG at station 3 give yield 4 of 5 = 0.8, which is not
                // below the early warning line, so neither output is on.
                for (int i = 0; i < 4; i++) Vh.UpdateProductionData(0);
                Vh.UpdateProductionData(1);   // 良率 0.8：不低于预警线
                Assert.False(OutOn(1)); Assert.False(OutOn(2));

                // The log lengths are taken before the next NG, so the checks below only see what
                // that call writes.
                int alarm = Log("Alarm").Length, early = Log("EarlyAlarm").Length;
                Vh.UpdateProductionData(1);   // 0.667：预警；本穴连续2个不良报警
                Assert.True(OutOn(2)); Assert.True(OutOn(1));
                Assert.Contains("第3穴连续不良", Log("Alarm").Substring(alarm));
                Assert.Contains("总良率预警", Log("EarlyAlarm").Substring(early));
                Assert.Contains("分穴良率预警,当前3穴", Log("EarlyAlarm").Substring(early));

                alarm = Log("Alarm").Length;
                // The machine's third NG in a row gives yield 4 of 7, about 0.571, which is below
                // 0.6, so both alarm lines are written.
                Vh.UpdateProductionData(1);   // 整机连续3个，良率 0.571 < 0.6
                Assert.Contains("连续3pcs不良", Log("Alarm").Substring(alarm));
                Assert.Contains("总良率报警", Log("Alarm").Substring(alarm));

                ResetCounts();
                m.AlarmActive = false;
                Vh.UpdateProductionData(0);
                // With alarms off and yield back to 1 after a reset, neither output stays on from
                // the block above.
                Assert.False(OutOn(1)); Assert.False(OutOn(2));
                Vh.UpdateProductionData(1);   // 0.5：报警关闭时输出1不亮，预警照常
                Assert.False(OutOn(1)); Assert.True(OutOn(2));

                ResetCounts();
                // Trigger 0 counts only the machine total, so the run of NG results below is
                // judged on the whole machine.
                m.AlarmActive = true; CurrentInfo.Trigger = 0;
                for (int i = 0; i < 7; i++) Vh.UpdateProductionData(0);
                for (int i = 0; i < 3; i++) Vh.UpdateProductionData(1);   // 整机连续3个，良率 0.7 不低于报警线：报警保持
                Assert.True(OutOn(1));
            }
            finally
            {
                m.AlarmActive = true; m.WarningYield = 0.9; m.EarlyWarningYield = 0.95;
                CurrentInfo.Trigger = trigger;
                ResetCounts();
                // ResetCounts does not touch the card, so outputs 1 and 2 are switched off here.
                IOBoardHandle.Instance.SetOutPut(1, false); IOBoardHandle.Instance.SetOutPut(2, false);
            }
        }

        [Fact]
        public void Defaults_HoldWhatTheRoutinesLookUp()
        {
            var save = new ConfigSave();
            save.SetDefault();
            Assert.True(save.SaveModel.OkNumber.Length >= 10);   // 绕线机号 1..4 记在 6..9
            // BadStatistics has one entry more than StationNumber.
            Assert.Equal(save.StationNumber + 1, save.BadStatistics.Length);
            // 流程按下标 0..12 取缺点别；Total 在其中会重复计数
            Assert.All(save.BadStatistics, st => Assert.True(st.BadStatistic.FindIndex(d => d.缺点别 == "Total") >= 13));
            Assert.Equal("Total", ConfigSave.GetBadStatisticsDataByName(1, "Total").缺点别);
            // A defect name that is not in the list gives null.
            Assert.Null(ConfigSave.GetBadStatisticsDataByName(1, "其它"));
        }
    }
}
