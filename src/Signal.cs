/*
 * Signal is the abstract owner of a data buffer, its memory pool, and a point count, where each
 * point spans the number of elements the subclass reports. Buffers come from DataBufferFactory,
 * built from either DefaultDataType or a memory pool. Alternatively, a caller's buffer or array is
 * adopted through a constructor or AssignDataBuffer. Resize and CreateMergedBuffer build a buffer
 * when needed. Each copy method converts point counts to elements, copies the smaller of the
 * destination's current length and the source length, and derives the new point count from the
 * elements copied. Checked failures are traced through PhysicsTrace and returned as false. The
 * only throwing check is a null buffer passed to a constructor.
 */
using System;
using System.Linq;
using System.Diagnostics;
using Agilent.Physics.Logging;

namespace Agilent.SAPhysics.DSPSignal
{
    /// <summary>
    /// This is the base class for holding signal data used in DSP operations
    /// </summary>
    public abstract class Signal
    {
        #region Construction

        /// <summary>
        /// With both buffer and pool null, a later Resize or CreateMergedBuffer builds from
        /// DefaultDataType.
        /// </summary>
        public Signal()
        {
            m_Data = null;
            m_MemoryPool = null;
            m_NumberOfPoints = 0;
        }

        /// <summary>
        /// This constructor calls the subclass's DataElementsPerPoint and DefaultDataType before
        /// the subclass constructor body runs. For example, an IQSignal with 100 points gets 200
        /// double elements. The pool is then taken from the new buffer.
        /// </summary>
        public Signal(int numPoints)
        {
            int numElements = numPoints * DataElementsPerPoint;
            m_Data = DataBufferFactory.Create(numElements, DefaultDataType);
            m_MemoryPool = m_Data.MemoryPool;
            m_NumberOfPoints = numPoints;
        }

        /// <summary>
        /// The pool is kept without allocating anything. The next Resize or CreateMergedBuffer
        /// allocates from it.
        /// </summary>
        public Signal(IMemoryPool memoryPool)
        {
            m_Data = null;
            m_MemoryPool = memoryPool;
            m_NumberOfPoints = 0;
        }

        /// <summary>
        /// The factory is given the pool instead of DefaultDataType.
        /// </summary>
        public Signal(int numPoints, IMemoryPool memoryPool)
        {
            int numElements = numPoints * DataElementsPerPoint;
            m_Data = DataBufferFactory.Create(numElements, memoryPool);
            m_MemoryPool = memoryPool;
            m_NumberOfPoints = numPoints;
        }

        /// <summary>
        /// The caller's buffer is adopted rather than copied. The point count is clamped to whole
        /// points: a buffer of 1001 elements at 2 per point allows at most 500 points.
        /// </summary>
        public Signal(int numPoints, IDataBuffer dataBuffer)
        {
            if (dataBuffer == null)
            {
                throw new System.Exception("Signal.Signal() - Data buffer is null");
            }

            m_Data = dataBuffer;
            m_MemoryPool = dataBuffer.MemoryPool;
            m_NumberOfPoints = System.Math.Min(numPoints, dataBuffer.Length / DataElementsPerPoint);
        }

        #endregion

        #region Private methods

        #endregion

        #region Internal properties

        /// <summary>
        /// Every point-to-element conversion in these classes multiplies by this value.
        /// </summary>
        internal abstract int DataElementsPerPoint { get; }

        #endregion

        #region Protected properties

        /// <summary>
        /// This type is read only when a buffer is created without a memory pool.
        /// </summary>
        protected abstract DataType DefaultDataType { get; }

        #endregion

        #region Public methods


        #endregion

        #region Public properties

        public IDataBuffer Data
        {
            get
            {
                return m_Data;
            }
        }

        public int NumberOfPoints
        {
            get
            {

                return m_NumberOfPoints;
            }

            set
            {
                // Without a buffer, any assigned value leaves zero points.
                if (m_Data == null)
                {
                    m_NumberOfPoints = 0;
                    return;
                }

                // Setting the count never grows the buffer; only Resize does. Values above
                // capacity are clamped: with 1000 elements at 2 per point, setting 600 stores 500.
                // Lower values are stored as given.
                int numberAvailable = m_Data.Length / DataElementsPerPoint;
                m_NumberOfPoints = (value > numberAvailable ? numberAvailable : value);
            }

        }

        /// <summary>
        /// set a flag to allow copy between data buffers of different types. Buffers will convert their contents to match
        /// the destination type. Set source buffer to destination type prior to copy
        /// </summary>
        public bool AllowCopyTypeConversion
        {
            // Only CopyFrom(Signal) and the IDataBuffer overloads consult this flag, and only the
            // destination's flag counts. The array overloads always require an exact type match.
            get
            {
                return this.m_AllowCopyTypeConversion;
            }

            set
            {
                this.m_AllowCopyTypeConversion = value;
            }
        }

        /// <summary>
        /// Create a merged buffer
        /// </summary>
        public virtual bool CreateMergedBuffer(int[] numPoints)
        {
            bool rc = true;

            // apply factor for complex data
            int[] numElements = new int[numPoints.Length];
            // Each part is sized separately; for example, {1000, 500} points at 2 per point become
            // {2000, 1000} elements.
            for (int index = 0; index < numElements.Length; index++)
            {
                numElements[index] = numPoints[index] * DataElementsPerPoint;
            }
            // Any existing buffer is replaced. Without a pool, the new buffer's pool is kept so
            // later allocations reuse it.
            if (m_MemoryPool == null)
            {
                this.m_Data = DataBufferFactory.Create(numElements, DefaultDataType);
                this.m_MemoryPool = this.m_Data.MemoryPool;
            }
            else
            {
                this.m_Data = DataBufferFactory.Create(numElements, m_MemoryPool);
            }
            // The point count follows the first part only. An empty array fails here with an index
            // error.
            this.m_NumberOfPoints = numPoints[0];

            return rc;
        }

        /// <summary>
        /// Resize the data buffer:
        /// Algorithm is elastic for when buffer already exist, increasing beyond available buffer resizes the buffer
        /// Decreasing below the current max resizes the buffer too
        /// </summary>
        public virtual bool Resize(int numPoints)
        {
            bool rc = true;

            int numElements = numPoints * DataElementsPerPoint;
            // When no buffer exists, one is created as the constructors do, and the result is
            // always true.
            if (m_Data == null)
            {
                if (m_MemoryPool == null)
                {
                    this.m_Data = DataBufferFactory.Create(numElements, DefaultDataType);
                    this.m_MemoryPool = this.m_Data.MemoryPool;
                }
                else
                {
                    this.m_Data = DataBufferFactory.Create(numElements, m_MemoryPool);
                }
                this.m_NumberOfPoints = numPoints;
            }
            else
            {
                // An existing buffer is resized in elements. If that fails, the count falls back
                // to the whole points the buffer still holds.
                rc = m_Data.Resize(numElements);
                m_NumberOfPoints = (rc ? numPoints : m_Data.Length / DataElementsPerPoint);
            }

            return rc;
        }

        /// <summary>
        /// Set values to zero
        /// </summary>
        public virtual void Zero(int offset, int len)
        {
            if (m_Data == null)
            {
                PhysicsTrace.Trace(TraceEventType.Critical, "Signal.Zero() - destination buffer is null");
                return;
            }

            // offset and len are in points. For example, with 2 per point, offset 10 and len 5
            // clear elements 20 through 29.
            m_Data.Zero(offset * DataElementsPerPoint, len * DataElementsPerPoint);
        }

        #endregion

        #region Serializable implemented methods

        /// <summary>
        /// Copy from a source
        /// </summary>
        public virtual bool CopyFrom(Signal source)
        {
            bool rc = true;

            do
            {
                if (this == source) break; // cannot copy from myself

                if (m_Data == null || source.m_Data == null)
                {
                    PhysicsTrace.Trace(TraceEventType.Critical, "Signal.CopyFrom() - Source or destination buffer is null");
                    rc = false;
                    break;
                }

                // A type mismatch is allowed only when this signal's flag is set.
                if (!this.m_AllowCopyTypeConversion && m_Data.DataType != source.m_Data.DataType)
                {
                    PhysicsTrace.Trace(TraceEventType.Critical, "Signal.CopyFrom() - Source data type does not match destination data type");
                    rc = false;
                    break;
                }

                // Each side uses its own elements per point, and the destination length comes from
                // its current point count, not its capacity. With a destination of 100 IQ points
                // (200 elements) and a source of 150 real points (150 elements), 150 elements are
                // copied, leaving 75 points.
                int destLen = m_NumberOfPoints * DataElementsPerPoint;
                int sourceLen = source.m_NumberOfPoints * source.DataElementsPerPoint;
                int copyLen = System.Math.Min(destLen, sourceLen);

                m_Data.CopyFrom(source.m_Data, copyLen);
                // The point count can only shrink here. An odd copyLen at 2 per point drops the
                // half point.
                m_NumberOfPoints = copyLen / DataElementsPerPoint;

            }while (false);

            return rc;
        }

        public virtual bool CopyFrom(IDataBuffer source, int numPoints)
        {
            // The copy starts at source point 0.
            return this.CopyFrom(source, 0, numPoints);
        }

        public virtual bool CopyFrom(IDataBuffer source, int startPoint, int numPoints)
        {
            bool rc = true;

            do
            {
                if (m_Data == null || source == null)
                {
                    PhysicsTrace.Trace(TraceEventType.Critical, "Signal.CopyFrom() - Source or destination buffer is null");
                    rc = false;
                    break;
                }

                if (!this.m_AllowCopyTypeConversion && m_Data.DataType != source.DataType)
                {
                    PhysicsTrace.Trace(TraceEventType.Critical, "Signal.CopyFrom() - Source data type does not match destination data type");
                    rc = false;
                    break;
                }

                int destLen = m_NumberOfPoints * DataElementsPerPoint;
                // numPoints is scaled by this signal's elements per point, not the source's, and
                // the source holds only the elements after the start.
                int sourceLen = System.Math.Min(System.Math.Max(0, source.Length - startPoint * DataElementsPerPoint), numPoints * DataElementsPerPoint);
                // For example, an IQ destination has 100 points (200 elements), the source length
                // is 300, startPoint is 50 and numPoints is 120. The remaining source is 200
                // elements, the requested 240 is limited to 200, and 200 elements are copied.
                int copyLen = System.Math.Min(destLen, sourceLen);

                // The start is passed to the buffer as an element offset.
                m_Data.CopyFrom(source, startPoint * DataElementsPerPoint, copyLen);
                m_NumberOfPoints = copyLen / DataElementsPerPoint;

            } while (false);

            return rc;
        }

        /// <summary>
        /// Copy from double buffer into this signal
        /// </summary>
        public virtual bool CopyFrom(double[] source, int numPoints)
        {
            bool rc = true;

            do
            {
                if (m_Data == null || source == null)
                {
                    PhysicsTrace.Trace(TraceEventType.Critical, "Signal.CopyFrom() - Source or destination buffer is null");
                    rc = false;
                    break;
                }

                // The conversion flag is not consulted here; the buffer type must be double.
                if (m_Data.DataType != DataType.Double)
                {
                    PhysicsTrace.Trace(TraceEventType.Critical, "Signal.CopyFrom() - Source data type does not match destination data type");
                    rc = false;
                    break;
                }

                int destLen = m_NumberOfPoints * DataElementsPerPoint;
                int sourceLen = System.Math.Min(source.Length, numPoints * DataElementsPerPoint);
                int copyLen = System.Math.Min(destLen, sourceLen);

                // Data is read from array index 0 and written at the buffer's own Offset.
                Array.Copy(source, 0, m_Data.Buffer, m_Data.Offset, copyLen);
                m_NumberOfPoints = copyLen / DataElementsPerPoint;

            } while (false);

            return rc;
        }

        /// <summary>
        /// Copy from float buffer into this signal
        /// </summary>
        public virtual bool CopyFrom(float[] source, int numPoints)
        {
            bool rc = true;

            do
            {
                if (m_Data == null || source == null)
                {
                    PhysicsTrace.Trace(TraceEventType.Critical, "Signal.CopyFrom() - Source or destination buffer is null");
                    rc = false;
                    break;
                }

                if (m_Data.DataType != DataType.Float)
                {
                    PhysicsTrace.Trace(TraceEventType.Critical, "Signal.CopyFrom() - Source data type does not match destination data type");
                    rc = false;
                    break;
                }

                int destLen = this.m_NumberOfPoints * DataElementsPerPoint;
                int sourceLen = System.Math.Min(source.Length, numPoints * DataElementsPerPoint);
                int copyLen = System.Math.Min(destLen, sourceLen);

                Array.Copy(source, 0, this.m_Data.Buffer, this.m_Data.Offset, copyLen);
                this.m_NumberOfPoints = copyLen / DataElementsPerPoint;

            } while (false);

            return rc;
        }

        /// <summary>
        /// Copy from int buffer into this signal
        /// </summary>
        public virtual bool CopyFrom(int[] source, int numPoints)
        {
            bool rc = true;

            do
            {
                if (this.m_Data == null || source == null)
                {
                    PhysicsTrace.Trace(TraceEventType.Critical, "Signal.CopyFrom() - Source or destination buffer is null");
                    rc = false;
                    break;
                }

                if (this.m_Data.DataType != DataType.Int)
                {
                    PhysicsTrace.Trace(TraceEventType.Critical, "Signal.CopyFrom() - Source data type does not match destination data type");
                    rc = false;
                    break;
                }

                int destLen = this.m_NumberOfPoints * DataElementsPerPoint;
                int sourceLen = System.Math.Min(source.Length, numPoints * DataElementsPerPoint);
                int copyLen = System.Math.Min(destLen, sourceLen);

                Array.Copy(source, 0, this.m_Data.Buffer, this.m_Data.Offset, copyLen);
                this.m_NumberOfPoints = copyLen / DataElementsPerPoint;

            } while (false);

            return rc;
        }

        /// <summary>
        /// The buffer is replaced without copying, and the memory pool follows the new buffer.
        /// </summary>
        public virtual bool AssignDataBuffer(IDataBuffer buffer, int numPoints)
        {
            bool rc = true;

            if (buffer == null)
            {
                PhysicsTrace.Trace(TraceEventType.Critical, "Signal.AssignDataBuffer() - Buffer is null");
                rc = false;
            }
            else
            {
                // numPoints is clamped to whole points: 9 elements at 2 per point allow at most 4
                // points.
                numPoints = System.Math.Min(numPoints, buffer.Length / DataElementsPerPoint);
                this.m_Data = buffer;
                this.m_MemoryPool = buffer.MemoryPool;
                this.m_NumberOfPoints = numPoints;
            }

            return rc;
        }

        public virtual bool AssignDataBuffer(double[] buffer, int numPoints)
        {
            bool rc = true;

            if (buffer == null)
            {
                PhysicsTrace.Trace(TraceEventType.Critical, "Signal.AssignDataBuffer() - Buffer is null");
                rc = false;
            }
            else
            {
                numPoints = System.Math.Min(numPoints, buffer.Length / DataElementsPerPoint);
                // The new buffer spans exactly numPoints * DataElementsPerPoint elements at offset
                // 0. DefaultDataType is ignored, so even a HistogramSignal ends up holding
                // doubles.
                this.m_Data = new DataBuffer<double>(buffer, numPoints * DataElementsPerPoint, 0, true);
                this.m_MemoryPool = m_Data.MemoryPool;
                this.m_NumberOfPoints = numPoints;
            }

            return rc;
        }

        public virtual bool AssignDataBuffer(float[] buffer, int numPoints)
        {
            bool rc = true;

            if (buffer == null)
            {
                PhysicsTrace.Trace(TraceEventType.Critical, "Signal.AssignDataBuffer() - Buffer is null");
                rc = false;
            }
            else
            {
                numPoints = System.Math.Min(numPoints, buffer.Length / DataElementsPerPoint);
                // This is the float counterpart; the buffer spans numPoints * DataElementsPerPoint
                // elements from offset 0.
                this.m_Data = new DataBuffer<float>(buffer, numPoints * DataElementsPerPoint, 0, true);
                this.m_MemoryPool = m_Data.MemoryPool;
                this.m_NumberOfPoints = numPoints;
            }
            return rc;
        }

        public virtual bool AssignDataBuffer(int[] buffer, int numPoints)
        {
            bool rc = true;

            if (buffer == null)
            {
                PhysicsTrace.Trace(TraceEventType.Critical, "Signal.AssignDataBuffer() - Buffer is null");
                rc = false;
            }
            else
            {
                numPoints = System.Math.Min(numPoints, buffer.Length / DataElementsPerPoint);
                // This is the int counterpart; the wrapped array sets the buffer type regardless
                // of DefaultDataType.
                this.m_Data = new DataBuffer<int>(buffer, numPoints * DataElementsPerPoint, 0, true);
                this.m_MemoryPool = m_Data.MemoryPool;
                this.m_NumberOfPoints = numPoints;
            }

            return rc;
        }

        #endregion

        #region ICloneable

        /// <summary>
        /// Clone the contents of this object and return in a new object
        /// </summary>
        public abstract Signal Clone();

        #endregion


        #region Protected fields

        /// <summary>
        /// m_Data stays null until a constructor, Resize, CreateMergedBuffer or AssignDataBuffer
        /// supplies it. m_NumberOfPoints counts points, not elements.
        /// </summary>
        protected IDataBuffer m_Data;
        protected IMemoryPool m_MemoryPool;
        protected int m_NumberOfPoints;
        protected bool m_AllowCopyTypeConversion;

        #endregion
    }
}
