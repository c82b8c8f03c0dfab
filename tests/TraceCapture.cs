/*
 * Appends all text written through Trace to a buffer from construction until disposal, adding
 * itself to the global listener list and removing itself on dispose.
 */
using System.Diagnostics;
using System.Text;

namespace DSPSignalTests
{
    /// <summary>
    /// Collects what is written through System.Diagnostics tracing while it is alive.
    /// </summary>
    internal sealed class TraceCapture : TraceListener
    {
        private readonly StringBuilder m_Text = new StringBuilder();

        public TraceCapture()
        {
            Trace.Listeners.Add(this);
        }

        public string Text
        {
            // Locks the same buffer the writers lock, so a read never sees a half-appended
            // message.
            get { lock (m_Text) { return m_Text.ToString(); } }
        }

        public override void Write(string message)
        {
            lock (m_Text) { m_Text.Append(message); }
        }

        public override void WriteLine(string message)
        {
            lock (m_Text) { m_Text.AppendLine(message); }
        }

        protected override void Dispose(bool disposing)
        {
            // Unregistering here stops later trace output from reaching this instance.
            Trace.Listeners.Remove(this);
            base.Dispose(disposing);
        }
    }
}
