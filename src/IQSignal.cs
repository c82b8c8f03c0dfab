/*
 * IQSignal holds complex data as two elements per point, real then imaginary, in double buffers by
 * default. Between IQSignals, CopyFrom defers to the DSPSignal copy. An ADCSignal source is
 * instead converted: each int sample is multiplied by the source's ScaleValue into a real part,
 * with a zero imaginary part. A merged int source feeding a merged double or float destination is
 * processed part by part, and parts 1 and 2 are then concatenated into part 0. Any other ADC
 * source is copied point by point through the complex indexer. Both conversion paths resize the
 * destination and set its point count and sample period before writing data.
 */
using System;
using System.Linq;
using System.Diagnostics;
using Agilent.Physics.Logging;

namespace Agilent.SAPhysics.DSPSignal
{
    /// <summary>
    /// Complex Signal: Holds a block of IQ data within a DSP object
    /// </summary>
    public class IQSignal : DSPSignal
    {
        #region Construction

        public IQSignal()
        {
        }

        /// <summary>
        /// Signal reads DataElementsPerPoint of 2 here, so numPoints complex points take 2 *
        /// numPoints double elements.
        /// </summary>
        public IQSignal(int numPoints) : base(numPoints)
        {
        }

        public IQSignal(IMemoryPool memoryPool) : base(memoryPool)
        {
        }

        public IQSignal(int numPoints, IMemoryPool memoryPool) : base(numPoints, memoryPool)
        {
        }

        public IQSignal(int numPoints, IDataBuffer dataBuffer) : base(numPoints, dataBuffer)
        {
        }

        #endregion

        #region Internal properties

        /// <summary>
        /// Element 2k holds the real part and element 2k + 1 the imaginary part of point k,
        /// matching the writes in CopyFrom. For example, 512 points occupy 1024 elements.
        /// </summary>
        internal override int DataElementsPerPoint
        {
            get { return 2; }
        }

        #endregion

        #region Protected properties

        protected override DataType DefaultDataType
        {
            get { return DataType.Double; }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// This is the same field as DSPSignal.Xincrement.
        /// </summary>
        public double SamplePeriod
        {
            get { return this.m_Xincrement; }
            set { this.m_Xincrement = value; }
        }

        #endregion

        #region ICloneable implemented methods

        /// <summary>
        /// Clone the contents of this object and return in a new object
        /// </summary>
        public override Signal Clone()
        {
            // Building an IQSignal, not a DSPSignal, keeps two elements per point in the clone.
            IQSignal clonedSignal = new IQSignal();

            if (this.m_Data != null)
            {
                clonedSignal.m_Data = this.m_Data.Clone();
            }
            clonedSignal.m_NumberOfPoints = this.m_NumberOfPoints;
            clonedSignal.m_Xincrement = this.m_Xincrement;

            return clonedSignal;
        }

        #endregion

        #region Serializable implemented methods

        /// <summary>
        /// Copy from a source
        /// </summary>
        public override bool CopyFrom(Signal source)
        {
            bool rc = true;

            do
            {
                if (this == source) break; // cannot copy from myself

                // base.CopyFrom is DSPSignal.CopyFrom, which copies the buffer through Signal and
                // also takes the sample period.
                if (source is IQSignal)
                {
                    rc = base.CopyFrom(source);
                    break;
                }

                // Sources that are neither IQSignal nor ADCSignal fall through to the failure
                // trace at the end.
                if (source is ADCSignal)
                {
                    ADCSignal adcSource = source as ADCSignal;

                    // if merged buffer of ints, assume dual 16 bit ADCs
                    if (adcSource.Data is MergedDataBuffer<int>)
                    {
                        // A merged int source with any other destination buffer skips this block
                        // and uses the element-by-element path below.
                        if (this.m_Data is MergedDataBuffer<double> || this.m_Data is MergedDataBuffer<float>)
                        {
                            // An unpacked source uses every second element, so its point count is
                            // halved. For example, 4096 unpacked points become 2048 complex
                            // points, while 4096 packed points stay 4096.
                            int numPoints = adcSource.Packed ? adcSource.NumberOfPoints : adcSource.NumberOfPoints / 2;
                            // Resize comes before NumberOfPoints because the setter clamps to the
                            // buffer's current capacity.
                            this.Resize(numPoints);
                            this.NumberOfPoints = numPoints;
                            this.SamplePeriod = adcSource.SamplePeriod;
                            MergedDataBuffer<int> intBufferA = adcSource.Data as MergedDataBuffer<int>;
                            // The loop below switches the source's active part, so its starting
                            // part is saved here.
                            uint activeA = intBufferA.ActiveBuffer;
                            switch (this.m_Data.DataType)
                            {
                                case DataType.Double:
                                    MergedDataBuffer<double> doubleMergedBufferB = this.m_Data as MergedDataBuffer<double>;
                                    // Each of parts 1 and 2 receives numPoints / 2 + 512 complex
                                    // points. With numPoints = 2048, len is 1536, filling elements
                                    // 0 to 3071 past each part's offset.
                                    int len = numPoints / 2 + 512;
                                    for (uint dest = 1; dest < 3; ++dest)
                                    {
                                        // Source and destination step through parts 1 and 2
                                        // together, so Buffer and Offset on both refer to the same
                                        // part number.
                                        intBufferA.ActiveBuffer = doubleMergedBufferB.ActiveBuffer = dest;
                                        int[] sourceBufferA = (int[])intBufferA.Buffer;
                                        double[] destBufferB = (double[])doubleMergedBufferB.Buffer;
                                        for (int index = 0; index < len; ++index)
                                        {
                                            // Packed sources are read at every element, unpacked
                                            // ones at every second element. A sample of 100 with
                                            // ScaleValue 0.5 becomes the pair (50.0, 0.0).
                                            int srcIndex = adcSource.Packed ? index : index * 2;
                                            destBufferB[2 * index + doubleMergedBufferB.Offset] = sourceBufferA[srcIndex + intBufferA.Offset] * adcSource.ScaleValue;
                                            destBufferB[2 * index + 1 + doubleMergedBufferB.Offset] = 0.0;
                                        }
                                    }

                                    // Part 0 receives the first numPoints elements of part 1,
                                    // followed by the first numPoints elements of part 2. Each of
                                    // these is numPoints / 2 complex points, so part 0 ends up
                                    // holding numPoints points. The extra points written into
                                    // parts 1 and 2 are not carried over.
                                    doubleMergedBufferB.ActiveBuffer = 0;
                                    double[] destBufferB0 = (double[])doubleMergedBufferB.Buffer;
                                    int offsetB0 = doubleMergedBufferB.Offset;
                                    doubleMergedBufferB.ActiveBuffer = 1;
                                    double[] srcBufferB1 = (double[])doubleMergedBufferB.Buffer;
                                    int offsetB1 = doubleMergedBufferB.Offset;
                                    doubleMergedBufferB.ActiveBuffer = 2;
                                    double[] srcBufferB2 = (double[])doubleMergedBufferB.Buffer;
                                    int offsetB2 = doubleMergedBufferB.Offset;
                                    for (int index = 0; index < numPoints; ++index)
                                    {
                                        destBufferB0[index + offsetB0] = srcBufferB1[index + offsetB1];
                                        destBufferB0[index + numPoints + offsetB0] = srcBufferB2[index + offsetB2];
                                    }
                                    break;

                                case DataType.Float:
                                    MergedDataBuffer<float> floatMergedBufferF = this.m_Data as MergedDataBuffer<float>;
                                    len = numPoints / 2 + 512;
                                    // The scale is narrowed to float once, so every product is
                                    // computed in float.
                                    float scaleF = (float)adcSource.ScaleValue;
                                    for (uint dest = 1; dest < 3; ++dest)
                                    {
                                        intBufferA.ActiveBuffer = floatMergedBufferF.ActiveBuffer = dest;
                                        int[] sourceBufferA = (int[])intBufferA.Buffer;
                                        float[] destBufferF = (float[])floatMergedBufferF.Buffer;
                                        for (int index = 0; index < len; ++index)
                                        {
                                            int srcIndex = adcSource.Packed ? index : index * 2;
                                            destBufferF[2 * index + floatMergedBufferF.Offset] = sourceBufferA[srcIndex + intBufferA.Offset] * scaleF;
                                            destBufferF[2 * index + 1 + floatMergedBufferF.Offset] = 0.0f;
                                        }

                                    }

                                    floatMergedBufferF.ActiveBuffer = 0;
                                    float[] destBufferF0 = (float[])floatMergedBufferF.Buffer;
                                    int offsetF0 = floatMergedBufferF.Offset;
                                    floatMergedBufferF.ActiveBuffer = 1;
                                    float[] srcBufferF1 = (float[])floatMergedBufferF.Buffer;
                                    int offsetF1 = floatMergedBufferF.Offset;
                                    floatMergedBufferF.ActiveBuffer = 2;
                                    float[] srcBufferF2 = (float[])floatMergedBufferF.Buffer;
                                    int offsetF2 = floatMergedBufferF.Offset;
                                    for (int index = 0; index < numPoints; ++index)
                                    {
                                        destBufferF0[index + offsetF0] = srcBufferF1[index + offsetF1];
                                        destBufferF0[index + numPoints + offsetF0] = srcBufferF2[index + offsetF2];
                                    }
                                    break;
                            }
                            // The result is in part 0, so the destination is left there, and the
                            // source goes back to the part it had.
                            ((IMergedDataBuffer)this.m_Data).ActiveBuffer = 0;
                            intBufferA.ActiveBuffer = activeA;

                            // A merged double or float destination always matches one of the two
                            // cases above, so this exit always returns true.
                            break;
                        }
                    }

                    // non-merged: assume single 32 bit ADC
                    int numberPoints = adcSource.Packed ? adcSource.NumberOfPoints : adcSource.NumberOfPoints / 2;
                    // The same halving rule and the same Resize-then-NumberOfPoints order apply
                    // here.
                    this.Resize(numberPoints);
                    this.NumberOfPoints = numberPoints;
                    this.SamplePeriod = adcSource.SamplePeriod;
                    switch (this.m_Data.DataType)
                    {
                        case DataType.Double:
                            // The two-argument indexer addresses the real or imaginary element of
                            // complex point index. srcIndex selects every int element when packed
                            // and every second one when unpacked.
                            DataBuffer<int> intBufferA = (DataBuffer<int>)adcSource.Data;
                            DataBuffer<double> doubleBufferB = (DataBuffer<double>)this.m_Data;
                            // The scale is read once before the loop rather than once per sample.
                            double scale = adcSource.ScaleValue;
                            for (int index = 0; index < numberPoints; ++index)
                            {
                                int srcIndex = adcSource.Packed ? index : index * 2;
                                doubleBufferB[index, IndexerType.ComplexReal] = intBufferA[srcIndex] * scale;
                                doubleBufferB[index, IndexerType.ComplexImaginary] = 0.0;
                            }
                            break;

                        case DataType.Float:
                            intBufferA = (DataBuffer<int>)adcSource.Data;
                            DataBuffer<float> floatBufferF = (DataBuffer<float>)this.m_Data;
                            float scaleF = (float)adcSource.ScaleValue;
                            for (int index = 0; index < numberPoints; ++index)
                            {
                                int srcIndex = adcSource.Packed ? index : index * 2;
                                floatBufferF[index, IndexerType.ComplexReal] = intBufferA[srcIndex] * scaleF;
                                floatBufferF[index, IndexerType.ComplexImaginary] = 0.0f;
                            }
                            break;

                        // By this point the resize, point count and sample period have already
                        // changed, even though false is returned.
                        default:
                            PhysicsTrace.Trace(TraceEventType.Critical, "IQSignal.CopyFrom() - Destination data buffer type is invalid. Use double or float");
                            rc = false;
                            break;
                    }

                    break;
                }
                // This is reached only by sources that are neither IQSignal nor ADCSignal.
                PhysicsTrace.Trace(TraceEventType.Critical, "IQSignal.CopyFrom() - Source signal type does not match destination type");
                rc = false;

            } while (false);

            return rc;
        }

        #endregion
    }
}
