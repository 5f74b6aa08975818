using System;
using System.IO;

namespace GeneralItems.Classes
{
    /// <summary>
    /// The application's error log: one text file opened at start-up and appended to by every
    /// Write. Writes made while no file is open are dropped. All members are thread safe.
    /// </summary>
    public static class ErrorFileStream
    {
        private static readonly object locker = new object();
        private static StreamWriter writer;

        /// <summary>
        /// Opens (or creates) folder\name+extension for appending, creating the folder when it is
        /// missing. A file already open is closed first.
        /// </summary>
        public static void OpenStream(string name, string folder, string extension)
        {
            lock (locker)
            {
                CloseStream();
                Directory.CreateDirectory(folder);
                string path = Path.Combine(folder, name + extension);
                writer = new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
                writer.AutoFlush = true;
            }
        }

        /// <summary>
        /// Closes the log; a second call does nothing.
        /// </summary>
        public static void CloseStream()
        {
            lock (locker)
            {
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
            }
        }

        public static void Write(string message)
        {
            lock (locker)
            {
                if (writer != null)
                    writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message);
            }
        }

        public static void Write(Exception exception)
        {
            Write(exception.ToString());
        }

        public static void Write(string methodName, Exception exception)
        {
            Write(methodName + ": " + exception);
        }

        public static void Write(string className, string methodName, Exception exception)
        {
            Write(className + "." + methodName + ": " + exception);
        }

        public static void Write(string className, string methodName, string message)
        {
            Write(className + "." + methodName + ": " + message);
        }
    }
}
