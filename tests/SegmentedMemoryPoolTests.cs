/*
 * Checks SegmentedMemoryPool against one ArrayManager shared by several pools. A pool holds one
 * current segment of the manager's array. Buffers and signals made from the pool follow that
 * segment, so their Offset and segment properties move when a larger request moves it. Further
 * checks cover cloning after such a move, segment access through other pools, merged UInt64
 * buffers inside a segment, and refused types and oversized requests.
 */
using System;
using System.Linq;
using Agilent.Common.MemoryManager;
using Agilent.SAPhysics.DSPSignal;
using Xunit;

namespace DSPSignalTests
{
    public class SegmentedMemoryPoolTests
    {
        [Fact]
        public void BufferFollowsThePoolsCurrentSegment()
        {
            ArrayManager<double> manager = new ArrayManager<double>(16);
            SegmentedMemoryPool<double> pool = new SegmentedMemoryPool<double>(manager);
            SegmentedMemoryPool<double> neighbour = new SegmentedMemoryPool<double>(manager);
            // -1 means no segment has been taken yet.
            Assert.Equal(-1, pool.CurrentSegmentOffset);

            DSPSignal signal = new DSPSignal(4, pool);
            // The signal's pool holds run 0 to 3, so the neighbour's four elements start at 4.
            DataBufferFactory.Create(4, neighbour);
            Assert.Equal(0, signal.Data.Offset);
            Assert.Equal(4, neighbour.CurrentSegmentOffset);

            ArraySegmentEx<double> first = pool.CurrentSegment;
            int offset;
            // A repeated request of the same size returns the same array and keeps the segment.
            Assert.Same(signal.Data.Buffer, pool.Allocate(4, out offset));
            Assert.Same(first, pool.CurrentSegment);

            // Six elements don't fit the old run. With 4 to 7 held by the neighbour, the first
            // free run of six starts at 8, and the signal's Offset follows it there.
            pool.Allocate(6, out offset);
            Assert.Equal(8, offset);
            Assert.Equal(8, signal.Data.Offset);
            Assert.Same(pool.CurrentSegment, signal.SegmentAsDouble);
            Assert.Equal(6, signal.Data.CurrentDoubleSegment.Length);

            // The released run at 0 is handed out again.
            Assert.Equal(0, manager.GetSegment(4).InnerLowerBound);
        }

        [Fact]
        public void CloneKeepsTheDataWhenItsAllocationMovesTheSegment()
        {
            ArrayManager<double> manager = new ArrayManager<double>(16);
            SegmentedMemoryPool<double> pool = new SegmentedMemoryPool<double>(manager);
            DSPSignal signal = new DSPSignal(4, pool);
            DataBufferFactory.Create(4, new SegmentedMemoryPool<double>(manager));
            DataBufferFactory.Create(6, pool);
            signal.CopyFrom(new double[] { 1, 2, 3, 4 }, 4);

            // The values were written at 8 after the move. Even so, the clone ends up at offset 0,
            // the run freed by that move, and still holds them.
            DSPSignal clone = (DSPSignal)signal.Clone();
            Assert.Equal(0, clone.Data.Offset);
            Assert.Equal(new double[] { 1, 2, 3, 4 }, clone.Data.Enumerate<double>());
        }

        [Fact]
        public void SegmentsAreRefusedForOtherPools()
        {
            DSPSignal plain = new DSPSignal(4);
            Assert.Throws<InvalidOperationException>(() => plain.SegmentAsDouble);

            // A float pool's segment is reached only through SegmentAsFloat. A plain signal, or
            // the double property, throws.
            DSPSignal floats = new DSPSignal(4, new SegmentedMemoryPool<float>(new ArrayManager<float>(8)));
            Assert.Equal(4, floats.SegmentAsFloat.Length);
            Assert.Throws<InvalidOperationException>(() => floats.SegmentAsDouble);
        }

        [Fact]
        public void UInt64PoolGivesAMergedBufferInItsSegment()
        {
            SegmentedMemoryPool<ulong> pool = new SegmentedMemoryPool<ulong>(new ArrayManager<ulong>(64));
            HistogramSignal histogram = new HistogramSignal(pool);
            // Three parts of 4 lie end to end in the segment at 0, 4 and 8. The merged buffer
            // exposes the manager's whole array.
            Assert.True(histogram.CreateMergedBuffer(new[] { 4, 4, 4 }));

            MergedDataBuffer<ulong> merged = Assert.IsType<MergedDataBuffer<ulong>>(histogram.Data);
            Assert.Equal(DataType.UInt64, merged.DataType);
            Assert.Same(pool.CurrentSegment.InnerArray(), merged.Buffer);
            Assert.Equal(new[] { 0, 4, 8 }, new uint[] { 0, 1, 2 }.Select(i => merged.GetBuffer(i).Offset - pool.CurrentSegmentOffset));
            Assert.All(new uint[] { 0, 1, 2 }, i => Assert.Equal(4, merged.GetBuffer(i).Length));

            ((DataBuffer<ulong>)merged.GetBuffer(1))[2] = ulong.MaxValue;
            // The value written at part 1's element 2 appears there and in neither neighbouring
            // part.
            Assert.Equal(ulong.MaxValue, merged.GetBuffer(1).Enumerate<ulong>().ElementAt(2));
            Assert.DoesNotContain(ulong.MaxValue, merged.GetBuffer(0).Enumerate<ulong>());
            Assert.DoesNotContain(ulong.MaxValue, merged.GetBuffer(2).Enumerate<ulong>());
        }

        [Fact]
        public void PoolRefusesUnsupportedTypesAndFullArrays()
        {
            Assert.Throws<Exception>(() => new SegmentedMemoryPool<short>(new ArrayManager<short>(4)));
            Assert.Throws<Exception>(() => new SegmentedMemoryPool<int>(null));

            SegmentedMemoryPool<int> pool = new SegmentedMemoryPool<int>(new ArrayManager<int>(4));
            // Five elements can't fit a manager of four, so the request throws.
            Assert.Throws<InvalidOperationException>(() => DataBufferFactory.Create(5, pool));
        }
    }
}
