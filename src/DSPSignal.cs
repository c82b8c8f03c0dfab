/*
 * DSPSignal specializes Signal for real-valued data: each point is one element and buffers default
 * to double. It adds an x-axis increment that the derived signal classes expose as SamplePeriod.
 * Every constructor forwards to the matching Signal constructor and then zeroes the increment.
 * Clone and CopyFrom carry the increment along with the buffer and point count. Typed accessors
 * expose the buffer's current segment as double or float, or cast the whole buffer to
 * DataBuffer<double>.
 */
using System;
using System.Linq;
using System.Diagnostics;
using Agilent.Common.MemoryManager;
using Agilent.Physics.Logging;

namespace Agilent.SAPhysics.DSPSignal
{
    /// <summary>
    /// DSPSignal: Holds a block of data within a DSP object. The signal knows about the internal workings of DSP objects
    /// </summary>
    public class DSPSignal : Signal
    {
        #region Construction

        /// <summary>
        /// The base constructor leaves the buffer and the memory pool null with zero points. A
        /// later Resize or CreateMergedBuffer then builds a double buffer from DefaultDataType.
        /// </summary>
        public DSPSignal()
        {
            m_Xincrement = 0.0;
        }

        /// <summary>
        /// Signal's constructor reads the DataElementsPerPoint and DefaultDataType overrides before
        /// this body runs, so those overrides must return constants and not depend on fields. Here
        /// 1024 points gives 1024 double elements.
        /// </summary>
        public DSPSignal(int numPoints) : base(numPoints)
        {
            m_Xincrement = 0.0;
        }

        public DSPSignal(IMemoryPool memoryPool) : base(memoryPool)
        {
            m_Xincrement = 0.0;
        }

        public DSPSignal(int numPoints, IMemoryPool memoryPool) : base(numPoints, memoryPool)
        {
            m_Xincrement = 0.0;
        }

        public DSPSignal(int numPoints, IDataBuffer dataBuffer) : base(numPoints, dataBuffer)
        {
            m_Xincrement = 0.0;
        }

        #endregion

        #region Private methods

        #endregion

        #region Internal properties

        /// <summary>
        /// Signal multiplies every point count by this value to get element counts. IQSignal
        /// overrides it to 2.
        /// </summary>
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

        #region Public methods

        #endregion

        #region Public properties

        /// <summary>
        /// XmlIgnore keeps these buffer views out of XML serialization. Reading either view before
        /// any buffer exists dereferences a null m_Data.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ArraySegmentEx<double> SegmentAsDouble
        {
            get
            {
                return m_Data.CurrentDoubleSegment;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public ArraySegmentEx<float> SegmentAsFloat
        {
            get
            {
                return m_Data.CurrentFloatSegment;
            }
        }

        /// <summary>
        /// Return the default data buffer
        /// </summary>
        public DataBuffer<double> DefaultData
        {
            get
            {
                // Null is returned both when no buffer exists and when the buffer is not a
                // DataBuffer<double>, such as a float or int buffer. The failed cast is only
                // traced, so callers must check for null.
                DataBuffer<double> dataBuffer = null;

                try
                {
                    if (this.m_Data != null)
                    {
                        dataBuffer = (DataBuffer<double>)this.m_Data;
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
        /// The derived classes' SamplePeriod properties read and write this same field.
        /// </summary>
        public double Xincrement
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
            // The parameterless constructor allocates nothing, so the cloned m_Data simply
            // replaces a null buffer. The memory pool and the conversion flag are not copied and
            // keep their defaults.
            DSPSignal clonedSignal = new DSPSignal();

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

            // do/while(false) lets each failed check break straight to the single return.
            do
            {
                // Copying a signal onto itself returns true and changes nothing.
                if (this == source) break; // cannot copy from myself

                // Any DSPSignal-derived source passes, e.g. an IQSignal copied into a plain
                // DSPSignal. Signal.CopyFrom then reconciles the different elements per point.
                if (!(source is DSPSignal))
                {
                    PhysicsTrace.Trace(TraceEventType.Critical, "DSPSignal.CopyFrom() - Source signal type does not match destination type");
                    rc = false;
                    break;
                }

                rc = base.CopyFrom(source);
                // The increment is taken even when base.CopyFrom has just returned false.
                m_Xincrement = ((DSPSignal)source).m_Xincrement;

            }while (false);

            return rc;
        }

        #endregion

        #region Protected fields

        /// <summary>
        /// This is the x-axis step between points, zero after construction.
        /// </summary>
        protected double m_Xincrement;

        #endregion

    }
}
