// Stand-in for Squirrels.Logger of the maker's Squirrels library (not served by any registry).
using System;
using System.IO;
using System.Reflection;

namespace Squirrels
{
    /// <summary>Writes timestamped lines to a log file, keeping only those within the level set by SetLoggingLevel.</summary>
    public static class Logger
    {
        private const long MAXLOGFILESIZE = 10 * 1024 * 1024;
        private static readonly object LogLock = new object();
        private static LogLevel CurrentLevel = LogLevel.Normal;
        private static string _LogFilePath;
        private static StreamWriter Writer;

        /// <summary>The log file; by default LocalApplicationData\[entry assembly]\[entry assembly].log.</summary>
        public static string LogFilePath
        {
            get
            {
                if (_LogFilePath == null)
                {
                    Assembly entryAssembly = Assembly.GetEntryAssembly();
                    string name = (entryAssembly != null) ? entryAssembly.GetName().Name : "Squirrels";
                    _LogFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), name, name + ".log");
                }
                return _LogFilePath;
            }
            set
            {
                lock (LogLock)
                {
                    _LogFilePath = value;
                    CloseWriter();
                }
            }
        }

        public static void SetLoggingLevel(LogLevel logLevel)
        {
            CurrentLevel = logLevel;
        }

        public static void D(string message)
        {
            Write(LogLevel.Debug, "D", null, message);
        }

        public static void D(string tag, string message)
        {
            Write(LogLevel.Debug, "D", tag, message);
        }

        public static void E(string message)
        {
            Write(LogLevel.ERROR, "E", null, message);
        }

        public static void E(string tag, string message)
        {
            Write(LogLevel.ERROR, "E", tag, message);
        }

        public static void I(string tag, string message)
        {
            Write(LogLevel.Normal, "I", tag, message);
        }

        public static void P(string message)
        {
            Write(LogLevel.Normal, "P", null, message);
        }

        public static void V(string message)
        {
            Write(LogLevel.Verbose, "V", null, message);
        }

        public static void V(string tag, string message)
        {
            Write(LogLevel.Verbose, "V", tag, message);
        }

        public static void W(string tag, string message)
        {
            Write(LogLevel.WARNING, "W", tag, message);
        }

        private static void Write(LogLevel level, string letter, string tag, string message)
        {
            if (level > CurrentLevel)
            {
                return;
            }

            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + letter + "] " + (string.IsNullOrEmpty(tag) ? "" : "[" + tag + "] ") + message;
            lock (LogLock)
            {
                // A failing log write must never stop the program.
                try
                {
                    if (Writer == null)
                    {
                        string path = LogFilePath;
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        if (File.Exists(path) && new FileInfo(path).Length > MAXLOGFILESIZE)
                        {
                            File.Copy(path, Path.ChangeExtension(path, ".old.log"), true);
                            File.Delete(path);
                        }
                        Writer = new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
                        Writer.AutoFlush = true;
                    }
                    Writer.WriteLine(line);
                }
                catch (Exception)
                {
                    CloseWriter();
                }
            }
        }

        private static void CloseWriter()
        {
            if (Writer != null)
            {
                try
                {
                    Writer.Dispose();
                }
                catch (Exception) { }
                Writer = null;
            }
        }
    }
}
