/*
 * Appends timestamped lines to per-day, per-kind log files in the Log folder beside the program,
 * and the vision log also echoes each line to a text box. All kinds share one lock, so lines
 * written from different threads do not interleave.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace AutoMachineDAL
{
    /// <summary>
    /// 日志：按日期写入 exe 旁 Log 文件夹
    /// </summary>
    public class LogHelper
    {
        private static readonly object locker = new object();

        /// <summary>日志文件：Log/yyyy-MM-dd_类别.log</summary>
        private static string LogFile(string kind)
        {
            // The date is read on each write, so logging moves to a new file such as
            // yyyy-MM-dd_Error.log at midnight.
            return Path.Combine(FolderHelper.AppPath, "Log", DateTime.Now.ToString("yyyy-MM-dd") + "_" + kind + ".log");
        }

        private static void Write(string kind, string msg)
        {
            try
            {
                lock (locker)
                {
                    string file = LogFile(kind);
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.AppendAllText(file, DateTime.Now.ToString("HH:mm:ss.fff") + " " + msg + Environment.NewLine);
                }
            }
            catch
            {
                //写日志失败不影响运行
            }
        }

        public static void WriteErrorLog(Exception ex)
        {
            Write("Error", ex.ToString());
        }

        public static void WriteAlarmLog(string msg)
        {
            Write("Alarm", msg);
        }

        public static void WriteEarlyAlarmLog(string msg)
        {
            Write("EarlyAlarm", msg);
        }

        /// <summary>
        /// 视觉日志：写文件并在文本框追加一行（任意线程）
        /// </summary>
        public static void WriteVisionLog(TextBox textBox, string msg)
        {
            Write("Vision", msg);
            // The file is written first, so the line is logged even without a usable text box.
            if (textBox == null || textBox.IsDisposed) return;
            string line = DateTime.Now.ToString("HH:mm:ss.fff") + " " + msg + Environment.NewLine;
            // From another thread the append is posted to the UI thread without waiting; the box's
            // timestamp is taken separately and can differ slightly from the file's.
            if (textBox.InvokeRequired)
                textBox.BeginInvoke(new Action(() => textBox.AppendText(line)));
            else
                textBox.AppendText(line);
        }
    }
}
