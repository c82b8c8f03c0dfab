using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;

namespace Agilent.SAPhysics.DSPSignal
{
    /// <summary>
    /// Used to make a data buffer enumerated like a collection
    /// in C#
    /// </summary>
    public static class DataBufferEnumerator
    {
        /// <summary>
        /// IEnumerable extension that allows the use of LINQ expressions on a
        /// buffer. For example: var max = myData.Max(), or <br />
        /// from value in myData where value &lt; 0 select value
        /// </summary>
        /// <typeparam name="T">Type of the data in the buffer</typeparam>
        /// <param name="data">Buffer to provide the enumeration for</param>
        /// <returns>Enumerated collection of the data in the buffer</returns>
        /// <exception cref="ArrayTypeMismatchException">The object assigned to the
        /// generic type does not match the type of the data in the buffer.</exception>
        public static IEnumerable<T> Enumerate<T>(this IDataBuffer data)
        {
            // Covers the whole logical buffer, from 0 up to Length.
            return new DataBufferEnumerable<T>(data, 0, data.Length);
        }

        /// <summary>
        /// IEnumerable extension that allows the use of LINQ expressions on a
        /// portion of a buffer. For example: var max = myData.Max(), or <br />
        /// from value in myData where value &lt; 0 select value
        /// </summary>
        /// <typeparam name="T">Type of the data in the buffer</typeparam>
        /// <param name="data">Buffer to provide the enumeration for</param>
        /// <param name="start">First point to include in the array, inclusive</param>
        /// <param name="stop">Stop point of the enumeration, exclusive</param>
        /// <returns>Enumerated collection of the data in the buffer</returns>
        /// <exception cref="ArrayTypeMismatchException">The object assigned to the
        /// generic type does not match the type of the data in the buffer.</exception>
        public static IEnumerable<T> Enumerate<T>(this IDataBuffer data, int start, int stop)
        {
            return new DataBufferEnumerable<T>(data, start, stop);
        }

        /// <summary>
        /// Both a plain sequence and an orderable partitioner, so the same object can feed foreach,
        /// LINQ or Parallel.ForEach. The base flags declare key-ordered partitions, keys ordered
        /// within a partition and normalized keys.
        /// </summary>
        private class DataBufferEnumerable<T> : OrderablePartitioner<T>, IEnumerable<T>
        {
            IDataBuffer m_Data;
            int m_Offset;
            int m_Length;

            public DataBufferEnumerable(IDataBuffer data, int start, int stop)
                : base(true, true, true)
            {
                // Checked up front so a wrong T fails at creation with ArrayTypeMismatchException
                // rather than at the first read.
                if (!(data.Buffer is T[])) { throw new ArrayTypeMismatchException(); }

                m_Data = data;
                int s = start;
                // Negative bounds count back from the end: with Length 10, start -3 becomes 7.
                if (start < 0) { s += data.Length; }
                int e = stop;
                if (stop < 0) { e += data.Length; }
                // After wrapping, the range must satisfy 0 <= start <= stop <= Length. An empty
                // range (start equal to stop) is allowed.
                if (s < 0 || e < s || e > data.Length) { throw new ArgumentOutOfRangeException(); }

                // Stored as an absolute array index, because the enumerators index the raw array
                // directly.
                m_Offset = s + data.Offset;
                m_Length = e - s;
            }

            public IEnumerator<T> GetEnumerator()
            {
                // Each call returns a fresh enumerator, so several enumerations can run
                // independently.
                return new Enumerator((T[])m_Data.Buffer, m_Offset, m_Length);
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            private IList<Enumerator> GeneratePartitions(int partitionCount)
            {
                List<Enumerator> partitions = new List<Enumerator>(partitionCount);

                int start = 0;
                for (int i = 0; i < partitionCount; i++)
                {
                    // Boundaries are rounded shares of the length, so partitions differ by at most
                    // one element and the last one ends exactly at m_Length. For 10 items over 3
                    // partitions the ends are 3, 7 and 10, giving sizes 3, 4 and 3.
                    int end = (int)Math.Round((i + 1) * (double)m_Length / partitionCount);
                    // The range start is passed as the reference point, so the keys of orderable
                    // partitions count from 0 at the start of the range.
                    partitions.Add(new Enumerator((T[])m_Data.Buffer, m_Offset + start, end - start, m_Offset));
                    start = end;
                }

                return partitions;
            }

            public override IList<IEnumerator<T>> GetPartitions(int partitionCount)
            {
                // The same enumerator objects serve both partition forms, because Enumerator
                // implements both interfaces.
                return GeneratePartitions(partitionCount).Cast<IEnumerator<T>>().ToList();
            }

            public override IList<IEnumerator<KeyValuePair<long, T>>> GetOrderablePartitions(int partitionCount)
            {
                return GeneratePartitions(partitionCount).Cast<IEnumerator<KeyValuePair<long, T>>>().ToList();
            }

            private class Enumerator : IEnumerator<T>, IEnumerator<KeyValuePair<long, T>>
            {
                T[] m_Buffer;
                int m_Initial;
                int m_Index;
                int m_End;

                int m_Ref;

                public Enumerator(T[] buffer, int initial, int length)
                    : this(buffer, initial, length, 0)
                {

                }

                public Enumerator(T[] buffer, int initial, int length, int reference)
                {
                    m_Buffer = buffer;
                    m_Initial = initial;
                    // Begins one before the first element, because MoveNext moves forward before
                    // the first read.
                    m_Index = initial - 1;
                    // Capped at the array length, so a range running past the array stops at its
                    // end instead of throwing.
                    m_End = Math.Min(initial + length, buffer.Length);
                    m_Ref = reference;
                }

                public T Current
                {
                    get { return m_Buffer[m_Index]; }
                }

                KeyValuePair<long, T> IEnumerator<KeyValuePair<long, T>>.Current 
                {
                    // The key is the position relative to the range start: with range start 20,
                    // element 23 gets key 3.
                    get { return new KeyValuePair<long, T>(m_Index - m_Ref, Current); }
                }

                public void Dispose()
                {
                    // After Dispose, reading Current throws, because the array reference is gone.
                    m_Buffer = null;
                }

                object System.Collections.IEnumerator.Current
                {
                    get { return Current; }
                }

                public bool MoveNext()
                {
                    // Advances only while the next index stays below the end, so the last element
                    // is m_End - 1.
                    if (m_Index + 1 < m_End)
                    {
                        m_Index++;
                        return true;
                    }

                    return false;
                }

                public void Reset()
                {
                    // Returns to the position before the first element, so the next MoveNext
                    // starts the pass again.
                    m_Index = m_Initial - 1;
                }
            }
        }
    }
}
