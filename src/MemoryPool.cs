using System;

namespace Agilent.SAPhysics.DSPSignal
{
    /// <summary>
    /// Memory pool
    /// </summary>
    public class MemoryPool<T> : IMemoryPool where T : struct
    {
        private DataType m_DataType;

        /// <summary>
        /// Construct a memory pool object
        /// </summary>
        public MemoryPool()
        {
            // Only int, float, double and ulong are supported; any other T throws from the constructor.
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
                throw new System.Exception("MemoryPool.MemoryPool() - Data type is not supported. Use int, float, UInt64, or double");
            }
        }

        /// <summary>
        /// Return the data type
        /// </summary>
        public DataType DataType
        {
            get
            {
                return m_DataType;
            }
        }

        /// <summary>
        ///  Allocate memory and return it in an array object
        /// </summary>
        public Array Allocate(int size, out int newBufferOffset)
        {
            // Each call returns a new array with offset 0; nothing is pooled or reused.
            T[] array = new T[size];
            newBufferOffset = 0;

            return array;
        }
    }
}
