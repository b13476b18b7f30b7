/*
 * Appends measurement rows to a per-day CSV file and writes the header only when that day's file
 * does not exist yet.
 */
using System;
using System.IO;
using System.Text;
using AutoMachineDAL;

namespace AutoMachineBLL
{
    /// <summary>
    /// 测量数据保存：exe 旁 CSV/yyyy-MM-dd.csv，每天一个文件
    /// </summary>
    public class SaveHandle
    {
        public static SaveHandle Instance { get; } = new SaveHandle();
        private SaveHandle() { }

        private readonly object locker = new object();

        /// <summary>
        /// The path is computed on every call, so the first write after midnight goes to a new file
        /// with a fresh header.
        /// </summary>
        private string CsvFile => Path.Combine(FolderHelper.AppPath, "CSV", DateTime.Now.ToString("yyyy-MM-dd") + ".csv");

        /// <summary>
        /// 追加一行；新文件先写表头
        /// </summary>
        public void WriteCsv(string[] values, string[] headers)
        {
            lock (locker)
            {
                string file = CsvFile;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                StringBuilder sb = new StringBuilder();
                if (!File.Exists(file))
                    sb.AppendLine(string.Join(",", headers));
                // Values are joined with commas as given, so a value containing a comma or a line
                // break adds columns or rows.
                sb.AppendLine(string.Join(",", values));
                File.AppendAllText(file, sb.ToString(), Encoding.UTF8);
            }
        }
    }
}
