using System;
using Agilent.Physics.Logging;
using System.Diagnostics;

namespace Agilent.SAPhysics.DSPSignal
{
    /// <summary>
    /// Signal type used to represent EVM bucket signals
    /// </summary>
    public class BucketSignal : DSPSignal
    {
        /// <summary>
        /// Constructor, does not allocate a data buffer
        /// </summary>
        public BucketSignal()
        {
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="numPoints">number of points to allocate for the data buffer</param>
        public BucketSignal (int numPoints)
            : base (numPoints)
        {
        }
        
        /// <summary>
        /// Constructor, does not allocate a data buffer
        /// </summary>
        /// <param name="memoryPool">pool of raw memory to use for data storage</param>
        public BucketSignal (IMemoryPool memoryPool)
            : base (memoryPool)
        {
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="numPoints">number of points to allocate for the data buffer</param>
        /// <param name="memoryPool">pool of raw memory to use for data storage</param>
        public BucketSignal (int numPoints, IMemoryPool memoryPool)
            : base (numPoints, memoryPool)
        {
        }
        
        /// <summary>
        /// Constructor that assigns an existing data buffer object to this signal
        /// </summary>
        /// <param name="numPoints">number of points being used from the buffer</param>
        /// <param name="dataBuffer">existing data buffer</param>
        public BucketSignal(int numPoints, IDataBuffer dataBuffer)
            : base(numPoints, dataBuffer)
        {
        }
        
        /// <summary>
        /// One buffer element per bucket.
        /// </summary>
        internal override int DataElementsPerPoint
        {
            get { return 1; }
        }
        
        /// <summary>
        /// Data type of the data buffer allocated when the parameterless constructor is used
        /// </summary>
        protected override Agilent.SAPhysics.DSPSignal.DataType DefaultDataType
        {
            // Bucket values default to double precision when no type is given.
            get { return Agilent.SAPhysics.DSPSignal.DataType.Double; }
        }
        
        /// <summary>
        /// span of each bucket
        /// </summary>
        public double Span
        {
            // The bucket span shares the base X increment with the rest of the signal.
            get { return m_Xincrement; }
            set { m_Xincrement = value; }
        }
        
        /// <summary>
        /// Copy and return signal
        /// </summary>
        /// <returns>Signal copied from this signal</returns>
        public override Signal Clone()
        {
            // Starts from an empty signal so the cloned buffer is the only storage attached.
            BucketSignal copiedSignal = new BucketSignal();
            
            if (m_Data != null)
            {
                // The clone gets its own buffer through the buffer's Clone, so later writes do not
                // reach this signal.
                copiedSignal.m_Data = m_Data.Clone();
            }
            
            // Only the count and increment are carried over, because this class adds no state of
            // its own.
            copiedSignal.m_NumberOfPoints = m_NumberOfPoints;
            copiedSignal.m_Xincrement = m_Xincrement;

            return copiedSignal;
        }

        /// <summary>
        /// Copy from another Bucket signal object
        /// </summary>
        /// <param name="source">signal object to copy from</param>
        /// <returns>true if copy succeeded, false otherwise</returns>
        public override bool CopyFrom(Signal source)
        {
            bool retVal = true;
            
            // Copying onto itself is a no-op that reports success.
            if (this != source)
            {
                // A source of any other signal type is rejected and traced instead of being partly
                // copied.
                if (!(source is BucketSignal))
                {
                    PhysicsTrace.Trace (TraceEventType.Critical,
                                        "BucketSignal.CopyFrom() - Source signal type does not match destination type");
                    retVal = false;
                }
                else
                {
                    // All copying is left to the base class, because buckets carry no extra
                    // fields.
                    retVal = base.CopyFrom(source);
                }
            }
            
            return retVal;
        }
    }
}
