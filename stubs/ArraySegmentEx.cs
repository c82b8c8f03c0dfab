// Replacement for the outside memory-manager library, which can't be had here: a segment of an
// ArrayManager's shared array, with only the members that the signal library calls.
namespace Agilent.Common.MemoryManager
{
    /// <summary>
    /// A run of Length elements starting at InnerLowerBound in the manager's whole array.
    /// </summary>
    public class ArraySegmentEx<T>
    {
        private T[] m_Array;
        private int m_LowerBound;
        private int m_Length;

        internal ArraySegmentEx(T[] array, int lowerBound, int length)
        {
            m_Array = array;
            m_LowerBound = lowerBound;
            m_Length = length;
        }

        /// <summary>
        /// The manager's whole array, which may be larger than the segment and shared with other segments.
        /// </summary>
        public T[] InnerArray()
        {
            return m_Array;
        }

        /// <summary>
        /// Where the segment starts in the inner array.
        /// </summary>
        public int InnerLowerBound
        {
            get { return m_LowerBound; }
        }

        /// <summary>
        /// The segment's element count.
        /// </summary>
        public int Length
        {
            get { return m_Length; }
        }
    }
}
