using System;
using Agilent.Common.MemoryManager;

namespace Agilent.SAPhysics.DSPSignal
{
    /// <summary>
    /// Data type.
    /// </summary>
    public enum DataType
    {
        /// <summary>
        /// Invalid comes first, so a default-initialised value reads as Invalid.
        /// </summary>
        Invalid,
        Double,
        Float,
        Int,
        UInt64
    }

    /// <summary>
    /// Interface for memory pool abstraction.
    /// </summary>
    public interface IMemoryPool
    {
        /// <summary>
        /// Gets a DataType value indicating the type of data managed by this memory pool.
        /// </summary>
        DataType DataType { get; }

        /// <summary>
        /// Allocates a chunk of memory of the given size from this pool and returns a raw buffer.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <param name="newBufferOffset">The offset within the allocation where the sized buffer begins.</param>
        /// <returns>The raw buffer.</returns>
        Array Allocate(int size, out int newBufferOffset);
    }

    /// <summary>
    /// IDataBuffer is the interface implemented by all signal data buffers.
    /// </summary>
    public interface IDataBuffer
    {
        /// <summary>
        /// Gets the buffer. Note that the length of the buffer may differ from the nominal Length property, use Offset 
        /// and Length to extract a segment of this (DO NOT stride the segment).
        /// </summary>
        Array Buffer { get; }

        /// <summary>
        /// Gets the memory pool in use for allocating or (de)fragmenting storage for buffers.
        /// </summary>
        IMemoryPool MemoryPool { get; }

        /// <summary>
        /// Gets the element data type.
        /// </summary>
        DataType DataType { get; }

        /// <summary>
        /// Gets the total number of elements in this buffer (which is not stride aware).
        /// </summary>
        int Length { get; }

        /// <summary>
        /// Gets the offset to this buffer's first element.
        /// </summary>
        int Offset { get; }

        /// <summary>
        /// Gets a value indicates whether this buffer's storage is resizable.
        /// </summary>
        bool AllowResize { get; }

        /// <summary>
        /// Gives access to the data as complex values through IComplexData, exposing a real and an
        /// imaginary part per item.
        /// </summary>
        IComplexData<double> Complex { get; }

        /// <summary>
        /// A segment view of the buffer's current data as doubles.
        /// </summary>
        ArraySegmentEx<double> CurrentDoubleSegment { get; }

        /// <summary>
        /// A segment view of the buffer's current data as floats.
        /// </summary>
        ArraySegmentEx<float> CurrentFloatSegment { get; }

        /// <summary>
        /// Attempts to resize this buffer to the desired number of "points". The number of elements will be modified
        /// to be accommodted by the buffer's stride.
        /// </summary>
        /// <param name="numPoints">The number of points desired.</param>
        /// <returns>True if success, false otherwise (most likely due to the inability to resize this buffer).</returns>
        bool Resize(int numPoints);

        /// <summary>
        /// Copies all the elements from a source buffer (the source must be of the same data type).
        /// </summary>
        /// <param name="source">The source buffer.</param>
        /// <param name="numPoints">The number of points to copy. Note that this will also consider the curent active buffer (if this is an
        /// IMergedDataBuffer) and the allowable range of points in the destination stride length (which means this can be different than
        /// the number of points in either buffer).</param>
        /// <returns>A bool value indicating success or failure.</returns>
        bool CopyFrom(IDataBuffer source, int numPoints);

        /// <summary>
        /// Copies the elements from a source buffer (the source must be of the same data type) -- allowing for the possible
        /// considerations for stride of both source and destination buffers.
        /// </summary>
        /// <param name="source">The source buffer.</param>
        /// <param name="start">The starting point in this (destionation) buffer.</param>
        /// <param name="numPoints">The number of points to copy. Note that this will also consider the curent active buffer (if this is an
        /// IMergedDataBuffer) and the allowable range of points in the destination stride length (which means this can be different than
        /// the number of points in either buffer).</param>
        /// <returns>A bool value indicating success or failure.</returns>
        bool CopyFrom(IDataBuffer source, int start, int numPoints);

        /// <summary>
        /// Clone this ata buffer (the clone will have the same element data type and stride length). In addition, for 
        /// a stride length &gt; 1, the clone will share the same "datapoint container" as this buffer.
        /// </summary>
        IDataBuffer Clone();

        /// <summary>
        /// Takes an element offset and element count, matching the element-based Offset and Length
        /// rather than a number of points.
        /// </summary>
        void Zero(int offset, int len);
    }

    /// <summary>
    /// IMergedDataBuffer provides a limited management of data from two buffers that get merged into a single buffer interface.
    /// </summary>
    public interface IMergedDataBuffer : IDataBuffer
    {
        /// <summary>
        /// Gets or sets the active buffer for all IDataBuffer operations -- 0 is the original buffer, 1 is a second buffer.
        /// </summary>
        uint ActiveBuffer { get; set; }

        /// <summary>
        /// Gets or sets the thread-specific buffer for all IDataBuffer operations -- -1 is TLS disabled, otherwise the 
        /// "other" buffer to the currently active buffer.
        /// </summary>
        int ThreadBuffer { get; set; }

        /// <summary>
        /// Gets an IDataBuffer for the given buffer index. Note that this can be faster than switching the active buffer to
        /// operate on the other buffer for some operations.
        /// </summary>
        /// <param name="which">The buffer index, 0 or 1.</param>
        /// <returns>A buffer representing the other or referenced buffer, or null if the index is invalid.</returns>
        IDataBuffer GetBuffer(uint which);
    }

    /// <summary>
    /// Selects which part of a complex value an indexer reads, either the real part or the
    /// imaginary part.
    /// </summary>
    public enum IndexerType
    {
        ComplexReal,
        ComplexImaginary,
    }

    /// <summary>
    /// Both parts are settable, so an item can be used to write into the underlying storage as well
    /// as read from it.
    /// </summary>
    public interface IComplexItem<T> where T : struct
    {
        T Real { get; set; }
        T Imag { get; set; }
    }

    public interface IComplexData<T> where T : struct
    {
        IComplexItem<T> this[int index]
        {
            get;
        }
    }
}
