using System;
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
            Assert.Equal(-1, pool.CurrentSegmentOffset);

            DSPSignal signal = new DSPSignal(4, pool);
            DataBufferFactory.Create(4, neighbour);
            Assert.Equal(0, signal.Data.Offset);
            Assert.Equal(4, neighbour.CurrentSegmentOffset);

            ArraySegmentEx<double> first = pool.CurrentSegment;
            int offset;
            Assert.Same(signal.Data.Buffer, pool.Allocate(4, out offset));
            Assert.Same(first, pool.CurrentSegment);

            pool.Allocate(6, out offset);
            Assert.Equal(8, offset);
            Assert.Equal(8, signal.Data.Offset);
            Assert.Same(pool.CurrentSegment, signal.SegmentAsDouble);
            Assert.Equal(6, signal.Data.CurrentDoubleSegment.Length);

            // The released run at 0 is handed out again.
            Assert.Equal(0, manager.GetSegment(4).InnerLowerBound);
        }

        [Fact]
        public void SegmentsAreRefusedForOtherPools()
        {
            DSPSignal plain = new DSPSignal(4);
            Assert.Throws<InvalidOperationException>(() => plain.SegmentAsDouble);

            DSPSignal floats = new DSPSignal(4, new SegmentedMemoryPool<float>(new ArrayManager<float>(8)));
            Assert.Equal(4, floats.SegmentAsFloat.Length);
            Assert.Throws<InvalidOperationException>(() => floats.SegmentAsDouble);
        }

        [Fact]
        public void PoolRefusesUnsupportedTypesAndFullArrays()
        {
            Assert.Throws<Exception>(() => new SegmentedMemoryPool<short>(new ArrayManager<short>(4)));
            Assert.Throws<Exception>(() => new SegmentedMemoryPool<int>(null));

            SegmentedMemoryPool<int> pool = new SegmentedMemoryPool<int>(new ArrayManager<int>(4));
            Assert.Throws<InvalidOperationException>(() => DataBufferFactory.Create(5, pool));
        }
    }
}
