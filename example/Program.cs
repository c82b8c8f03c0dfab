using System;
using System.Linq;
using Agilent.Common.MemoryManager;
using Agilent.SAPhysics.DSPSignal;

namespace Example
{
    /// <summary>
    /// Uses the library as a caller would and prints what comes back.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Raw ADC samples, unpacked (every other int is used), scaled into complex points.
            ADCSignal adc = new ADCSignal(4);
            adc.CopyFrom(new int[] { 10, 0, 20, 0 }, 4);
            adc.ScaleValue = 0.5;
            adc.SamplePeriod = 1e-6;

            IQSignal iq = new IQSignal(1);
            bool copied = iq.CopyFrom(adc);
            Console.WriteLine("ADC to IQ: " + copied + ", " + iq.NumberOfPoints + " points, SamplePeriod " + iq.SamplePeriod);
            Console.WriteLine("IQ data: " + string.Join(", ", iq.Data.Enumerate<double>()));

            // A time record whose storage is a segment of an array shared out by an ArrayManager.
            SegmentedMemoryPool<double> pool = new SegmentedMemoryPool<double>(new ArrayManager<double>(16));
            TimeRecordSignal record = new TimeRecordSignal(5, pool);
            record.CopyFrom(new double[] { 1.5, 2.5, 3.5, 4.5, 5.5 }, 5);
            Console.WriteLine("Time record: " + record.NumberOfPoints + " points in a segment at " + record.SegmentAsDouble.InnerLowerBound
                + " of " + record.SegmentAsDouble.InnerArray().Length + " elements");
            Console.WriteLine("Time record sum: " + record.Data.Enumerate<double>().Sum());
        }
    }
}
