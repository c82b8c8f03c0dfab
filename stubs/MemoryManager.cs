// Replacement for the outside memory-manager library, which can't be had here: the list of
// segments in use, with only the members that the signal library calls.
using System.Collections.Generic;
using Agilent.Common.MemoryManager;

namespace Agilent.Physics
{
    /// <summary>
    /// Keeps the list of segments in use.
    /// </summary>
    public static class MemoryManager
    {
        private static readonly List<object> s_Allocations = new List<object>();

        public static void AddToAllocationList<T>(ArraySegmentEx<T> segment)
        {
            lock (s_Allocations)
            {
                s_Allocations.Add(segment);
            }
        }

        public static void RemoveFromAllocationList<T>(ArraySegmentEx<T> segment)
        {
            lock (s_Allocations)
            {
                s_Allocations.Remove(segment);
            }
        }
    }
}
