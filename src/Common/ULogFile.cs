using System;
using System.IO;

namespace Common
{
    /// <summary>
    /// The launcher's own log: each line, with its level, goes to ULog.txt under the persistent path
    /// and to the console. It never logs through Debug, since Debug's exceptions are fed into it.
    /// </summary>
    public class ULogFile
    {
        public static readonly ULogFile sharedInstance = new ULogFile();

        readonly object m_lock = new object();

        static string logFilePath { get { return PersistentPath.persistentDataPath + "/ULog.txt"; } }

        public void Log(string format, params object[] args)
        {
            Write("Info", format, args);
        }

        public void LogWarning(string format, params object[] args)
        {
            Write("Warning", format, args);
        }

        public void LogError(string format, params object[] args)
        {
            Write("Error", format, args);
        }

        public void LogException(Exception e)
        {
            Write("Exception", e.ToString(), null);
        }

        /// <summary>A lone string is written as it is, braces and all.</summary>
        void Write(string level, string format, object[] args)
        {
            string message = args == null || args.Length == 0 ? format : string.Format(format, args);
            string line = string.Format("{0:HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message);
            lock (m_lock)
            {
                Console.WriteLine(line);
                try
                {
                    Directory.CreateDirectory(PersistentPath.persistentDataPath);
                    File.AppendAllText(logFilePath, line + Environment.NewLine);
                }
                catch (IOException e)
                {
                    Console.WriteLine("ULogFile: {0}", e.Message);
                }
            }
        }
    }
}
