// Replacement for the outside tracing library, which can't be had here, with only the member
// that the signal library calls.
using System.Diagnostics;

namespace Agilent.Physics.Logging
{
    /// <summary>
    /// Writes messages with their level through System.Diagnostics tracing.
    /// </summary>
    public static class PhysicsTrace
    {
        public static void Trace(TraceEventType eventType, string message)
        {
            System.Diagnostics.Trace.WriteLine(message, eventType.ToString());
        }
    }
}
