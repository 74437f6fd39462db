/*
 * Appends error entries to a file for the current day in a Log folder under the program directory.
 * Each entry holds the time, the source, the exception text and the SQL. Writes go through the
 * single shared instance, whose lock keeps threads of this process from interleaving entries.
 */
using System;
using System.IO;
using System.Text;

namespace Torvoza.Core
{
    /// <summary>
    /// 日志
    /// </summary>
    public class Log
    {
        private static readonly Log instance = new Log();
        private readonly object locker = new object();

        public static Log Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// 把时间、来源、异常和SQL追加到程序目录下Log文件夹中当天的日志文件
        /// </summary>
        public void SaveLog(string source, Exception ex, string sql)
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + source);
            text.AppendLine(ex.ToString());
            text.AppendLine(sql);

            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            lock (locker)
            {
                // CreateDirectory does nothing if the folder already exists, so calling it before
                // every write is harmless.
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd") + ".log"), text.ToString(), Encoding.UTF8);
            }
        }
    }
}
