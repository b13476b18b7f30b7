/*
 * Builds folder and file paths for saved inspection images from the current local time, the
 * In.安全光栅 input and the save settings in ConfigManager. When that input is true, the dummy-save
 * flag decides whether a path is produced; otherwise the normal save flag does. A disabled flag
 * yields an empty string, which callers treat as "do not save". GetImagePath then appends a file
 * name built from the OK/NG result, RFID fields and a timestamp to a folder such as the one
 * GetImageFile returns.
 */
using AutoMachineModel;
using System;
using AutoMachineDAL;

namespace AutoMachineBLL
{
    public class GetSavePath
    {
        public static string GetImageFile()
        {
            DateTime now = DateTime.Now;
            string YearSaveImage = now.Year.ToString("00");
            // The year formatted with "00" still has four digits, so taking characters 2 and 3
            // keeps only its last two digits for the folder level.
            string Year = YearSaveImage.Substring(2, 2);
            string Month = now.Month.ToString("00");
            string Day = now.Day.ToString("00");
            string Hour = now.Hour.ToString("00");
            string PathSavaFile = "";

            if (IOBoardHandle.Instance.InPut[In.安全光栅])
            {
                if (ConfigManager.Instance.ConfigSave.DummySaveActive)
                {
                    // The layout is base\yy\MM\dd\HH, one folder per hour, with no trailing
                    // separator.
                    PathSavaFile = ConfigManager.Instance.ConfigSave.DummySavePath + "\\" + Year + "\\" + Month + "\\" + Day + "\\" + Hour;
                }
            }
            else
            {
                if (ConfigManager.Instance.ConfigSave.SaveActive)
                {
                    PathSavaFile = ConfigManager.Instance.ConfigSave.SavePath + "\\" + Year + "\\" + Month + "\\" + Day + "\\" + Hour;
                }
            }
            return PathSavaFile;
        }
        public static string GetSaveImageFile()
        {
            DateTime now = DateTime.Now;
            string YearSaveImage = now.Year.ToString("00");
            string Year = YearSaveImage.Substring(2, 2);
            string Month = now.Month.ToString("00");
            string Day = now.Day.ToString("00");
            string Hour = now.Hour.ToString("00");
            string PathSavaFile = "";
            if (IOBoardHandle.Instance.InPut[In.安全光栅])
            {
                if (ConfigManager.Instance.ConfigSave.DummySaveActive)
                {
                    // Unlike GetImageFile, this path is rooted at the application's startup
                    // folder, stops at the day level and ends with a separator.
                    PathSavaFile = System.Windows.Forms.Application.StartupPath + @"\Image" + "\\" + Year + "\\" + Month + "\\" + Day + "\\";
                }
            }
            else
            {
                if (ConfigManager.Instance.ConfigSave.SaveActive)
                {
                    PathSavaFile = System.Windows.Forms.Application.StartupPath + @"\Image" + "\\" + Year + "\\" + Month + "\\" + Day + "\\";
                }
            }
            return PathSavaFile;
        }

        public static string GetImagePath(string File,bool IsOk)
        {
            DateTime now = DateTime.Now;
            string YearSaveImage = now.Year.ToString("00");
            string Year = YearSaveImage.Substring(2, 2);
            string Month = now.Month.ToString("00");
            string Day = now.Day.ToString("00");
            string Hour = now.Hour.ToString("00");
            string minute = now.Minute.ToString("00");
            string sec = now.Second.ToString("00");
            string RFIDFixtureName = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "工装号").Value;
            string RFIDCarveName = CurrentInfo.Trigger.ToString();
            // The serial-number key carries the station index, so Trigger 2 reads the RFID entry
            // named 序列号2.
            string RFIDSequenceName = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "序列号" + CurrentInfo.Trigger.ToString()).Value;
            string RFIDWIndingName = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "绕线机号").Value;
            string RFIDLineName = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "线号").Value;
            string RFIDStationName = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "站号").Value;
            // The result looks like
            // File\OK_fixture_trigger_serial_winding_line_station_yyyyMMddHHmmss.jpg, using the
            // full four-digit year rather than the two-digit year of the folder names.
            return File + @"\"+ (IsOk ? "OK" : "NG")+"_"+ RFIDFixtureName + "_" + RFIDCarveName + "_" + RFIDSequenceName + "_" + RFIDWIndingName + "_" + RFIDLineName + "_" + RFIDStationName + "_" + YearSaveImage + Month + Day + Hour + minute + sec + ".jpg";
        }
    }
}
