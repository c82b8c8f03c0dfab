/*
 * Tests DataBuffer, MergedDataBuffer and DataBufferFactory by comparing their results with plain
 * arrays. A buffer is built from an array, a logical length and an offset into that array. Most
 * checks confirm that indexing, zeroing, copying, cloning and enumeration stay within the range
 * from Offset to Offset plus Length. Merged buffers lay their parts end to end in one shared
 * array, and one part is selected either for the buffer or for each thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Agilent.SAPhysics.DSPSignal;
using Xunit;

namespace DSPSignalTests
{
    public class DataBufferTests
    {
        [Fact]
        public void TypedBufferIndexesZeroesCopiesClonesAndGrows()
        {
            // The array has ten elements, with logical length 6 starting at element 2, and the
            // buffer is resizable. Index 0 maps to array[2], and the complex indexer maps point 1
            // to the pair array[4], array[5].
            DataBuffer<double> buffer = new DataBuffer<double>(new double[10], 6, 2, true);
            buffer[0] = 1.0;
            buffer[1, IndexerType.ComplexReal] = 2.0;
            buffer[1, IndexerType.ComplexImaginary] = 3.0;
            Assert.Equal(new double[] { 0, 0, 1, 0, 2, 3, 0, 0, 0, 0 }, buffer.TypedBuffer);
            Assert.Equal(3.0, buffer[3]);

            // The clone is taken before zeroing, so it must keep the 3 that Zero removes from the
            // original.
            DataBuffer<double> clone = (DataBuffer<double>)buffer.Clone();
            // Start 3 with count 10 asks for more than exists, since only logical elements 3 to 5
            // are there. The count is cut at the logical end.
            buffer.Zero(3, 10);
            Assert.Equal(new double[] { 1, 0, 2, 0, 0, 0 }, buffer.Enumerate<double>());
            Assert.Equal(new double[] { 1, 0, 2, 3, 0, 0 }, clone.Enumerate<double>());

            DataBuffer<double> copy = new DataBuffer<double>(new double[4], 4, 0, true);
            // Start 2 with count 10 leaves the clone's four elements {2, 3, 0, 0}, which exactly
            // fill the four-element target.
            Assert.True(copy.CopyFrom(clone, 2, 10));
            Assert.Equal(new double[] { 2, 3, 0, 0 }, copy.TypedBuffer);

            Assert.True(copy.Resize(8));
            Assert.Equal(8, copy.Length);
            Assert.Equal(8, copy.TypedBuffer.Length);
        }

        [Fact]
        public void IndexerRefusesPointsOutsideTheLogicalBuffer()
        {
            // The logical length is 4 at offset 2. Index 4 is refused even though array[6] exists.
            DataBuffer<int> buffer = new DataBuffer<int>(new int[10], 4, 2, true);
            Assert.Throws<IndexOutOfRangeException>(() => buffer[4]);
            Assert.Throws<IndexOutOfRangeException>(() => buffer[-1] = 1);
        }

        [Fact]
        public void CopyConvertsMixedTypesAndRefusesNothingToCopy()
        {
            DataBuffer<float> target = new DataBuffer<float>(new float[3], 3, 0, true);
            DataBuffer<int> source = new DataBuffer<int>(new int[] { 7, 8, 9 }, 3, 0, true);

            Assert.True(target.CopyFrom(source, 3));
            Assert.Equal(new float[] { 7, 8, 9 }, target.TypedBuffer);
            // Start 3 of a three-element source leaves nothing to copy, and so does a count of 0.
            // Both return false rather than throwing.
            Assert.False(target.CopyFrom(source, 3, 1));
            Assert.False(target.CopyFrom(source, 0));
            Assert.True(target.CopyFrom(target, 3));
        }

        [Fact]
        public void ResizeGrowsOnlyAndOnlyWhenAllowed()
        {
            DataBuffer<int> fixedBuffer = new DataBuffer<int>(new int[4], 4, 0, false);
            Assert.False(fixedBuffer.Resize(5));
            Assert.Equal(4, fixedBuffer.Length);

            int[] array = new int[4];
            DataBuffer<int> resizable = new DataBuffer<int>(array, 4, 0, true);
            // A request for fewer elements returns true but keeps the same array and the length 4.
            Assert.True(resizable.Resize(2));
            Assert.Same(array, resizable.TypedBuffer);
            Assert.Equal(4, resizable.Length);
        }

        [Fact]
        public void FactoryTakesTheTypeAndOffsetFromThePool()
        {
            IDataBuffer plain = DataBufferFactory.Create(5, DataType.Float);
            Assert.IsType<DataBuffer<float>>(plain);
            Assert.Equal(5, plain.Length);
            Assert.Equal(0, plain.Offset);

            IDataBuffer pooled = DataBufferFactory.Create(3, new MemoryPool<int>());
            Assert.IsType<DataBuffer<int>>(pooled);
            Assert.Equal(DataType.Int, pooled.DataType);
            Assert.True(pooled.Resize(6));
            Assert.Equal(6, pooled.Buffer.Length);
        }

        [Fact]
        public void BuffersAndPoolsRefuseUnsupportedOrMismatchedTypes()
        {
            // These all throw: an unsupported element type, a pool of another element type, a
            // length beyond the array, length 2 at offset 2 in a two-element array, and a null
            // pool. An unsupported DataType value gives null instead.
            Assert.Throws<Exception>(() => new MemoryPool<short>());
            Assert.Throws<Exception>(() => new DataBuffer<short>(new short[2], 2, 0, true));
            Assert.Throws<Exception>(() => new DataBuffer<int>(new int[2], 2, 0, true, new MemoryPool<double>()));
            Assert.Throws<Exception>(() => new DataBuffer<int>(new int[2], 3, 0, true));
            Assert.Throws<Exception>(() => new DataBuffer<int>(new int[2], 2, 2, true, new MemoryPool<int>()));
            Assert.Throws<Exception>(() => DataBufferFactory.Create(2, (IMemoryPool)null));
            Assert.Null(DataBufferFactory.Create(2, DataType.UInt64));
        }

        [Fact]
        public void MergedBufferLaysPartsEndToEndAndSelectsOne()
        {
            // Parts of 4, 2 and 3 elements share one array, at offsets 0, 4 and 4 + 2 = 6.
            IMergedDataBuffer merged = (IMergedDataBuffer)DataBufferFactory.Create(new[] { 4, 2, 3 }, new MemoryPool<double>());
            Assert.Same(merged.GetBuffer(0).Buffer, merged.GetBuffer(2).Buffer);
            Assert.Equal(new[] { 0, 4, 6 }, new uint[] { 0, 1, 2 }.Select(i => merged.GetBuffer(i).Offset));

            // Selecting part 1 makes Length and Complex refer to it, so point 0's real part is
            // array[4].
            merged.ActiveBuffer = 1;
            Assert.Equal(2, merged.Length);
            merged.Complex[0].Real = 5.0;
            Assert.Equal(5.0, ((double[])merged.Buffer)[4]);

            int otherThreadLength = 0;
            // A ThreadBuffer set on another thread applies only there. That thread sees part 2's
            // length 3, while this thread still sees part 1's length 2.
            Thread thread = new Thread(() => { merged.ThreadBuffer = 2; otherThreadLength = merged.Length; });
            thread.Start();
            thread.Join();
            Assert.Equal(3, otherThreadLength);
            Assert.Equal(2, merged.Length);

            // The clone shares the same part objects and keeps part 1 selected.
            IMergedDataBuffer clone = (IMergedDataBuffer)merged.Clone();
            Assert.Same(merged.GetBuffer(1), clone.GetBuffer(1));
            Assert.Equal(1u, clone.ActiveBuffer);
            // Zero clears only the selected part, which here is array[4].
            merged.Zero(0, 2);
            Assert.Equal(0.0, ((double[])merged.Buffer)[4]);
            Assert.False(merged.Resize(10));
        }

        [Fact]
        public void MergedCopyGoesPartByPart()
        {
            // Each source part holds part + 1 at its element 1, so copying part by part gives {0,
            // 1, 0, 2, 0, 3}.
            IMergedDataBuffer source = (IMergedDataBuffer)DataBufferFactory.Create(new[] { 2, 2, 2 }, DataType.Int);
            for (uint part = 0; part < 3; part++)
            {
                ((DataBuffer<int>)source.GetBuffer(part))[1] = (int)part + 1;
            }
            IMergedDataBuffer target = (IMergedDataBuffer)DataBufferFactory.Create(new[] { 2, 2, 2 }, new MemoryPool<int>());

            Assert.True(target.CopyFrom(source, 2));
            Assert.Equal(new[] { 0, 1, 0, 2, 0, 3 }, (int[])target.Buffer);

            // When part 0 is null, copying into the merged buffer takes the source's own array as
            // part 0.
            MergedDataBuffer<int> noMain = new MergedDataBuffer<int>(null, new DataBuffer<int>(new int[2], 2, 0, false), null);
            IDataBuffer plain = source.GetBuffer(2);
            Assert.True(noMain.CopyFrom(plain, 2));
            Assert.Same(plain.Buffer, noMain.GetBuffer(0).Buffer);
        }

        [Fact]
        public void MergedBufferRefusesBadPartsAndSelections()
        {
            // With three parts, only indexes 0 to 2 may be selected or fetched. A buffer without a
            // segmented pool has no double segment.
            IMergedDataBuffer merged = (IMergedDataBuffer)DataBufferFactory.Create(new[] { 1, 1, 1 }, DataType.Double);
            Assert.Throws<ArithmeticException>(() => merged.ActiveBuffer = 3);
            Assert.Throws<ArithmeticException>(() => merged.ThreadBuffer = 3);
            Assert.Throws<ArgumentOutOfRangeException>(() => merged.GetBuffer(3));
            Assert.Throws<InvalidOperationException>(() => merged.CurrentDoubleSegment);
            Assert.Throws<Exception>(() => DataBufferFactory.Create(new[] { 1, 1 }, DataType.Double));
            Assert.Throws<Exception>(() => new MergedDataBuffer<double>(null, null, null));
        }

        [Fact]
        public void ComplexViewReadsAndWritesPairsAfterTheOffset()
        {
            // The int buffer starts at offset 2, so complex point 1 is array[4] = 3 and array[5] =
            // 4.
            DataBuffer<int> buffer = new DataBuffer<int>(new int[] { 9, 9, 1, 2, 3, 4 }, 4, 2, true);
            IComplexItem<double> item = buffer.Complex[1];
            Assert.Equal(3.0, item.Real);
            Assert.Equal(4.0, item.Imag);

            // Doubles written to int elements are rounded to the nearest value: 6.6 becomes 7 and
            // -1.2 becomes -1.
            item.Real = 6.6;
            item.Imag = -1.2;
            Assert.Equal(new[] { 9, 9, 1, 2, 7, -1 }, buffer.TypedBuffer);
        }

        [Fact]
        public void EnumerationCoversTheLogicalBufferForLinqAndPlinq()
        {
            DataBuffer<double> buffer = new DataBuffer<double>(new double[] { 9, 1, 2, 3, 4, 5, 9 }, 5, 1, true);
            Assert.Equal(15.0, buffer.Enumerate<double>().Sum());
            // Negative bounds count back from the logical length 5, so -3 is 2 and -1 is 4. The
            // end is exclusive, which gives elements 2 and 3.
            Assert.Equal(new double[] { 3, 4 }, buffer.Enumerate<double>(-3, -1));

            // Partition keys restart at 0 for the first element of the range, not at its array
            // position.
            OrderablePartitioner<double> partitioner = (OrderablePartitioner<double>)buffer.Enumerate<double>(1, 5);
            Assert.Equal(new double[] { 4, 6, 8, 10 }, partitioner.AsParallel().AsOrdered().Select(x => x * 2));
            List<long> keys = new List<long>();
            foreach (IEnumerator<KeyValuePair<long, double>> part in partitioner.GetOrderablePartitions(3))
            {
                while (part.MoveNext()) { keys.Add(part.Current.Key); }
            }
            Assert.Equal(new long[] { 0, 1, 2, 3 }, keys);

            // (i + 1) * length passes int.MaxValue from the 2148th of 3000 partitions.
            IEnumerable<int> large = new DataBuffer<int>(new int[1000000], 1000000, 0, false).Enumerate<int>();
            // Summing all 3000 partition counts checks that each of the million elements is
            // yielded exactly once.
            Assert.Equal(1000000, ((OrderablePartitioner<int>)large).GetPartitions(3000).Sum(part => { int n = 0; while (part.MoveNext()) { n++; } return n; }));
        }

        [Fact]
        public void EnumerationRefusesWrongTypesAndRanges()
        {
            DataBuffer<double> buffer = new DataBuffer<double>(new double[4], 4, 0, true);
            // The type argument must match the element type. A start after the end, an end beyond
            // the length, or a start too far back all throw. An equal start and end gives an empty
            // range.
            Assert.Throws<ArrayTypeMismatchException>(() => buffer.Enumerate<float>());
            Assert.Throws<ArgumentOutOfRangeException>(() => buffer.Enumerate<double>(3, 2));
            Assert.Throws<ArgumentOutOfRangeException>(() => buffer.Enumerate<double>(0, 5));
            Assert.Throws<ArgumentOutOfRangeException>(() => buffer.Enumerate<double>(-5, 2));
            Assert.Empty(buffer.Enumerate<double>(2, 2));
        }
    }
}
