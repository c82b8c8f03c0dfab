using System;
using System.Linq;


namespace Agilent.SAPhysics.DSPSignal
{
    /// <summary>
    /// Data buffer that is agnostic of segmented
    /// memory buffers. This defers control of an array to a memory pool,
    /// in addition to controlling the raw pointer to allow multiple buffer types
    /// to manage the same raw array using different reduced subsets.
    /// </summary>
    public class DataBuffer<T> : IDataBuffer
        where T : struct
    {
        /// <summary>
        /// Constructor with an existing array, typically for unmanaged memory
        /// </summary>
        /// <param name="buffer">the array of raw memory</param>
        /// <param name="length">number of points to allocate from the array</param>
        /// <param name="offset">offset into the raw array to begin allocating from</param>
        /// <param name="allowResize">true indicates buffer length may change, false indicates data buffer length is fixed</param>
        public DataBuffer(T[] buffer, int length, int offset, bool allowResize)
        {
            // The element type is taken from T. This constructor accepts int, float, double and ulong.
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
                throw new Exception("DataBuffer.DataBuffer() - Data type is not supported. Use int, float, UInt64, or double");
            }
            
            if (buffer == null)
            {
                throw new Exception("DataBuffer.DataBuffer() - Buffer is null");
            }
            // Length is checked against the whole array, not against the space left after the
            // offset.
            if (buffer.Length < length)
            {
                throw new Exception("DataBuffer.DataBuffer() - Length exceeds size of buffer");
            }
            if (offset < 0 || offset > buffer.Length)
            {
                throw new Exception("DataBuffer.DataBuffer() - Offset is not within the bounds of the buffer");
            }
            
            m_Buffer = buffer;
            m_Length = length;
            m_Offset = offset;
            m_AllowResize = allowResize;
            // Without a pool argument, a plain pool of T is used for Resize and Clone.
            m_MemoryPool = new MemoryPool<T>();
        }

        /// <summary>
        /// Overloaded ctor that allows usage of an IMemoryPool object
        /// </summary>
        /// <param name="buffer">the array of raw memory</param>
        /// <param name="length">number of points to allocate from the array</param>
        /// <param name="offset">offset into the raw array to begin allocating from</param>
        /// <param name="allowResize">true indicates buffer length may change, false indicates data buffer length is fixed</param>
        /// <param name="memoryPool">memory pool to use for raw memory management</param>
        public DataBuffer(T[] buffer, int length, int offset, bool allowResize, IMemoryPool memoryPool)
        {
            // The same types as the constructor without a pool.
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
                throw new Exception("DataBuffer.DataBuffer() - Data type is not supported. Use int, float, UInt64, or double");
            }
            
            if (buffer == null)
            {
                throw new Exception("DataBuffer.DataBuffer() - Buffer is null");
            }
            if (buffer.Length < length)
            {
                throw new Exception("DataBuffer.DataBuffer() - Length exceeds size of buffer");
            }
            // Here the offset must point at a real element, so an offset equal to the array length
            // is rejected.
            if (offset < 0 || offset >= buffer.Length)
            {
                throw new Exception("DataBuffer.DataBuffer() - Offset is not within the bounds of the buffer");
            }
            if (memoryPool == null)
            {
                throw new Exception("DataBuffer.DataBuffer() - Memory pool is null");
            }
            
            // The pool has to produce arrays of T, otherwise later casts of its allocations would
            // fail.
            if (memoryPool.DataType != m_DataType)
            {
                throw new Exception("DataBuffer.DataBuffer() - Memory pool data type does not equal buffer data type");
            }

            m_Buffer = buffer;
            m_Length = length;
            m_Offset = offset;
            m_AllowResize = allowResize;
            m_MemoryPool = memoryPool;
        }


        /// <summary>
        /// Raw memory buffer allocated by the memory pool
        /// </summary>
        public Array Buffer
        {
            get
            {
                return m_Buffer;
            }
        }
        
        /// <summary>
        /// Retrieve the memory pool associated with this buffer
        /// </summary>
        public IMemoryPool MemoryPool
        {
            get
            {
                return m_MemoryPool;
            }
        }
        
        /// <summary>
        /// Data type for this memory buffer
        /// </summary>
        public DataType DataType
        {
            get
            {
                return m_DataType;
            }
        }
        
        /// <summary>
        /// Length of the buffer
        /// </summary>
        public int Length
        {
            get
            {
                return m_Length;
            }
        }

        /// <summary>
        /// Complex variant allowing strongly typed indexing
        /// </summary>
        public IComplexData<double> Complex
        {
            get
            {
                // A new wrapper on every access. The double type parameter only fixes the type
                // handed to callers, while element storage stays T.
                return new ComplexData<double, T>(this);
            }
        }
        
        /// <summary>
        /// Get the current double segment as defined in the memory pool
        /// </summary>
        /// <exception cref="InvalidOperationException">is thrown if the memory pool
        /// is not a segmented memory buffer or it uses the wrong underlying data type</exception>
        public Agilent.Common.MemoryManager.ArraySegmentEx<double> CurrentDoubleSegment
        {
            get
            {
                // Only a pool segmented over double can answer. Any other pool throws.
                if (m_MemoryPool is SegmentedMemoryPool<double>)
                {
                    return ((SegmentedMemoryPool<double>)m_MemoryPool).CurrentSegment;
                }
                else
                {
                    throw new InvalidOperationException("Not a segmented memory buffer or wrong base generic type");
                }
            }
        }
        
        /// <summary>
        /// Get the current float segment as defined in the memory pool
        /// </summary>
        /// <exception cref="InvalidOperationException">is thrown if the memory pool
        /// is not a segmented memory buffer or it uses the wrong underlying data type</exception>
        public Agilent.Common.MemoryManager.ArraySegmentEx<float> CurrentFloatSegment
        {
            get
            {
                if (m_MemoryPool is SegmentedMemoryPool<float>)
                {
                    return ((SegmentedMemoryPool<float>)m_MemoryPool).CurrentSegment;
                }
                else
                {
                    throw new InvalidOperationException("Not a segmented memory buffer or wrong base generic type");
                }
            }
        }
        
        /// <summary>
        /// Offset of the buffer
        /// </summary>
        public int Offset
        {
            get 
            {
                // With a segmented pool the offset follows the pool's current segment and is
                // refreshed on every read. Before the pool's first allocation that offset is -1.
                if (m_MemoryPool is SegmentedMemoryPool<T>)
                {
                    m_Offset = ((SegmentedMemoryPool<T>)m_MemoryPool).CurrentSegmentOffset;
                }
                
                return m_Offset;
            }
        }

        /// <summary>
        /// True if it's ok to resize the buffer, false if not
        /// </summary>
        public bool AllowResize
        {
            get
            {
                return m_AllowResize;
            }
        }
        
        /// <summary>
        /// Access to the buffer as an array of the generic type
        /// </summary>
        public T[] TypedBuffer
        {
            get
            {
                return m_Buffer;
            }
        }

        /// <summary>
        /// Indexer into the data buffer
        /// </summary>
        /// <param name="index">The requested index</param>
        /// <returns>Value referenced by the requested index</returns>
        public T this[int index]
        {
            get
            {
                // Bounds are checked against the logical length, not the array, so neighbouring
                // slices of a shared array cannot be reached.
                if (index < 0 || index >= Length)
                {
                    throw new IndexOutOfRangeException();
                }
                // Reads the offset each time, so segment moves in a segmented pool are followed.
                return m_Buffer[Offset + index];
            }
            set
            {
                if (index < 0 || index >= Length)
                {
                    throw new IndexOutOfRangeException();
                }
                
                m_Buffer[Offset + index] = value;
            }
        }
        
        /// <summary>
        /// Indexer into the data buffer. See the enumerated IndexerType
        /// for further understanding of its use
        /// </summary>
        /// <param name="index">The requested index</param>
        /// <returns>Value referenced by the requested index</returns>
        public T this[int index, IndexerType type]
        {
            get
            {
                switch (type)
                {
                    case IndexerType.ComplexReal:
                        // Complex pair i occupies elements 2i and 2i+1. These indexers check no
                        // bounds, so only the array itself limits them.
                        index = index * 2;
                        break;
                    case IndexerType.ComplexImaginary:
                        index = index * 2 + 1;
                        break;
                }

                return m_Buffer[Offset + index];
            }
            set
            {
                switch (type)
                {
                    case IndexerType.ComplexReal:
                        index = index * 2;
                        break;
                    case IndexerType.ComplexImaginary:
                        index = index * 2 + 1;
                        break;
                }

                m_Buffer[Offset + index] = value;
            }
        }

        
        /// <summary>
        /// Changes the length of the buffer. If allowResize is true for this object, this
        /// method deletes existing memory, if any, and allocates new memory of the requested
        /// size.
        /// </summary>
        /// <param name="size">In case of reallocation, the new test length</param>
        /// <returns>true, if the allocation was not needed, or the allocation succeeded, false otherwise</returns>
        public bool Resize(int size)
        {
            bool retval = true;

            // Only growth triggers reallocation. Shrinking requests keep the current buffer and
            // still return true.
            if (m_Length < size)
            {
                if (m_AllowResize)
                {
                    // The new memory comes from the pool, and old contents are not carried over.
                    // Offset is replaced by the pool's value.
                    m_Buffer = (T[])m_MemoryPool.Allocate(size, out m_Offset);
                    m_Length = size;
                }
                else
                {
                    retval = false;
                }
            }

            return retval;
        }
        
        /// <summary>
        /// Clone the data buffer
        /// </summary>
        /// <returns>IDataBuffer object cloned from this signal</returns>
        public IDataBuffer Clone()
        {
            int offset = 0;
            IDataBuffer source = this;
            if (m_MemoryPool is SegmentedMemoryPool<T>)
            {
                // The data is taken first: the allocation below may move the pool's current
                // segment, and this buffer's Offset follows it.
                DataBuffer<T> snapshot = new DataBuffer<T>(new T[m_Length], m_Length, 0, false);
                snapshot.CopyFrom(this, m_Length);
                source = snapshot;
            }
            // The copy keeps the same pool and resize setting.
            DataBuffer<T> retData = new DataBuffer<T>(
                (T[])m_MemoryPool.Allocate(m_Length, out offset), 
                m_Length, offset, m_AllowResize, m_MemoryPool);
            
            retData.CopyFrom(source, m_Length);
            
            return retData;
        }

        /// <summary>
        /// Copy into the internal buffer from a source buffer. The memory space
        /// indicated by this object must be allocated prior to this operation
        /// </summary>
        /// <param name="source">Object containing the memory buffer to copy from</param>
        /// <param name="numPoints">Number of points to copy from the other object</param>
        public bool CopyFrom(IDataBuffer source, int numPoints)
        {
            return CopyFrom(source, 0, numPoints);
        }
        
        
        /// <summary>
        /// Copy into the internal buffer from a source buffer. The memory space
        /// indicated by this object must be allocated prior to this operation
        /// </summary>
        /// <param name="source">Object containing the memory buffer to copy from</param>
        /// <param name="start">First point of the source object to copy</param>
        /// <param name="numPoints">Number of points to copy from the other object</param>
        public bool CopyFrom(IDataBuffer source, int start, int numPoints)
        {
            bool retVal = true;

            // Positions are computed from the source's offset, so start counts from the source's
            // logical start.
            int srcStart = source.Offset + start;
            int availableSrc = source.Length - start;
            // Copies the smallest of the destination length, the source elements left after start,
            // and numPoints. For example, Length 8, source length 10, start 4 and numPoints 20
            // copy 6.
            int numToCopy = Math.Min(Math.Min(m_Length, availableSrc), numPoints);

            // Copying from itself does nothing and reports success.
            if (this != source)
            {
                // Missing arrays or nothing to copy give false and leave the data unchanged.
                if (m_Buffer == null || source.Buffer == null || numToCopy <= 0)
                {
                    retVal = false;
                }
                else if (m_DataType != source.DataType)
                {
                    // Mixed element types go through Convert one element at a time, which is
                    // slower than the block copy below.
                    for (int i = 0; i < numToCopy; i++)
                    {
                        m_Buffer[Offset + i] = (T)Convert.ChangeType(source.Buffer.GetValue(srcStart + i), typeof(T));
                    }
                }
                else
                {
                    Array.Copy(source.Buffer, srcStart, m_Buffer, Offset, numToCopy);
                }
            }

            return retVal;
        }
        
        /// <summary>
        /// Zero teh data in the buffer. Zeros the buffer at the current offset
        /// and for at least len samples to be stored.
        /// </summary>
        /// <param name="offset">offset to begin zeroing the buffer</param>
        /// <param name="len">lenght of samples to zero</param>
        public void Zero(int offset, int len)
        {
            // The length is clipped so zeroing stops at the end of the logical buffer: Length 8,
            // offset 6 and len 5 clear 2 elements.
            if (offset + len > m_Length)
            {
                len = m_Length - offset;
            }
            
            Array.Clear(m_Buffer, Offset + offset, len);
        }
        
        private T[] m_Buffer;
        private IMemoryPool m_MemoryPool;
        private DataType m_DataType;
        private int m_Length;
        private int m_Offset;
        private bool m_AllowResize;
    }
}
