using System;
using System.Linq;
using System.Diagnostics;
using Agilent.Physics.Logging;

namespace Agilent.SAPhysics.DSPSignal
{
    /// <summary>
    /// TimeRecord Signal: Holds a block of data within a DSP object. The signal knows about the internal workings of DSP objects
    /// </summary>
    public class TimeRecordSignal : DSPSignal
    {
        public TimeRecordSignal()
        {
        }

        public TimeRecordSignal(int numPoints)
            : base(numPoints)
        {
        }

        public TimeRecordSignal(IMemoryPool memoryPool)
            : base(memoryPool)
        {
        }

        public TimeRecordSignal(int numPoints, IMemoryPool memoryPool)
            : base(numPoints, memoryPool)
        {
        }

        public TimeRecordSignal(int numPoints, IDataBuffer dataBuffer)
            : base(numPoints, dataBuffer)
        {
        }


        #region Internal properties

        internal override int DataElementsPerPoint
        {
            get { return 1; }
        }

        #endregion

        #region Protected properties

        protected override DataType DefaultDataType
        {
            get { return DataType.Double; }
        }

        #endregion

        #region Public properties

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
            // Preallocates a buffer of matching size, which is then replaced by the cloned data
            // when there is one.
            TimeRecordSignal clonedSignal = new TimeRecordSignal(m_NumberOfPoints);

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

                // Only TimeRecordSignal sources are accepted; the base copy also takes SamplePeriod,
                // which is the DSPSignal Xincrement.
                if (!(source is TimeRecordSignal))
                {
                    PhysicsTrace.Trace(TraceEventType.Critical, "TimeRecordSignal.CopyFrom() - Source signal type does not match destination type");
                    rc = false;
                    break;
                }

                rc = base.CopyFrom(source);

            } while (false);

            return rc;
        }

        #endregion
    }
}
