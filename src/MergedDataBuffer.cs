using System;
using System.Linq;

namespace Agilent.SAPhysics.DSPSignal
{
    /// <summary>
    /// MergedDataBuffer is a class for reconciling the three buffers that can be attributed to
    /// DifferenceSignal. In that case, there are the regular mainDataBuffer and two weighted
    /// buffers for the X and Y axes - in the old SA code, the three were adjacent. For posterity's 
    /// sake, the idea of replacing the old SA difference signal can be achieve with a simple Signal 
    /// class that has its databuffer field as an instance of this class, MergedDataBuffer.
    /// </summary>
    public class MergedDataBuffer<T> : IMergedDataBuffer
        where T : struct
    {
         // Constructor
        /// <summary>
        /// Constructor that takes three DataBuffer objects
        /// </summary>
        /// <param name="mainBuffer">DataBuffer for the mainBuffer</param>
        /// <param name="firstDIFBuffer">DataBuffer for the firstDIFBuffer</param>
        /// <param name="secondDIFBuffer">DataBuffer for the secondDIFBuffer</param>
        public MergedDataBuffer(DataBuffer<T> mainBuffer, DataBuffer<T> firstDIFBuffer, DataBuffer<T> secondDIFBuffer)
        {
            // Exactly three parts: 0 is the main buffer, 1 and 2 are the extra buffers.
            m_Buffers = new DataBuffer<T>[3];
            m_ActiveBuffer = 0;

            m_Buffers[0] = mainBuffer;
            m_Buffers[1] = firstDIFBuffer;
            m_Buffers[2] = secondDIFBuffer;
            
            // Null parts are allowed. The element type is taken from the first non-null part, and
            // any later part with a different type is rejected.
            for (int x = 0; x < 3; x++)
            {
                if (m_Buffers[x] != null)
                {
                    if (m_DataType == DataType.Invalid)
                    {
                        m_DataType = m_Buffers[x].DataType;
                    }
                    else if (m_DataType != m_Buffers[x].DataType)
                    {
                        throw new Exception("Mixed buffer types not supported in MergedDataBuffer");
                    }
                }
            }

            // Each thread starts at -1, meaning "use ActiveBuffer". A thread that sets
            // ThreadBuffer overrides the choice only for itself.
            m_ThreadBuffer = new System.Threading.ThreadLocal<int>(() => { return -1; });

            // Confirms that T matches the data type found in the parts. If every part is null the
            // type stays Invalid and this check throws.
            if ((typeof(T) == typeof(int) && m_DataType != Agilent.SAPhysics.DSPSignal.DataType.Int) ||
                    (typeof(T) == typeof(float) && m_DataType != Agilent.SAPhysics.DSPSignal.DataType.Float) ||
                    (typeof(T) == typeof(double) && m_DataType != Agilent.SAPhysics.DSPSignal.DataType.Double) ||
                    (typeof(T) == typeof(ulong) && m_DataType != Agilent.SAPhysics.DSPSignal.DataType.UInt64))
            {
                m_DataType = Agilent.SAPhysics.DSPSignal.DataType.Invalid;
                throw new Exception("DataBuffer.DataBuffer() - Data type is not supported. Use int, float, UInt64, or double");
            }
        }


        // Methods
        /// <summary>
        /// Clone the buffer object
        /// </summary>
        /// <returns>an IDataBuffer object that is a clone of this object</returns>
        public IDataBuffer Clone()
        {
            // The new object refers to the same three part objects, so no sample data is copied
            // and writes through either object are seen by both. It starts on the same active part.
            MergedDataBuffer<T> clone = new MergedDataBuffer<T>(m_Buffers[0], m_Buffers[1], m_Buffers[2]);
            clone.m_ActiveBuffer = m_ActiveBuffer;
            return clone;
        }
        
        /// <summary>
        /// Zero teh data in the buffer. Zeros the buffer at the current offset
        /// and for at least len samples to be stored.
        /// </summary>
        /// <param name="offset">offset to begin zeroing the buffer</param>
        /// <param name="len">length of samples to zero</param>
        public void Zero(int offset, int len)
        {
            // Only the part selected for the calling thread is zeroed; a missing part has nothing
            // to zero.
            int curBuff = this.CurrentBuffer();
            if (m_Buffers[curBuff] != null)
            {
                m_Buffers[curBuff].Zero(offset, len);
            }
        }
        
        /// <summary>
        /// Copy the data from another data buffer, allocate if the 
        /// internal buffer is not big enough.
        /// </summary>
        /// <param name="source">IDataBuffer to copy from</param>
        /// <param name="numPoints">number of points to copy into this buffer</param>
        /// <returns>true if copy succeeded, false otherwise</returns>
        public bool CopyFrom(IDataBuffer source, int numPoints)
        {
            return CopyFrom(source, 0, numPoints);
        }

        
        /// <summary>
        /// Copy the data from another data buffer, allocate if the 
        /// internal buffer is not big enough.
        /// </summary>
        /// <param name="source">IDataBuffer to copy from</param>
        /// <param name="start">first element to copy from source</param>
        /// <param name="numPoints">number of points after start to copy</param>
        /// <returns>true if copy succeeded, false otherwise</returns>
        public bool CopyFrom(IDataBuffer source, int start, int numPoints)
        {
            bool retVal = true;

            // A type mismatch makes the result false, but the copy below still proceeds.
            if (m_DataType != source.DataType)
            {
                retVal = false;
            }

            // A merged source is copied part by part, keeping the three-part layout.
            if (source.GetType() == typeof(MergedDataBuffer<T>))
            {
                MergedDataBuffer<T> newSource = source as MergedDataBuffer<T>;
                for (int i = 0; i < 3; i++)
                {
                    // A missing source part removes the matching part here as well.
                    if (newSource.m_Buffers[i] == null)
                    {
                        m_Buffers[i] = null;
                    }
                    else if (m_Buffers[i] == null)
                    {
                        // A missing part here is filled by wrapping the source's array, so this
                        // part then shares storage with the source instead of holding a copy.
                        m_Buffers[i] = new DataBuffer<T>(newSource.m_Buffers[i].TypedBuffer,
                            newSource.m_Buffers[i].Length, newSource.m_Buffers[i].Offset + start, false);
                    }
                    else
                    {
                        // An existing part is copied into, element by element.
                        m_Buffers[i].CopyFrom(newSource.m_Buffers[i], start, numPoints);
                    }
                }
            }
            else if (source.Buffer == null)
            {
                // A plain source with no array clears the main part.
                m_Buffers[0] = null;
            }
            else if (m_Buffers[0] == null)
            {
                // A plain source fills only the main part. When that part is missing it wraps the
                // source array rather than copying it.
                m_Buffers[0] = new DataBuffer<T>((T[])source.Buffer, source.Length, source.Offset + start, false);
            }
            else
            {
                m_Buffers[0].CopyFrom(source, start, numPoints);
            }
            return retVal;
        }

        /// <summary>
        /// Allow the buffer to be resized if it's too small
        /// </summary>
        /// <param name="size">new size of the buffer</param>
        /// <returns>false</returns>
        public bool Resize(int size)
        {
            // Parts are fixed slices, so resizing is refused without changing anything.
            return false;
        }


        // Internals

        private int CurrentBuffer()
        {
            // Find which buffer to reference based off of thread identification
            int thBuff = m_ThreadBuffer.Value;
            // The global choice is the fallback. A per-thread choice other than -1 takes
            // precedence.
            int basicBuff = (int)m_ActiveBuffer;

            if (thBuff != -1)
            { basicBuff = thBuff; }

            return basicBuff;
        }
        
        
        // Properties
        /// <summary>
        /// Allow reference to a DataBuffer "inside" the buffer
        /// </summary>
        /// <param name="which">0 (MainBuffer), 1 (FirstDIFBuffer), or 2 (SecondDIFBuffer)</param>
        /// <returns>Data Buffers</returns>
        public IDataBuffer GetBuffer(uint which)
        {
            // Unsigned, so one check covers the whole valid range 0 to 2.
            if (which < 3)
            {
                return m_Buffers[which];
            }
            
            throw new System.ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Complex variant allowing strongly typed indexing
        /// </summary>
        public IComplexData<double> Complex
        {
            // Complex indexing works on the part selected for the calling thread.
            get { return m_Buffers[this.CurrentBuffer()].Complex; }
        }
        
        /// <summary>
        /// Get the current double segment as defined in the memory pool
        /// </summary>
        /// <exception cref="InvalidOperationException"> is always thrown because
        /// <see cref="MergedDataBuffer{T}"/> is not a segmented memory buffer
        /// </exception>
        public Agilent.Common.MemoryManager.ArraySegmentEx<double> CurrentDoubleSegment
        {
            // Throws unconditionally, because no single segment describes three parts.
            get { throw new System.InvalidOperationException("Not supported on MergedDataBuffer"); }
        }

        /// <summary>
        /// Get the current float segment as defined in the memory pool
        /// </summary>
        /// <exception cref="InvalidOperationException"> is always thrown because
        /// <see cref="MergedDataBuffer{T}"/> is not a segmented memory buffer
        /// </exception>
        public Agilent.Common.MemoryManager.ArraySegmentEx<float> CurrentFloatSegment
        {
            get { throw new System.InvalidOperationException("Not supported on MergedDataBuffer"); }
        }

        
        /// <summary>
        /// Allow resizing
        /// </summary>
        public bool AllowResize
        {
            get { return false; }
        }

        /// <summary>
        /// Offset of the currently referenced internal buffer
        /// </summary>
        public int Offset
        {
            get 
            { 
                // Reports 0 when the selected part is missing.
                int offset = 0;
                int curBuff = this.CurrentBuffer();
                if (m_Buffers[curBuff] != null)
                {
                    offset = m_Buffers[curBuff].Offset;
                }
                
                return offset;
            }
        }

        /// <summary>
        /// Length of the currently referenced internal buffer
        /// </summary>
        public int Length
        {
            get 
            { 
                // Reports 0 when the selected part is missing, so an absent part looks empty.
                int size = 0;
                int curBuff = this.CurrentBuffer();
                if (m_Buffers[curBuff] != null)
                {
                    size = m_Buffers[curBuff].Length;
                }
                
                return size;
            }
        }


        /// <summary>
        /// The last DataType specified
        /// </summary>
        public DataType DataType
        {
            get { return m_DataType; }
        }
        
        /// <summary>
        /// Retrieve the memory pool associated with this buffer
        /// </summary>
        public IMemoryPool MemoryPool
        {
            get 
            {
                // All parts are assumed to share a pool, so the first non-null part answers for
                // all of them.
                for (int i = 0; i < m_Buffers.Length; i++)
                {
                    if (m_Buffers[i] != null)
                    {
                        return m_Buffers[i].MemoryPool;
                    }
                }
                
                return null;
            }
        }

        /// <summary>
        /// Raw memory buffer allocated by the memory pool
        /// </summary>
        public Array Buffer
        {
            get 
            {
                // Null when the selected part is missing.
                Array bufferRef = null;
                int curBuff = this.CurrentBuffer();
                if (m_Buffers[curBuff] != null)
                {
                    bufferRef = m_Buffers[curBuff].Buffer;
                }
                
                return bufferRef;
            }
        }


        /// <summary>
        /// Which buffer is considered "current" is typically determined by the
        /// cuurent thread the code is running in. For point-of-use access, this 
        /// status can be changed temporarily with a known enumeration of values.
        /// However, care should be taken with calculations that are *not* guaranteed
        /// to be thread safe, or to work as described by the point-of-use pattern
        /// of this property, all the time. There exists the possibility that this 
        /// property could be abused.
        /// </summary>
        public uint ActiveBuffer
        {
            get { return m_ActiveBuffer; }
            set
            {
                // Only values 0 to 2 are accepted. The setting affects every thread that has not
                // set its own ThreadBuffer.
                if (value >= 3)
                {
                    throw new System.ArithmeticException("Only three buffers available");
                }
                m_ActiveBuffer = value;
            }
        }
        
        /// <summary>
        /// Specific to PHY-2499, provides a thread-stable way of accessing a specific
        /// component of the merged data buffer for the minimum amount of time. This 
        /// is more granular than ActiveBuffer, which is global in scope.
        /// </summary>
        public int ThreadBuffer
        {
            get { return m_ThreadBuffer.Value; }
            set
            {
                // Values of 3 and above are rejected, but negative values pass. Setting -1 sends
                // this thread back to ActiveBuffer.
                if (value >= 3)
                {
                    throw new System.ArithmeticException("Only three buffers available");
                }
                m_ThreadBuffer.Value = value;
            }
        }



        // Fields
        private DataBuffer<T>[] m_Buffers;

        /// <summary>
        /// Stays Invalid when constructed with no non-null parts.
        /// </summary>
        private DataType m_DataType;
        
        // This is a simple trick to avoid the use of other methods of
        // configuring a variable to change it's referent between 
        // thread-safe use and use by a program in a synchronous manner.
        // ThreadID is generally thread-safe, as is "thread-local"
        // storage. However, in the more synchronous case, there may be 
        // more than one thread manipulating the data buffer, and the
        // "known known" is only available in the scope of the calculations
        // happening on the main synchronous thread. So we add "on-the-fly"
        // configuration with the ThreadBuffer member 
        private uint m_ActiveBuffer;
        /// <summary>
        /// Holds the per-thread part choice, with -1 meaning no choice made.
        /// </summary>
        private System.Threading.ThreadLocal<int> m_ThreadBuffer;

    }
}
