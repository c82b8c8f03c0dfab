using System;

namespace Agilent.SAPhysics.DSPSignal
{
    /// <summary>
    /// This class represents a complex number which is an [real, imaginary] 
    /// pair that is stored in adjacent data elements of a data array 
    /// containing an even number of real values. Not to be confused 
    /// with an IQ data pair which is stored in separate I and Q 
    /// arrays. The real and imaginary elements are not addressable 
    /// directly because there is no such overloaded [] indexer. 
    /// The construct [i].real in C# maps to the practice of complex
    /// indexing in FORTRAN, which is based on an array declared as an 
    /// array of a complex number structure.
    /// 
    /// This class uses generic types that are left to specification by 
    /// the user. The generic types are constrained to of type 'struct' 
    /// and hence will be value types - not primitive types, strictly speaking, 
    /// but something akin to it, as System.Int32 vs its alias int.
    /// </summary>
    /// <typeparam name="T">.Net complex type that the user wants as the real/imag type</typeparam>
    /// <typeparam name="U">Type of real/imag within the data buffer</typeparam>
    public class ComplexItem<T, U> : IComplexItem<T>
        where T : struct
        where U : struct
    {
        /// <summary>
        /// Index of the complex pair, not of the element. Element positions are Index*2 for the
        /// real part and Index*2+1 for the imaginary part.
        /// </summary>
        private int m_Index;
        private IDataBuffer m_Buffer;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bufferIn">Base data buffer</param>
        public ComplexItem(IDataBuffer bufferIn)
        {
            // Keeps a reference to the buffer, so values are always read from its current Buffer
            // and Offset.
            m_Buffer = bufferIn;
        }
        
        /// <summary>
        /// Index
        /// </summary>
        internal int Index
        {
           // Write-only and set only by ComplexData's indexer, which moves this one accessor from
           // pair to pair.
           set { m_Index = value; }
        }
        
        /// <summary>
        /// Real part of the number
        /// </summary>
        public T Real
        {
            get 
            {
                // Pair 3 at buffer offset 10 reads the real part from element 16.
                // Convert.ChangeType turns the stored U into the requested T.
                return (T)Convert.ChangeType(m_Buffer.Buffer.GetValue(m_Index * 2 + m_Buffer.Offset), typeof(T));
            }
            set 
            {
                // The value is converted to the buffer's element type before storing, so narrowing
                // rules of Convert apply, such as rounding when U is int.
                m_Buffer.Buffer.SetValue(Convert.ChangeType(value, typeof(U)), m_Index * 2 + m_Buffer.Offset);
            }
        }
        
        /// <summary>
        /// Imaginary part of the number
        /// </summary>
        public T Imag
        {
            get
            {
                // The imaginary part sits one element after the real part: pair 3 at offset 10 is
                // element 17.
                return (T)Convert.ChangeType(m_Buffer.Buffer.GetValue(m_Index * 2 + 1 + m_Buffer.Offset), typeof(T));
            }
            set
            {
                m_Buffer.Buffer.SetValue(Convert.ChangeType(value, typeof(U)), m_Index * 2 + 1 + m_Buffer.Offset);
            }
        }
    }
    
    /// <summary>
    /// Class designed to enable a strongly typed indexer in your signal 
    /// classes, similar to the .Layout-> in MFC, or the FlexData in SA's FORTRAN code.
    /// </summary>
    public class ComplexData<T, U> : IComplexData<T>
        where T : struct
        where U : struct
    {
        /// <summary>
        /// Kept so the accessor can be created lazily on first indexing.
        /// </summary>
        private IDataBuffer m_Buffer;
        private ComplexItem<T, U> m_ItemAccessor;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bufferIn">Base data buffer</param>
        public ComplexData(IDataBuffer bufferIn)
        {
            m_Buffer = bufferIn;
        }
        
        /// <summary>
        /// Indexer
        /// </summary>
        public IComplexItem<T> this[int index]
        {
            get
            {
                // One accessor is created once and reused, so indexing does not allocate per
                // element.
                if (m_ItemAccessor == null)
                {
                    m_ItemAccessor = new ComplexItem<T,U>(m_Buffer);
                }

                // Every indexing call retargets the same shared object, so an item kept from an
                // earlier index now points at the newest index. Read or write it before indexing
                // again, and do not share one ComplexData between threads.
                m_ItemAccessor.Index = index;
                return m_ItemAccessor;
            }
        }
    }
}
