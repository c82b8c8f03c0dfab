using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace Agilent.SAPhysics.DSPSignal
{
    /// <summary>
    /// Ancillary class to enumerate a signal as datapoints using PLINQ.
    /// </summary>
    public static class SignalEnumerator
    {
        /// <summary>
        /// IEnumerable extension that enumerates all NumberOfPoints points of a signal, each as a
        /// list of its DataElementsPerPoint elements, for LINQ and PLINQ.
        /// </summary>
        /// <typeparam name="T">Type of the data in the signal's buffer</typeparam>
        /// <param name="signal">Signal to provide the enumeration for</param>
        /// <returns>Enumerated collection of the signal's points</returns>
        /// <exception cref="ArrayTypeMismatchException">The object assigned to the
        /// generic type does not match the type of the data in the buffer.</exception>
        public static IEnumerable<IList<T>> Enumerate<T>(this Signal signal)
        {
            return new SignalEnumerable<T>(signal, 0, signal.NumberOfPoints);
        }

        /// <summary>
        /// IEnumerable extension that enumerates a range of a signal's points.
        /// </summary>
        /// <typeparam name="T">Type of the data in the signal's buffer</typeparam>
        /// <param name="signal">Signal to provide the enumeration for</param>
        /// <param name="start">First point to include, inclusive</param>
        /// <param name="stop">Stop point of the enumeration, exclusive</param>
        /// <returns>Enumerated collection of the signal's points</returns>
        /// <exception cref="ArrayTypeMismatchException">The object assigned to the
        /// generic type does not match the type of the data in the buffer.</exception>
        public static IEnumerable<IList<T>> Enumerate<T>(this Signal signal, int start, int stop)
        {
            return new SignalEnumerable<T>(signal, start, stop);
        }

        /// <summary>
        /// Provides a wrapper to array segments that simulates datapoints.
        /// </summary>
        private class DataPoint<T> : IList<T>
        {
            /// <summary>
            /// Holds a reference to the signal's buffer, not a copy, so later writes to the buffer
            /// show through this view.
            /// </summary>
            private T[] m_Buffer;
            private int m_Offset;
            private int m_Order;

            /// <summary>
            /// The view covers buffer[offset] to buffer[offset + order - 1]. The constructor does
            /// not check that this range lies inside the buffer.
            /// </summary>
            public DataPoint(T[] buffer, int offset, int order)
            {
                this.m_Buffer = buffer;
                this.m_Offset = offset;
                this.m_Order = order;
            }

            #region IList<T> Members

            /// <summary>
            /// Uses Equals on each element, so a null element of a reference type throws here
            /// rather than matching.
            /// </summary>
            public int IndexOf(T item)
            {
                for (int i = 0; i < m_Order; i++)
                    if (m_Buffer[m_Offset + i].Equals(item))
                        return i;

                return -1;
            }

            /// <summary>
            /// The view is fixed-size and read-only. Every mutating member throws
            /// NotSupportedException, which matches IsReadOnly returning true.
            /// </summary>
            public void Insert(int index, T item)
            {
                throw new NotSupportedException();
            }

            public void RemoveAt(int index)
            {
                throw new NotSupportedException();
            }

            public T this[int index]
            {
                get
                {
                    // The index is checked against the view's own order, not the whole buffer.
                    // Without this, an index past the point would silently read the next point's
                    // elements.
                    if ((index < 0) || (index >= m_Order))
                        throw new ArgumentOutOfRangeException();

                    return m_Buffer[m_Offset + index];
                }
                set
                {
                    throw new NotSupportedException();
                }
            }

            #endregion

            #region ICollection<T> Members

            public void Add(T item)
            {
                throw new NotSupportedException();
            }

            public void Clear()
            {
                throw new NotSupportedException();
            }

            public bool Contains(T item)
            {
                return (IndexOf(item) > -1);
            }

            /// <summary>
            /// Writes exactly Count elements starting at arrayIndex. The destination is not
            /// range-checked, so a short array throws from the array access.
            /// </summary>
            public void CopyTo(T[] array, int arrayIndex)
            {
                for (int i = 0; i < m_Order; i++)
                    array[arrayIndex + i] = m_Buffer[m_Offset + i];
            }

            public int Count
            {
                get { return m_Order; }
            }

            public bool IsReadOnly
            {
                // Reports read-only so that callers and LINQ operators do not attempt Add, Remove
                // or the indexer setter.
                get { return true; }
            }

            public bool Remove(T item)
            {
                throw new NotSupportedException();
            }

            #endregion

            #region IEnumerator implementation

            public IEnumerator<T> GetEnumerator()
            {
                return new Enumerator(this);
            }

            System.Collections.IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            /// Walks the parent's indexer, so each element read goes through its bounds check.
            /// </summary>
            private class Enumerator : IEnumerator<T>
            {
                DataPoint<T> m_Parent;
                int m_Index;

                public Enumerator(DataPoint<T> parent)
                {
                    this.m_Parent = parent;
                    Reset();
                }

                public T Current
                {
                    get { return m_Parent[m_Index]; }
                }

                public void Dispose()
                {
                    m_Parent = null;
                }

                object IEnumerator.Current
                {
                    get { return Current; }
                }

                public bool MoveNext()
                {
                    // Once past the end, it stays there, so repeated MoveNext calls keep returning
                    // false.
                    if (m_Index >= m_Parent.Count)
                        return false;

                    m_Index++;
                    return (m_Index < m_Parent.Count);
                }

                public void Reset()
                {
                    // Starts before the first element, as IEnumerator requires. Current is only
                    // valid after MoveNext has returned true.
                    this.m_Index = -1;
                }
            }

            #endregion
        }

        /**********************************************************************
         *                               SignalEnumerable<T>                  *
         **********************************************************************/
        private class SignalEnumerable<T> : OrderablePartitioner<IList<T>>, IEnumerable<IList<T>>
        {
            /// <summary>
            /// Exposes a range of the signal as points of DataElementsPerPoint elements each. It
            /// can be enumerated directly or split by PLINQ through the orderable partitioner.
            /// </summary>
            private Signal m_Signal;
            private int m_Offset;
            private int m_Length;

            /// <summary>
            /// The base flags (true, true, true) declare that keys are ordered within each
            /// partition, ordered across partitions, and normalized.
            /// </summary>
            public SignalEnumerable(Signal signal, int start, int stop)
                : base(true, true, true)
            {
                // The buffer's element type must be exactly T. For example, a float buffer
                // requested as double fails here instead of at a later cast.
                if (!(signal.Data.Buffer is T[]))
                    throw new ArrayTypeMismatchException();

                m_Signal = signal;

                // A negative start or stop counts back from NumberOfPoints. For example, with 100
                // points, stop = -1 becomes 99.
                int canonicalStart = start;
                if (start < 0)
                    canonicalStart += signal.NumberOfPoints;

                int canonicalStop = stop;
                if (stop < 0)
                    canonicalStop += signal.NumberOfPoints;

                // After normalisation it requires 0 <= start <= stop <= NumberOfPoints. A start
                // equal to stop is allowed and yields an empty length.
                if ((canonicalStart < 0) || (canonicalStop < canonicalStart) ||
                    (canonicalStop > signal.NumberOfPoints))
                    throw new ArgumentOutOfRangeException();

                // The offset is an element index into the buffer; the length counts points.
                m_Offset = signal.Data.Offset + canonicalStart * signal.DataElementsPerPoint;
                m_Length = canonicalStop - canonicalStart;
            }

            public IEnumerator<IList<T>> GetEnumerator()
            {
                return new Enumerator((T[])m_Signal.Data.Buffer, m_Offset, m_Length, m_Signal.DataElementsPerPoint);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            /// Splits m_Length points into partitionCount contiguous, rounded slices. For example,
            /// length 10 and 3 partitions give stops 3, 7 and 10, so the slices are 3, 4 and 3.
            /// </summary>
            private IList<Enumerator> GeneratePartitions(int partitionCount)
            {
                List<Enumerator> partitions = new List<Enumerator>(partitionCount);
                T[] buffer = (T[])m_Signal.Data.Buffer;
                int dataElementsPerPoint = m_Signal.DataElementsPerPoint;

                int previousStop = 0;
                for (int i = 0; i < partitionCount; i++)
                {
                    // Rounding from the cumulative fraction rather than a fixed slice size keeps
                    // the slices contiguous and makes them sum exactly to m_Length.
                    int stop = (int)Math.Round((i + 1) * (double)m_Length / partitionCount);
                    // Every partition receives m_Offset as its reference, so the keys they report
                    // share one origin and stay ordered across partitions.
                    partitions.Add(new Enumerator(buffer, m_Offset + previousStop * dataElementsPerPoint,
                        stop - previousStop, dataElementsPerPoint, m_Offset));
                    previousStop = stop;
                }

                return partitions;
            }

            public override IList<IEnumerator<IList<T>>> GetPartitions(int partitionCount)
            {
                // Both overloads share the same slicing. Enumerator implements both enumerator
                // interfaces, so it can be copied into either list.
                return new List<IEnumerator<IList<T>>>(GeneratePartitions(partitionCount));
            }

            public override IList<IEnumerator<KeyValuePair<long, IList<T>>>> GetOrderablePartitions(int partitionCount)
            {
                return new List<IEnumerator<KeyValuePair<long, IList<T>>>>(GeneratePartitions(partitionCount));
            }

            /**********************************************************************
             *                      Enumerator                                    *
             **********************************************************************/
            private class Enumerator : IEnumerator<IList<T>>, IEnumerator<KeyValuePair<long, IList<T>>>
            {
                T[] m_Buffer;
                int m_Initial;
                int m_Index;
                int m_End;
                int m_Order;
                int m_Ref;

                public Enumerator(T[] buffer, int initial, int length, int order)
                    : this(buffer, initial, length, order, 0)
                { }

                public Enumerator(T[] buffer, int initial, int length, int order, int reference)
                {
                    this.m_Buffer = buffer;
                    this.m_Initial = initial;
                    // Begins one point before the first, because MoveNext moves forward before the
                    // first read.
                    this.m_Index = initial - order;
                    // The length is in points. The end is clamped to the buffer length, so a range
                    // running past the array stops early instead of reading outside it.
                    this.m_End = Math.Min(initial + length * order, buffer.Length);
                    this.m_Order = order;
                    this.m_Ref = reference;
                }

                public IList<T> Current
                {
                    // Allocates a new view for each access. Holding on to it keeps the buffer
                    // alive.
                    get { return new DataPoint<T>(m_Buffer, m_Index, m_Order); }
                }

                KeyValuePair<long, IList<T>> IEnumerator<KeyValuePair<long, IList<T>>>.Current
                {
                    // The key is the point index relative to the reference. Dividing by the order
                    // turns an element distance into a point count.
                    get { return new KeyValuePair<long, IList<T>>((m_Index - m_Ref) / m_Order, Current); }
                }

                public void Dispose()
                {
                    this.m_Buffer = null;
                }

                object IEnumerator.Current
                {
                    get { return Current; }
                }

                public bool MoveNext()
                {
                    if (m_Index + m_Order < m_End)
                    {
                        m_Index += m_Order;
                        return true;
                    }
                    else
                        return false;
                }

                public void Reset()
                {
                    this.m_Index = m_Initial - m_Order;
                }
            }
        }
    }
}
