/*
 * Checks how IQSignal.CopyFrom turns ADCSignal samples into complex points. It covers scaling by
 * ScaleValue, unpacked and packed sample layouts, the destination's element type, and joining the
 * two converted parts of a merged ADC buffer.
 */
using System.Linq;
using Agilent.SAPhysics.DSPSignal;
using Xunit;

namespace DSPSignalTests
{
    public class IQSignalTests
    {
        [Fact]
        public void AdcSamplesBecomeScaledComplexPoints()
        {
            // Four unpacked ints become two points scaled by 0.5, so 10 becomes 5 and 20 becomes
            // 10. The one-point IQ signal grows to two points and takes the sample period.
            ADCSignal adc = new ADCSignal(4) { ScaleValue = 0.5, SamplePeriod = 1e-6 };
            adc.CopyFrom(new[] { 10, 0, 20, 0 }, 4);
            IQSignal iq = new IQSignal(1);

            Assert.True(iq.CopyFrom(adc));
            Assert.Equal(2, iq.NumberOfPoints);
            Assert.Equal(1e-6, iq.SamplePeriod);
            Assert.Equal(new double[] { 5, 0, 10, 0 }, iq.Data.Enumerate<double>());
        }

        [Fact]
        public void PackedSamplesFillFloatBuffersAndIntBuffersAreRefused()
        {
            // When packed, each int becomes one point's real part, so 1, 2, 3 times 2 gives 2, 4,
            // 6 with zero imaginary parts.
            ADCSignal adc = new ADCSignal(3) { ScaleValue = 2.0, Packed = true };
            adc.CopyFrom(new[] { 1, 2, 3 }, 3);

            IQSignal floats = new IQSignal(3, DataBufferFactory.Create(6, DataType.Float));
            Assert.True(floats.CopyFrom(adc));
            Assert.Equal(new float[] { 2, 0, 4, 0, 6, 0 }, floats.Data.Enumerate<float>());

            using (TraceCapture trace = new TraceCapture())
            {
                // A destination of ints is refused and traced, not converted.
                IQSignal ints = new IQSignal(3, DataBufferFactory.Create(6, DataType.Int));
                Assert.False(ints.CopyFrom(adc));
                Assert.Contains("IQSignal.CopyFrom() - Destination data buffer type is invalid", trace.Text);
            }
        }

        [Fact]
        public void DualAdcPartsAreConvertedAndJoinedInThePrimaryPart()
        {
            // Each of the two extra parts converts half the points plus 512.
            ADCSignal adc = new ADCSignal() { ScaleValue = 0.5, Packed = true };
            Assert.True(adc.CreateMergedBuffer(new[] { 4, 514, 514 }));
            IMergedDataBuffer samples = (IMergedDataBuffer)adc.Data;
            ((DataBuffer<int>)samples.GetBuffer(1)).CopyFrom(new DataBuffer<int>(new[] { 2, 4 }, 2, 0, false), 2);
            ((DataBuffer<int>)samples.GetBuffer(2)).CopyFrom(new DataBuffer<int>(new[] { 6, 8 }, 2, 0, false), 2);

            IQSignal iq = new IQSignal();
            Assert.True(iq.CreateMergedBuffer(new[] { 4, 514, 514 }));
            Assert.True(iq.CopyFrom(adc));

            Assert.Equal(4, iq.NumberOfPoints);
            IDataBuffer joined = ((IMergedDataBuffer)iq.Data).GetBuffer(0);
            // Part 1's samples {2, 4} and part 2's {6, 8} are halved and joined in that order as
            // part 0's four points. Part 0 remains selected.
            Assert.Equal(new double[] { 1, 0, 2, 0, 3, 0, 4, 0 }, joined.Enumerate<double>());
            Assert.Equal(joined.Enumerate<double>(), iq.Data.Enumerate<double>());
            Assert.Equal(0u, samples.ActiveBuffer);
        }
    }
}
