using System;
using System.IO;

namespace LogsSpace
{
    /// <summary>
    /// Appends time-stamped lines to "name.log" in the user's temp folder. A log written from more
    /// than one thread (DownLoadProgress and its listener thread) passes isThreadSafe, so each line
    /// is written under a lock.
    /// </summary>
    public class logs
    {
        private readonly string mPath;
        private readonly bool mIsThreadSafe;
        private readonly object mLock = new object();

        public logs() : this("ValroTec")
        {
        }

        public logs(string name, bool isThreadSafe = false)
        {
            mPath = Path.Combine(Path.GetTempPath(), name + ".log");
            mIsThreadSafe = isThreadSafe;
        }

        public void log(string msg)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + msg + Environment.NewLine;
            if (mIsThreadSafe)
            {
                lock (mLock)
                {
                    append(line);
                }
            }
            else
            {
                append(line);
            }
        }

        /// <summary>
        /// The file is shared, so that other instances of the program can append to it at once.
        /// </summary>
        private void append(string line)
        {
            using (StreamWriter writer = new StreamWriter(new FileStream(mPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)))
            {
                writer.Write(line);
            }
        }

        /// <summary>
        /// Writes the last line, when the window leaves.
        /// </summary>
        public void leave()
        {
            log("leave");
        }
    }
}
