// Replacement for the outside memory-manager library, which can't be had here: shares out one
// array in segments, with only the members that the signal library calls.
using System;

namespace Agilent.Common.MemoryManager
{
    /// <summary>
    /// Hands out runs of one array of a fixed capacity as segments, and takes them back.
    /// </summary>
    public class ArrayManager<T>
    {
        private T[] m_Array;
        private bool[] m_InUse;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="capacity">number of elements of the one array that is shared out</param>
        public ArrayManager(int capacity)
        {
            m_Array = new T[capacity];
            m_InUse = new bool[capacity];
        }

        /// <summary>
        /// Hands out the first free run of size elements.
        /// </summary>
        /// <exception cref="InvalidOperationException">no free run of that size is left</exception>
        public ArraySegmentEx<T> GetSegment(int size)
        {
            lock (m_InUse)
            {
                int runStart = 0;
                for (int i = 0; i < m_InUse.Length && i - runStart < size; i++)
                {
                    if (m_InUse[i])
                    {
                        runStart = i + 1;
                    }
                }

                if (size < 0 || runStart + size > m_InUse.Length)
                {
                    throw new InvalidOperationException("ArrayManager.GetSegment() - No free run of " + size + " elements in an array of " + m_Array.Length);
                }

                for (int i = runStart; i < runStart + size; i++)
                {
                    m_InUse[i] = true;
                }

                return new ArraySegmentEx<T>(m_Array, runStart, size);
            }
        }

        /// <summary>
        /// Releases a segment's run, so that a later GetSegment can hand it out again.
        /// </summary>
        public void ClearSegment(ArraySegmentEx<T> segment)
        {
            lock (m_InUse)
            {
                for (int i = segment.InnerLowerBound; i < segment.InnerLowerBound + segment.Length; i++)
                {
                    m_InUse[i] = false;
                }
            }
        }
    }
}
