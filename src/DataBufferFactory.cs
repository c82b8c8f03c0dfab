using System;
using System.Linq;

namespace Agilent.SAPhysics.DSPSignal
{
    /// <summary>
    /// Factory class for generating common DataBuffer objects as families
    /// </summary>
    public sealed class DataBufferFactory
    {
        /// <summary>
        /// Create a nearly-bare IDataBuffer using the memory pool provided as an argument
        /// </summary>
        /// <param name="size">Size, in number of elements, of the new buffer</param>
        /// <param name="memoryPool">Memory pool from which the new buffer will be sourced</param>
        /// <returns>IDataBuffer</returns>
        public static IDataBuffer Create(int size, IMemoryPool memoryPool)
        {
            IDataBuffer buff = null;

            // Checked first, because the pool supplies both the storage and the element type.
            if (memoryPool == null)
            {
                throw new Exception("DataBufferFactory.Create() - Memory pool is null");
            }

            int offset = 0;
            // The pool's data type decides the element type of the new buffer. Any type not listed
            // here leaves the result null.
            switch (memoryPool.DataType)
            {
                case DataType.Double:
                    // The pool may return a larger shared array. The offset it reports marks where
                    // this buffer's elements begin.
                    buff = new DataBuffer<double>((double[])memoryPool.Allocate(size, out offset), size, offset, true, memoryPool);
                    break;
                case DataType.Float:
                    buff = new DataBuffer<float>((float[])memoryPool.Allocate(size, out offset), size, offset, true, memoryPool);
                    break;
                case DataType.Int:
                    buff = new DataBuffer<int>((int[])memoryPool.Allocate(size, out offset), size, offset, true, memoryPool);
                    break;
                case DataType.UInt64:
                    buff = new DataBuffer<ulong>((ulong[])memoryPool.Allocate(size, out offset), size, offset, true, memoryPool);
                    break;
            }
            
            return buff;
        }

        /// <summary>
        /// Create a set of DataBuffer objects, and a MergedDataBuffer based on the provided memory pool
        /// </summary>
        /// <param name="sizes">Array of three entries, each representing the size, in number of elements</param>
        /// <param name="memoryPool">Memory pool from which the buffers and MergedDataBuffer will be sourced</param>
        /// <returns>IDataBuffer - In the form of a MergedDataBuffer</returns>
        public static IDataBuffer Create(int[] sizes, IMemoryPool memoryPool)
        {
            IDataBuffer buff = null;

            if (memoryPool == null)
            {
                throw new Exception("DataBufferFactory.Create() - Memory pool is null");
            }
            if (sizes == null || sizes.Length < 3)
            {
                throw new Exception("DataBufferFactory.Create() - Need size specification for all three internal buffers");
            }
            
            int offset = 0;
            // The three sizes are laid end to end in one allocation: with sizes 4, 2 and 3 at
            // offset 10, the parts start at 10, 16 and 18 and use 9 elements in total.
            int size0 = sizes[0];
            int size1 = sizes[1];
            int size2 = sizes[2];
            int totalSize = size0 + size1 + size2;


            switch (memoryPool.DataType)
            {
                case DataType.Double:
                    // The three parts share this one array, so writing to one part never overlaps
                    // the others.
                    double[] doubles = (double[])memoryPool.Allocate(totalSize, out offset);
                    // Created with the non-resizable flag and without the pool, because each part
                    // is a fixed slice of a shared array.
                    DataBuffer<double> doublePart0 = new DataBuffer<double>(doubles, size0, offset, false);
                    DataBuffer<double> doublePart1 = new DataBuffer<double>(doubles, size1, offset + size0, false);
                    DataBuffer<double> doublePart2 = new DataBuffer<double>(doubles, size2, offset + size0 + size1, false);
                    // The merged buffer reports only the part currently selected, which is the
                    // first part by default.
                    buff = new MergedDataBuffer<double>(doublePart0, doublePart1, doublePart2);
                    break;
                case DataType.Float:
                    float[] floats = (float[])memoryPool.Allocate(totalSize, out offset);
                    DataBuffer<float> floatPart0 = new DataBuffer<float>(floats, size0, offset, false);
                    DataBuffer<float> floatPart1 = new DataBuffer<float>(floats, size1, offset + size0, false);
                    DataBuffer<float> floatPart2 = new DataBuffer<float>(floats, size2, offset + size0 + size1, false);
                    buff = new MergedDataBuffer<float>(floatPart0, floatPart1, floatPart2);
                    break;
                case DataType.Int:
                    int[] ints = (int[])memoryPool.Allocate(totalSize, out offset);
                    DataBuffer<int> intPart0 = new DataBuffer<int>(ints, size0, offset, false);
                    DataBuffer<int> intPart1 = new DataBuffer<int>(ints, size1, offset + size0, false);
                    DataBuffer<int> intPart2 = new DataBuffer<int>(ints, size2, offset + size0 + size1, false);
                    buff = new MergedDataBuffer<int>(intPart0, intPart1, intPart2);
                    break;
                case DataType.UInt64:
                    ulong[] ulongs = (ulong[])memoryPool.Allocate(totalSize, out offset);
                    DataBuffer<ulong> ulongPart0 = new DataBuffer<ulong>(ulongs, size0, offset, false);
                    DataBuffer<ulong> ulongPart1 = new DataBuffer<ulong>(ulongs, size1, offset + size0, false);
                    DataBuffer<ulong> ulongPart2 = new DataBuffer<ulong>(ulongs, size2, offset + size0 + size1, false);
                    buff = new MergedDataBuffer<ulong>(ulongPart0, ulongPart1, ulongPart2);
                    break;
            }

            return buff;
        }

        /// <summary>
        /// Create a new DataBuffer of the selected type
        /// </summary>
        /// <param name="size">Size, in number of elements, of the new buffer</param>
        /// <param name="dataType">Data type of the buffer</param>
        /// <returns>IDataBuffer</returns>
        public static IDataBuffer Create(int size, DataType dataType)
        {
            IDataBuffer buff = null;

            // A plain managed array is created at offset 0 with resizing allowed. Types not listed
            // give null.
            switch (dataType)
            {
                case DataType.Double:
                    buff = new DataBuffer<double>(new double[size], size, 0, true);
                    break;
                case DataType.Float:
                    buff = new DataBuffer<float>(new float[size], size, 0, true);
                    break;
                case DataType.Int:
                    buff = new DataBuffer<int>(new int[size], size, 0, true);
                    break;
            }

            return buff;
        }

        /// <summary>
        /// Create a set of three new buffers, and a MergedDataBuffer to wrap them, 
        /// of the selected type
        /// </summary>
        /// <param name="sizes">Array of three entries, each representing the size, in number of elements</param>
        /// <param name="dataType">Data type of the buffer</param>
        /// <returns>IDataBuffer</returns>
        public static IDataBuffer Create(int[] sizes, DataType dataType)
        {
            IDataBuffer buff = null;
            
            // All three sizes are needed, and entries after the third are ignored.
            if (sizes == null || sizes.Length < 3)
            {
                throw new Exception("DataBufferFactory.Create() - Need size specification for all three internal buffers");
            }

            int size0 = sizes[0];
            int size1 = sizes[1];
            int size2 = sizes[2];

            switch (dataType)
            {
                case DataType.Double:
                    // Unlike the pool-based overload, each part gets its own separate array
                    // starting at offset 0.
                    DataBuffer<double> doublePart0 = new DataBuffer<double>(new double[size0], size0, 0, true);
                    DataBuffer<double> doublePart1 = new DataBuffer<double>(new double[size1], size1, 0, true);
                    DataBuffer<double> doublePart2 = new DataBuffer<double>(new double[size2], size2, 0, true);
                    buff = new MergedDataBuffer<double>(doublePart0, doublePart1, doublePart2);
                    break;
                case DataType.Float:
                    DataBuffer<float> floatPart0 = new DataBuffer<float>(new float[size0], size0, 0, true);
                    DataBuffer<float> floatPart1 = new DataBuffer<float>(new float[size1], size1, 0, true);
                    DataBuffer<float> floatPart2 = new DataBuffer<float>(new float[size2], size2, 0, true);
                    buff = new MergedDataBuffer<float>(floatPart0, floatPart1, floatPart2);
                    break;
                case DataType.Int:
                    DataBuffer<int> intPart0 = new DataBuffer<int>(new int[size0], size0, 0, true);
                    DataBuffer<int> intPart1 = new DataBuffer<int>(new int[size1], size1, 0, true);
                    DataBuffer<int> intPart2 = new DataBuffer<int>(new int[size2], size2, 0, true);
                    buff = new MergedDataBuffer<int>(intPart0, intPart1, intPart2);
                    break;
            }

            return buff;
        }
    }
}
