/*
 * HistogramSignal is a DSPSignal whose default buffers hold int. It keeps one element per point
 * and inherits Clone and CopyFrom from DSPSignal. It renames the inherited x increment as
 * SamplePeriod and stores one more number, HistogramMemorySize.
 */
using System.Diagnostics;
using Agilent.Physics.Logging;

namespace Agilent.SAPhysics.DSPSignal
{
    /// <summary>
    /// Histogram Signal: Holds a Histogram block of data within a DSP object. The signal knows about
    /// the internal workings of DSP objects
    /// This signal uses the integer (int) type
    /// </summary>
    public class HistogramSignal : DSPSignal
    {
        #region Private fields

        /// <summary>
        /// This is a plain stored value, read and written only through HistogramMemorySize.
        /// </summary>
        private int m_HistogramMemorySize;
        #endregion

        #region Construction

        /// <summary>
        /// No buffer exists yet. When Resize or CreateMergedBuffer builds one without a memory
        /// pool, it holds int elements because of DefaultDataType below.
        /// </summary>
        public HistogramSignal()
        {
        }


        /// <summary>
        /// Signal's constructor calls the DefaultDataType override, so this allocates numPoints int
        /// elements, not doubles.
        /// </summary>
        public HistogramSignal(int numPoints)
            : base(numPoints)
        {
        }

        public HistogramSignal(IMemoryPool memoryPool)
            : base(memoryPool)
        {
        }

        public HistogramSignal(int numPoints, IMemoryPool memoryPool)
            : base(numPoints, memoryPool)
        {
        }

        public HistogramSignal(int numPoints, IDataBuffer dataBuffer)
            : base(numPoints, dataBuffer)
        {
        }


        #endregion

        #region Private methods


        #endregion

        #region Internal properties
        #endregion

        #region Protected properties

        /// <summary>
        /// Signal uses this type only when it creates a buffer without a memory pool. With a pool,
        /// the factory is given the pool instead.
        /// </summary>
        protected override DataType DefaultDataType
        {
            get { return DataType.Int; }
        }

        #endregion

        #region Public methods
        #endregion

        #region Public properties

        /// <summary>
        /// Return the default data buffer
        /// </summary>
        public new DataBuffer<int> DefaultData
        {
            get
            {
                // `new` hides DSPSignal.DefaultData rather than overriding it. Through a
                // DSPSignal-typed reference, the double version runs, fails its cast on an int
                // buffer, and returns null.
                DataBuffer<int> dataBuffer = null;

                try
                {
                    if (this.m_Data != null)
                    {
                        dataBuffer = (DataBuffer<int>)this.m_Data;
                    }
                }
                catch
                {
                    PhysicsTrace.Trace(TraceEventType.Critical, "DSPSignal.DefaultDataBuffer() - Data buffer type does not equal default data type. Invalid cast");
                }

                return dataBuffer;
            }
        }

        /// <summary>
        /// This is the same field as the inherited Xincrement, so setting either one changes both.
        /// </summary>
        public double SamplePeriod
        {
            get { return this.m_Xincrement; }
            set { this.m_Xincrement = value; }
        }

        public int HistogramMemorySize
        {
            get { return this.m_HistogramMemorySize; }
            set { this.m_HistogramMemorySize = value; }
        }

        #endregion


    }
}
