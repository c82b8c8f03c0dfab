/*
 * Checks Signal.Enumerate, which yields one list per point: two doubles for an IQ point and one
 * for a time record point. Ranges are given in points, can count back from the end, and are
 * checked. The result is also an orderable partitioner whose partitions keep points whole. A
 * signal placed at an offset, as a merged part or a pool segment, yields only its own points.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using Agilent.Common.MemoryManager;
using Agilent.SAPhysics.DSPSignal;
using Xunit;

namespace DSPSignalTests
{
    public class SignalEnumeratorTests
    {
        private static IQSignal ThreePoints()
        {
            IQSignal iq = new IQSignal(3);
            // Six doubles fill three points: (1, 2), (3, 4) and (5, 6).
            iq.CopyFrom(new double[] { 1, 2, 3, 4, 5, 6 }, 3);
            return iq;
        }

        [Fact]
        public void SignalEnumeratesAsDataPoints()
        {
            IEnumerable<IList<double>> points = ThreePoints().Enumerate<double>();
            Assert.Equal(new[] { new double[] { 1, 2 }, new double[] { 3, 4 }, new double[] { 5, 6 } }, points.Select(p => p.ToArray()));
        }

        [Fact]
        public void RangesCountBackFromTheEndAndAreChecked()
        {
            IQSignal iq = ThreePoints();
            // With three points, -1 is 2, so the range 1 to 2 gives only (3, 4). In the next
            // range, -2 is point 1.
            Assert.Equal(new[] { new double[] { 3, 4 } }, iq.Enumerate<double>(1, -1).Select(p => p.ToArray()));
            Assert.Equal(new[] { new double[] { 3, 4 }, new double[] { 5, 6 } }, iq.Enumerate<double>(-2, 3).Select(p => p.ToArray()));
            Assert.Empty(iq.Enumerate<double>(1, 1));
            Assert.Throws<ArrayTypeMismatchException>(() => iq.Enumerate<float>());
            Assert.Throws<ArgumentOutOfRangeException>(() => iq.Enumerate<double>(2, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => iq.Enumerate<double>(0, 4));
        }

        [Fact]
        public void PartitionsKeepPointsWholeAndOrdered()
        {
            OrderablePartitioner<IList<double>> partitioner = (OrderablePartitioner<IList<double>>)ThreePoints().Enumerate<double>();
            Assert.Equal(new double[] { 3, 7, 11 }, partitioner.AsParallel().AsOrdered().Select(p => p.Sum()));

            List<KeyValuePair<long, double>> keyed = new List<KeyValuePair<long, double>>();
            foreach (IEnumerator<KeyValuePair<long, IList<double>>> part in partitioner.GetOrderablePartitions(2))
            {
                while (part.MoveNext()) { keyed.Add(new KeyValuePair<long, double>(part.Current.Key, part.Current.Value[0])); }
            }
            // The keys are point numbers 0 to 2 and the first values are 1, 3 and 5, so no point
            // is split between partitions.
            Assert.Equal(new long[] { 0, 1, 2 }, keyed.Select(k => k.Key));
            Assert.Equal(new double[] { 1, 3, 5 }, keyed.Select(k => k.Value));

            OrderablePartitioner<IList<int>> large = (OrderablePartitioner<IList<int>>)new ADCSignal(1000000).Enumerate<int>();
            // A million ADC points spread over 3000 partitions are each counted once.
            Assert.Equal(1000000, large.GetPartitions(3000).Sum(part => { int n = 0; while (part.MoveNext()) { n++; } return n; }));
        }

        [Fact]
        public void SignalsAtAnOffsetYieldTheirOwnPoints()
        {
            IQSignal iq = new IQSignal(new MemoryPool<double>());
            iq.CreateMergedBuffer(new[] { 1, 2, 1 });
            ((IMergedDataBuffer)iq.Data).ActiveBuffer = 1;
            iq.NumberOfPoints = 2;
            // Part 1 starts after part 0's two doubles, yet it yields only its own points.
            iq.CopyFrom(new double[] { 1, 2, 3, 4 }, 2);
            Assert.Equal(new[] { new double[] { 1, 2 }, new double[] { 3, 4 } }, iq.Enumerate<double>().Select(p => p.ToArray()));

            ArrayManager<double> manager = new ArrayManager<double>(8);
            DataBufferFactory.Create(3, new SegmentedMemoryPool<double>(manager));
            TimeRecordSignal record = new TimeRecordSignal(2, new SegmentedMemoryPool<double>(manager));
            record.CopyFrom(new double[] { 7, 8 }, 2);
            // The first pool holds elements 0 to 2, so the record starts at 3 and yields the
            // one-element points 7 and 8.
            Assert.Equal(3, record.Data.Offset);
            Assert.Equal(new[] { new double[] { 7 }, new double[] { 8 } }, record.Enumerate<double>().Select(p => p.ToArray()));
        }
    }
}
