using System;
using Agilent.Physics;
using Agilent.Common.MemoryManager;

namespace Agilent.SAPhysics.DSPSignal
{
    /// <summary>
    /// Tailor-made memory pool intended for use with a signal histogram. This memory
    /// pool has the ability to describe a current segment in the histogram in terms of
    /// position within segment, number of points per segment, etc.
    /// </summary>
    /// <typeparam name="T">int, ulong, float, or double</typeparam>
    public class SegmentedMemoryPool<T> : IMemoryPool
        where T : struct
    {
        /// <summary>
        /// Constructor, initializes the segment manager and data type
        /// </summary>
        /// <param name="segmentManager">the segment manager to use for data storage</param>
        public SegmentedMemoryPool(ArrayManager<T> segmentManager)
        {
            // The element type is fixed by T. Only int, float, double and ulong are supported.
            if (typeof(T) == typeof(int))
            {
                m_DataType = DataType.Int;
            }
            else if (typeof(T) == typeof(float))
            {
                m_DataType = DataType.Float;
            }
            else if (typeof(T) == typeof(double))
            {
                m_DataType = DataType.Double;
            }
            else if (typeof(T) == typeof(ulong))
            {
                m_DataType = DataType.UInt64;
            }
            else
            {
                m_DataType = DataType.Invalid;
                throw new Exception("SegmentedMemoryPool.SegmentedMemoryPool() - Data type is not supported. Use int, float, UInt64, or double");
            }

            // Checked after the type check, so an unsupported T is reported first.
            if (segmentManager == null)
            {
                throw new Exception("SegmentedMemoryPool.SegmentedMemoryPool() - Segment manager is null");
            }

            m_SegmentManager = segmentManager;
            
            // No segment exists until the first Allocate, so CurrentSegmentOffset reports -1 until
            // then.
            m_CurrentSegment = null;
        }
            
        /// <summary>
        /// Data type for this memory buffer
        /// </summary>
        public DataType DataType
        {
            get { return m_DataType; }
        }
        
        /// <summary>
        /// Offset of the current segment
        /// </summary>
        public int CurrentSegmentOffset
        {
            get
            {
                // -1 means nothing has been allocated yet.
                int offset = -1;
                
                if (m_CurrentSegment != null)
                {
                    offset = m_CurrentSegment.InnerLowerBound;
                }
                
                return offset;
            }
        }

        /// <summary>
        /// The current segment managed by the array manager
        /// </summary>
        public ArraySegmentEx<T> CurrentSegment
        {
            get { return m_CurrentSegment; }
        }

        /// <summary>
        /// Allocate some raw memory
        /// </summary>
        /// <param name="size">size in number of elements</param>
        /// <param name="newBufferOffset">output: offset of the new buffer in the array</param>
        /// <returns>array of raw allocated memory</returns>
        public Array Allocate(int size, out int newBufferOffset)
        {
            if (m_CurrentSegment != null)
            {
                // A request of the same size reuses the current segment and its array, so repeated
                // allocations of one size hand back the same storage.
                if (m_CurrentSegment.Length == size && m_CurrentSegment.InnerArray() != null)
                {
                    T[] storedRef = m_CurrentSegment.InnerArray();
                    newBufferOffset = m_CurrentSegment.InnerLowerBound;
                    
                    return storedRef;
                }
                else
                {
                    // Any other size releases the current segment from the manager and from the
                    // allocation list before a new one is taken. Buffers still pointing at the old
                    // segment then see released storage.
                    m_SegmentManager.ClearSegment(m_CurrentSegment);
                    Agilent.Physics.MemoryManager.RemoveFromAllocationList<T>(m_CurrentSegment);
                }
            }
                        
            // note: the segment manager may return a larger array than requested,
            // The remaining portion of the array is not visible to customers and makes
            // quick iteration easier here
            m_CurrentSegment = m_SegmentManager.GetSegment(size);
            
            // Each new segment is registered, to match the removal done when a segment is
            // replaced.
            Agilent.Physics.MemoryManager.AddToAllocationList<T>(m_CurrentSegment);
            
            T[] retVal = m_CurrentSegment.InnerArray();
            // The offset is where this segment starts in the manager's array, which may be shared
            // with other segments.
            newBufferOffset = m_CurrentSegment.InnerLowerBound;
            
            return retVal;
        }
        
        private ArrayManager<T> m_SegmentManager;
        private DataType m_DataType;
        private ArraySegmentEx<T> m_CurrentSegment;
    }
}
