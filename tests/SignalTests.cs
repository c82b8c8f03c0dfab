/*
 * Checks behaviour that the signal kinds share: building, resizing, zeroing, copying and cloning,
 * clamping point counts to the buffer, merged buffers, and refused copies that are traced. An IQ
 * point takes two buffer elements, while a time record or bucket point takes one. Conversion
 * between element types happens only when AllowCopyTypeConversion is set.
 */
using System;
using System.Linq;
using Agilent.SAPhysics.DSPSignal;
using Xunit;

namespace DSPSignalTests
{
    public class SignalTests
    {
        [Fact]
        public void SignalIsBuiltResizedZeroedCopiedAndCloned()
        {
            TimeRecordSignal record = new TimeRecordSignal(3);
            Assert.True(record.CopyFrom(new double[] { 1, 2, 3 }, 3));
            Assert.True(record.Resize(5));
            Assert.Equal(5, record.NumberOfPoints);
            Assert.True(record.CopyFrom(new double[] { 1, 2, 3, 4, 5 }, 5));
            // Start 3 with count 4 zeroes only points 3 and 4, the last two of the five.
            record.Zero(3, 4);
            record.SamplePeriod = 0.25;

            TimeRecordSignal other = new TimeRecordSignal(5);
            Assert.True(other.CopyFrom(record));
            Assert.Equal(new double[] { 1, 2, 3, 0, 0 }, other.Data.Enumerate<double>());

            // Zeroing the original afterwards leaves the clone's values and period unchanged.
            TimeRecordSignal clone = (TimeRecordSignal)record.Clone();
            record.Zero(0, 5);
            Assert.Equal(0.25, clone.SamplePeriod);
            Assert.Equal(new double[] { 1, 2, 3, 0, 0 }, clone.Data.Enumerate<double>());
        }

        [Fact]
        public void PointCountsAreClampedToTheBuffer()
        {
            // 400 doubles hold 200 two-element points, so both 300 and the later 250 are clamped
            // to 200.
            IQSignal iq = new IQSignal(300, DataBufferFactory.Create(400, DataType.Double));
            Assert.Equal(200, iq.NumberOfPoints);
            iq.NumberOfPoints = 250;
            Assert.Equal(200, iq.NumberOfPoints);

            DSPSignal empty = new DSPSignal();
            // With no buffer, any count clamps to 0, and Resize creates a double buffer.
            empty.NumberOfPoints = 5;
            Assert.Equal(0, empty.NumberOfPoints);
            Assert.True(empty.Resize(5));
            Assert.Equal(DataType.Double, empty.Data.DataType);

            BucketSignal bucket = new BucketSignal(2);
            // The requested 10 points are clamped to the seven floats given, then to the three
            // ints.
            Assert.True(bucket.AssignDataBuffer(new float[7], 10));
            Assert.Equal(7, bucket.NumberOfPoints);
            Assert.True(bucket.AssignDataBuffer(DataBufferFactory.Create(3, DataType.Int), 10));
            Assert.Equal(3, bucket.NumberOfPoints);
        }

        [Fact]
        public void MergedSignalUsesItsPoolAndRefusesResize()
        {
            HistogramSignal histogram = new HistogramSignal(2);
            // Histogram sizes are in elements, 3 + 1 + 1 = 5. IQ sizes are in points, so part 0's
            // two points span four doubles.
            Assert.True(histogram.CreateMergedBuffer(new[] { 3, 1, 1 }));
            Assert.IsType<MergedDataBuffer<int>>(histogram.Data);
            Assert.Equal(5, histogram.Data.Buffer.Length);

            IQSignal iq = new IQSignal();
            Assert.True(iq.CreateMergedBuffer(new[] { 2, 1, 1 }));
            Assert.Equal(4, iq.Data.Length);
            // The merged buffer refuses the resize, so the point count stays 2.
            Assert.False(iq.Resize(5));
            Assert.Equal(2, iq.NumberOfPoints);
        }

        [Fact]
        public void CopiesAreRefusedAndTracedOnNullsMismatchedTypesAndOtherKinds()
        {
            using (TraceCapture trace = new TraceCapture())
            {
                // These are refused: another signal kind, an empty source, a null buffer, an array
                // of another element type, and a null array to assign.
                Assert.False(new BucketSignal(2).CopyFrom(new DSPSignal(2)));
                Assert.Contains("Critical: BucketSignal.CopyFrom() - Source signal type does not match", trace.Text);

                Assert.False(new DSPSignal(2).CopyFrom(new DSPSignal()));
                Assert.False(new DSPSignal(2).CopyFrom((IDataBuffer)null, 2));
                Assert.False(new DSPSignal(2).CopyFrom(new int[2], 2));
                Assert.False(new HistogramSignal(2).CopyFrom(new double[2], 2));
                Assert.False(new DSPSignal(2).AssignDataBuffer((double[])null, 2));
                Assert.Contains("Signal.AssignDataBuffer() - Buffer is null", trace.Text);

                Assert.False(new TimeRecordSignal(2).CopyFrom(new DSPSignal(2)));
                Assert.False(new ADCSignal(2).CopyFrom(new DSPSignal(2)));
                Assert.False(new IQSignal(2).CopyFrom(new BucketSignal(2)));
                Assert.Contains("IQSignal.CopyFrom() - Source signal type does not match", trace.Text);
            }
        }

        [Fact]
        public void MismatchedTypesCopyOnlyWithConversionAllowed()
        {
            DSPSignal source = new DSPSignal(3, DataBufferFactory.Create(3, DataType.Float));
            Assert.True(source.CopyFrom(new float[] { 1.5f, 2.5f, 3.5f }, 3));
            DSPSignal target = new DSPSignal(3);

            // Copying floats into doubles is refused, for a signal or for a bare buffer, until
            // AllowCopyTypeConversion is set.
            Assert.False(target.CopyFrom(source));
            Assert.False(target.CopyFrom(source.Data, 3));
            target.AllowCopyTypeConversion = true;
            Assert.True(target.CopyFrom(source));
            Assert.Equal(new double[] { 1.5, 2.5, 3.5 }, target.Data.Enumerate<double>());
            // Start 1 with count 2 copies 2.5 and 3.5 over the first two points, leaves the third,
            // and sets the count to 2. Start 2 with count 3 finds only one element left.
            Assert.True(target.CopyFrom(source.Data, 1, 2));
            Assert.Equal(new double[] { 2.5, 3.5, 3.5 }, target.Data.Enumerate<double>());
            Assert.Equal(2, target.NumberOfPoints);
            Assert.True(target.CopyFrom(source.Data, 2, 3));
            Assert.Equal(1, target.NumberOfPoints);
        }

        [Fact]
        public void ClonesKeepTheirKindAndFields()
        {
            ADCSignal adc = new ADCSignal(2) { ScaleValue = 0.5, Packed = true, SamplePeriod = 2.0 };
            // A clone keeps its kind's own fields and gets a separate buffer. A signal without a
            // buffer gives a clone without one.
            ADCSignal adcClone = (ADCSignal)adc.Clone();
            Assert.Equal(new object[] { 0.5, true, 2.0 }, new object[] { adcClone.ScaleValue, adcClone.Packed, adcClone.SamplePeriod });
            Assert.NotSame(adc.Data.Buffer, adcClone.Data.Buffer);

            Assert.Equal(3.0, ((BucketSignal)new BucketSignal(1) { Span = 3.0 }.Clone()).Span);
            Assert.Equal(4.0, ((IQSignal)new IQSignal(1) { SamplePeriod = 4.0 }.Clone()).SamplePeriod);
            DSPSignal dsp = (DSPSignal)new DSPSignal(1) { Xincrement = 5.0 }.Clone();
            Assert.Equal(5.0, dsp.Xincrement);
            Assert.Equal(1, dsp.NumberOfPoints);
            Assert.Null(new ADCSignal().Clone().Data);
        }
    }
}
