using System.Linq;
using Agilent.Physics.Logging;
using System.Diagnostics;

namespace Agilent.SAPhysics.DSPSignal
{
    /// <summary>
    /// Signal type used to represent binary data from the ADC
    /// </summary>
    public class ADCSignal : DSPSignal
    {
        /// <summary>
        /// Scale factor of the raw ADC samples
        /// </summary>
        protected double m_ScaleValue;
        
        /// <summary>
        /// Indicates that this signal contains packed ADC samples
        /// </summary>
        protected bool m_Packed;
        
        /// <summary>
        /// Constructor, does not allocate a data buffer
        /// </summary>
        public ADCSignal()
        {
            // Neutral defaults: a scale of 1.0 leaves raw samples unchanged, and samples are
            // treated as unpacked until Packed is set.
            m_ScaleValue = 1.0;
            m_Packed = false;
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="numPoints">number of points to allocate for the data buffer</param>
        public ADCSignal (int numPoints)
            : base (numPoints)
        {
            m_ScaleValue = 1.0;
            m_Packed = false;
        }
        
        /// <summary>
        /// Constructor, does not allocate a data buffer
        /// </summary>
        /// <param name="memoryPool">pool of raw memory to use for data storage</param>
        public ADCSignal (IMemoryPool memoryPool)
            : base (memoryPool)
        {
            m_ScaleValue = 1.0;
            m_Packed = false;
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="numPoints">number of points to allocate for the data buffer</param>
        /// <param name="memoryPool">pool of raw memory to use for data storage</param>
        public ADCSignal (int numPoints, IMemoryPool memoryPool)
            : base (numPoints, memoryPool)
        {
            m_ScaleValue = 1.0;
            m_Packed = false;
        }
        
        /// <summary>
        /// Constructor that assigns an existing data buffer object to this signal
        /// </summary>
        /// <param name="numPoints">number of points being used from the buffer</param>
        /// <param name="dataBuffer">existing data buffer</param>
        public ADCSignal(int numPoints, IDataBuffer dataBuffer)
            : base(numPoints, dataBuffer)
        {
            m_ScaleValue = 1.0;
            m_Packed = false;
        }
        
        /// <summary>
        /// Each point occupies exactly one element of the data buffer, so point counts and element
        /// counts are the same for this signal.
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
            // Raw ADC samples are integers, so a buffer created without an explicit type holds
            // int.
            get { return Agilent.SAPhysics.DSPSignal.DataType.Int; }
        }
        
        /// <summary>
        /// Format-aware version of m_Data reference
        /// </summary>
        public new DataBuffer<int> DefaultData
        {
            get
            {
                // Stays null when no buffer is attached, so callers must check for null before
                // indexing.
                DataBuffer<int> retData = null;
                
                try
                {
                    if (m_Data != null)
                    {
                        // The cast fails if the buffer holds another element type. That is traced
                        // as critical below and null is returned instead of throwing.
                        retData = (DataBuffer<int>)m_Data;
                    }
                }
                catch
                {
                    PhysicsTrace.Trace (TraceEventType.Critical,
                                        "ADCSignal.DefaultDataBuffer() - Data buffer type does not equal default data type. Invalid cast");
                }
                
                return retData;
            }
        }

        /// <summary>
        /// Sample period between signal data points
        /// </summary>
        public double SamplePeriod
        {
            // The sample period shares the base X increment, so setting either one changes the
            // other.
            get { return m_Xincrement; }
            set { m_Xincrement = value; }
        }
        
        /// <summary>
        /// Scale factor to apply to raw ADC data buffer
        /// </summary>
        public double ScaleValue
        {
            get { return m_ScaleValue; }
            set { m_ScaleValue = value; }
        }
        
        /// <summary>
        /// Property used to indicate whether or not this signal contains packed ADC samples
        /// </summary>
        public bool Packed
        {
            get { return m_Packed; }
            set { m_Packed = value; }
        }
        
        /// <summary>
        /// Clone the signal
        /// </summary>
        /// <returns>Signal object cloned from this signal</returns>
        public override Signal Clone()
        {
            // Builds on the parameterless constructor, so no buffer is allocated only to be
            // replaced by the clone below.
            ADCSignal copiedSignal = new ADCSignal();
            
            if (m_Data != null)
            {
                // The buffer's own Clone decides where the new storage comes from. Without this
                // step the copy would share samples with this signal.
                copiedSignal.m_Data = m_Data.Clone();
            }
            
            // Point count, increment and the ADC-specific fields are copied after the buffer,
            // because the constructor used above set none of them.
            copiedSignal.m_NumberOfPoints = m_NumberOfPoints;
            copiedSignal.m_Xincrement = m_Xincrement;
            copiedSignal.m_Packed = m_Packed;
            copiedSignal.m_ScaleValue = m_ScaleValue;
            
            return copiedSignal;
        }
        
        /// <summary>
        /// Copy from another ADC signal object
        /// </summary>
        /// <param name="source">signal object to copy from</param>
        /// <returns>true if copy succeeded, false otherwise</returns>
        public override bool CopyFrom(Signal source)
        {
            bool retVal = true;
            
            // Copying a signal onto itself does nothing and still reports success.
            if (this != source)
            {
                // Only another ADCSignal is accepted, because its packing flag and scale must
                // travel with the samples.
                if (!(source is ADCSignal))
                {
                    PhysicsTrace.Trace (TraceEventType.Critical,
                                        "ADCSignal.CopyFrom() - Source signal type does not match destination type");
                    retVal = false;
                }
                else
                {
                    // The base copy result is returned, but packing and scale are copied whether
                    // or not it succeeded.
                    retVal = base.CopyFrom(source);
                    m_Packed = ((ADCSignal)source).m_Packed;
                    m_ScaleValue = ((ADCSignal)source).m_ScaleValue;
                }
            }
            
            return retVal;
        }
    }
}
