using System.Diagnostics;
using System.Text;
using SquirrelsWPFObjects;
namespace Reflector
{
    /// <summary>
    /// Sends the events and errors that .NET and the libraries write to System.Diagnostics.Trace
    /// to the program's log.
    /// </summary>
    public class ReflectorCommonLogger : TraceListener
    {
        private readonly StringBuilder PendingLine = new StringBuilder();

        public static void AttachCommonLoggingInstance()
        {
            Trace.Listeners.Add(new ReflectorCommonLogger());
        }

        public override void Write(string message)
        {
            PendingLine.Append(message);
        }

        public override void WriteLine(string message)
        {
            SquirrelsCommonLogger.WriteLine("[UX] [Trace] " + PendingLine.Append(message));
            PendingLine.Clear();
        }
    }
}
