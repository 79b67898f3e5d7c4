/*
 * Models one seismic trace in memory in one of three sample formats. SeisTrace holds the shared
 * state (start sample, count, sample interval, gain), and its virtual sample methods do nothing.
 * ByteSeisTrace, IntSeisTrace and FloatSeisTrace keep sbyte, short or float arrays. HatchTrace
 * picks the subclass from a format and sizes it through SetLength. StoreFloatVector scales the
 * input so its peak magnitude meets a format limit and remembers that peak as m_maxValue.
 * GetFloatVector multiplies the stored samples by m_maxValue and a per-format divisor to restore
 * floats.
 */
using System;
using System.Runtime.InteropServices;

using callerel.generics.arrays;

using callerel.datatypes.seismic;


namespace callerel.datatypes.seismic3D {
	internal class SeisTrace {
		/// <summary>
		/// Divisors applied on read: byte and float traces use kftTraceDiv, and short traces use
		/// kftIntDiv.
		/// </summary>
		public const float		kftTraceDiv = 0.007874016f;
		public const float		kftIntDiv = 3.0757874e-05f;

		public bool				m_live;

		/// <summary>
		/// Gain: the peak absolute sample found when storing, used as a multiplier when reading. It
		/// starts at 1, and ExtractGain never leaves it at 0.
		/// </summary>
		public float			m_maxValue;
		/// <summary>
		/// Root-mean-square of the stored vector. It is -1 after InitDataMembers until ExtractGain
		/// or ShallowCopy sets it.
		/// </summary>
		public float			m_rmsValue;

		public int				m_startSample; //not necessarily equal to scaled top sample
		public int				m_numSamples;
		public double				m_sampleInt;
		/// <summary>
		/// Reciprocal of m_sampleInt, set alongside it in the HatchTrace overloads that take an
		/// interval.
		/// </summary>
		public double				m_sampleIntRecip;

		protected bool			m_freesSamples;

		protected bool			m_loaded;

		public SeisTrace() {
			InitDataMembers();
		}

		public void	InitDataMembers() {
			m_loaded = false;

			m_startSample = 0;
			m_numSamples = 0;
			m_sampleInt = 0.0;
			m_sampleIntRecip = 0.0;

			m_freesSamples	 = true;

			// for scaling floats to ints
			m_maxValue = 1.0f;
			m_rmsValue = -1.0f;

			m_live = true;
		}

		/// <summary>
		/// Copies only when the formats match and both traces cover the same start and length. The
		/// base copies the gains, and each subclass copies its samples only after the base
		/// succeeds.
		/// </summary>
		public virtual bool	ShallowCopy(SeisTrace pSrc) {

			if (this.GetFormat() != pSrc.GetFormat())
				return false;

			m_loaded = true;

			if (this.m_startSample != pSrc.m_startSample || this.m_numSamples != pSrc.m_numSamples)
				return false;

			m_maxValue = pSrc.m_maxValue;
			m_rmsValue = pSrc.m_rmsValue;

			return true;
		}


		public virtual SeismicEnums.SampleFormatType	GetFormat() {
			return SeismicEnums.SampleFormatType.kFormatCompressed;
		}

		public virtual int	GetBytesPerSample() {
			return 0;
		}

		public virtual void	SetLength(int numSamples, int startSample) {
			//do nothing
		}


		public bool				IsLive() {
			return m_live;
		}

		public virtual void	ZeroTraceData() {
			// do nothing
		}

		public void SetGainValues(float maxValue, float rmsValue) {
			m_maxValue = maxValue;
		}

		public void GetGainValues(out float maxValue, out float rmsValue) {
			maxValue = m_maxValue;
			rmsValue = m_rmsValue;
		}

		public virtual void	GetFloatVector(float[] vector) {
			//do nothing
		}
		public virtual void GetFloatVector(float[] vector, int vectorOffset, int numSamplesToRead) {
			 //do nothing
		}

		/// <summary>
		/// Finds the peak absolute value and the RMS of the window. Example: samples 3 and -4 give
		/// maxValue 4 and rms sqrt(25/2) ≈ 3.54. A zero peak becomes 1 so the gain stays usable as
		/// a multiplier.
		/// </summary>
		private void ExtractGain(float[] vector, int startSample, int numSamples) {
			float	sum2 = 0;
			float maxValue = 0, val = 0;

			for (int i = 0; i < numSamples; i ++) {

				val = vector[startSample+i];

				sum2 += val * val;

				if (val> maxValue)
					maxValue = val;
				else if (-val> maxValue)
					maxValue = -val;
			}

			m_maxValue = maxValue;
			m_rmsValue = (float)Math.Sqrt(sum2/numSamples);

			if (m_maxValue == 0)
				m_maxValue = 1;
		}

		public void ScaleFloatVector(float[] vector, float maxValAllowed, int startSample, int numSamples) {
			// The count is capped at the trace length, but the vector is indexed from startSample,
			// so startSample + numSamples must fit within the vector.
			numSamples = Math.Min(numSamples, m_numSamples);

			float	floatMax = Math.Abs(maxValAllowed);
			float	floatMin = -1.0f * floatMax;

			double	scale = 1.0;
		
			ExtractGain(vector, startSample,numSamples);

			// A near-zero RMS means an effectively silent vector. It is left unscaled, keeping the
			// gains ExtractGain just set.
			if (m_rmsValue < 0.00000000000000000001f)
			{
				return;
			}

			// Example: maxValAllowed 127 and a peak of 4 give scale 31.75, so -4 becomes -127. The
			// clamps below hold any rounding overshoot to ±127.
			if (m_maxValue > 0.0000000001f)
				scale = floatMax/m_maxValue;
			else
				scale = 0.0;

			for (long j = startSample; j < startSample + numSamples; j ++)
				{
				vector[j] = (float)(vector[j] * scale);

				if (vector[j] < floatMin)
					vector[j] = floatMin;
				if (vector[j] > floatMax)
					vector[j] = floatMax;
				}
		}

		public virtual void StoreFloatVector(float[] vector) {
			//do nothing
		}

		static public SeisTrace		HatchTrace(SeisFile file,
											  int kStart,
											  int kEnd) {
			return HatchTrace(file, kStart, kEnd, 1);
		}

		/// <summary>
		/// The start is shifted by the brick's scaled start sample. incr decimates the range, rounding
		/// the count up. Example: kStart 0, kEnd 100, incr 2 gives 101/2 = 50.5, so 51 samples.
		/// </summary>
		static public SeisTrace	HatchTrace(SeisFile file,
											int kStart,
											int kEnd, int incr) {
			SeismicEnums.SampleFormatType	sampleFormat = file.GetTraceFormatType();
			int	scaledStart = file.m_brickInfo.m_svStartSample;

			// I find this all very strange
			// It seems to work OK though
			SeisTrace	hatchedTrace = null;
			switch (sampleFormat) 
			{
				case SeismicEnums.SampleFormatType.kFormatUnscaled:
					hatchedTrace = new ByteSeisTrace();
				break;

				case SeismicEnums.SampleFormatType.kFormatInt:
					hatchedTrace = new IntSeisTrace();
				break;

				case SeismicEnums.SampleFormatType.kFormatFloat:
					hatchedTrace = new FloatSeisTrace();
				break;

				default: 
				break;
			}

			// Decimation widens the interval: ZInterval 0.004 with incr 2 gives 0.008.
			hatchedTrace.m_sampleInt = file.VolGeom.ZInterval * incr;
			hatchedTrace.m_sampleIntRecip = 1.0/hatchedTrace.m_sampleInt;

			// The trace start is offset by the brick's scaled start sample, so kStart 5 with a
			// scaled start of 100 gives 105.
			int thisStart = kStart + scaledStart;
			int numSamples = (kEnd - kStart + 1);
			numSamples = (int)Math.Ceiling((double)numSamples / (double)incr);
			hatchedTrace.SetLength(numSamples, thisStart);

			return hatchedTrace;
		}                        

		// a more general creator method used when creating generalized seismic-like objects such as residuals
		static public SeisTrace	HatchTrace(SeismicEnums.SampleFormatType format, double sampleInt, double startTime, double endTime) {

			SeisTrace	hatchedTrace = null;

			// I find this all very strange
			// It seems to work OK though
			switch (format) 
			{
				case SeismicEnums.SampleFormatType.kFormatUnscaled:
					hatchedTrace = new ByteSeisTrace();
				break;

				case SeismicEnums.SampleFormatType.kFormatInt:
					hatchedTrace = new IntSeisTrace();
				break;

				case SeismicEnums.SampleFormatType.kFormatFloat:
					hatchedTrace = new FloatSeisTrace();
				break;

				default: 
				break;
			}

			hatchedTrace.m_sampleInt = sampleInt;
			hatchedTrace.m_sampleIntRecip = 1.0/sampleInt;

			double d1 = startTime/sampleInt;
			int startSample = (d1 <= 0.0) ? (int) (d1 - 0.5) : (int) (d1 + 0.5);

			d1 = endTime /sampleInt;
			int endSample = (d1 <= 0.0) ? (int) (d1 - 0.5) : (int) (d1 + 0.5);
			int numSamples = endSample - startSample + 1;

			hatchedTrace.SetLength(numSamples, startSample);

			return hatchedTrace;
		}


		//in this version all has to be come in
		static public SeisTrace	HatchTrace(SeismicEnums.SampleFormatType format, int numSamples) {

			SeisTrace	hatchedTrace = null;

			// I find this all very strange
			// It seems to work OK though
			switch (format) 
			{
				case SeismicEnums.SampleFormatType.kFormatUnscaled:
					hatchedTrace = new ByteSeisTrace();
				break;

				case SeismicEnums.SampleFormatType.kFormatInt:
					hatchedTrace = new IntSeisTrace();
				break;

				case SeismicEnums.SampleFormatType.kFormatFloat:
					hatchedTrace = new FloatSeisTrace();
				break;

				default: 
				break;
			}

			hatchedTrace.m_sampleInt = 0.002;
			hatchedTrace.SetLength(numSamples, 0);

			return hatchedTrace;
		}

		/// <summary>
		/// Subclasses return a handle that pins their sample array, and the caller must Free it to
		/// unpin. The base returns an unallocated handle.
		/// </summary>
		public virtual GCHandle GetBufferLock()
		{
			return new GCHandle();  //So Apex doesnt have to do an 64 bit check first
		}
	}

	/// <summary>
	/// One signed byte per sample. Stored values are the scaled floats rounded into -127..127.
	/// </summary>
	internal class ByteSeisTrace : SeisTrace {
		protected sbyte[]	m_byteData;

		public ByteSeisTrace() {
			// do nothing
		}

		public override SeismicEnums.SampleFormatType GetFormat() {
			return SeismicEnums.SampleFormatType.kFormatUnscaled;
		}

		public override int GetBytesPerSample() {
			return 1;
		}


		public override bool	ShallowCopy(SeisTrace pSrc) {

			if (!base.ShallowCopy(pSrc)) {
				return false;
			}
	
			// The cast relies on the base check having matched formats; kFormatUnscaled is
			// reported by this class.
			ByteSeisTrace	pByteSrc = (ByteSeisTrace) pSrc;

			Array.Copy(pByteSrc.GetByteDataPtr(), m_byteData, m_numSamples);		
			
			return true;
		}

		/// <summary>
		/// Allocates a new zeroed array, so any earlier samples are discarded.
		/// </summary>
		public override void SetLength(int numSamples, int startSample) {
			m_byteData = new sbyte[numSamples];
			m_numSamples = numSamples;
			m_startSample = startSample;
		}

		public override GCHandle GetBufferLock()
		{
			return GCHandle.Alloc(this.m_byteData, GCHandleType.Pinned);
		}
		public sbyte[]	GetByteDataPtr() {
			return m_byteData;
		}

		public override void	ZeroTraceData() {
			ArrayUtil.SetArray<sbyte>(m_byteData, 0);
		}

		public override void	GetFloatVector(float[] vector) {
			int	numSamples = m_numSamples;
			sbyte[] byteData = m_byteData;
			for (int k = 0; k < numSamples; k ++) {
				vector[k] = m_maxValue * byteData[k] * kftTraceDiv;
			}
		}

		/// <summary>
		/// Reads from the start of the sample array and writes at vectorOffset. A numSamplesToRead
		/// beyond the array length throws IndexOutOfRangeException.
		/// </summary>
		public override void GetFloatVector(float[] vector, int vectorOffset, int numSamplesToRead) {
			sbyte[] byteData = m_byteData;
			for (int k = 0; k < numSamplesToRead; k ++) {
				vector[k+vectorOffset] = m_maxValue * byteData[k] * kftTraceDiv;
			}
		}

		public override void StoreFloatVector(float[] vector) {
			// Scales the caller's vector in place, then rounds half away from zero. For example,
			// 126.6 becomes 127 and -3.6 becomes -4, since the cast truncates toward zero.
			ScaleFloatVector(vector, 127.0f, 0, m_numSamples);
			for (int k = 0; k < m_numSamples; k ++) {
				if (vector[k] >= 0.0 ) {
					m_byteData[k] = (sbyte)(vector[k] + 0.5);
				}
				else {
					m_byteData[k] = (sbyte)(vector[k] - 0.5);
				}
			}
		}
	}


	/// <summary>
	/// Two-byte samples. The peak is scaled to 0x7F00 (32512) before rounding to short.
	/// </summary>
	internal class IntSeisTrace : SeisTrace {
		protected short[]	m_intData;

		public IntSeisTrace() {
			// do nothing
		}

		public override SeismicEnums.SampleFormatType GetFormat() {
			return SeismicEnums.SampleFormatType.kFormatInt;
		}

		public override int GetBytesPerSample() {
			return 2;
		}

		public override bool	ShallowCopy(SeisTrace pSrc) {

			if (!base.ShallowCopy(pSrc)) {
				return false;
			}
	
			IntSeisTrace	pIntSrc = (IntSeisTrace) pSrc;

			Array.Copy(pIntSrc.GetIntDataPtr(), GetIntDataPtr(), m_numSamples);

			return true;
		}

		public override void SetLength(int numSamples, int startSample) {
			m_intData = new short[numSamples];
			m_numSamples = numSamples;
			m_startSample = startSample;
		}

		public override GCHandle GetBufferLock()
		{
			return GCHandle.Alloc(this.m_intData, GCHandleType.Pinned);
		}
		public short[]	GetIntDataPtr() {
			return m_intData;
		}

		public override void	ZeroTraceData() {
			ArrayUtil.SetArray<short>(m_intData, 0);
		}

		public override void	GetFloatVector(float[] vector) {
			for (int k = 0; k < m_numSamples; k ++) {
				vector[k] = (m_maxValue * m_intData[k] * kftIntDiv); 
			}
		}

		public override void GetFloatVector(float[] vector, int vectorOffset, int numSamplesToRead) {
			for (int k = 0; k < numSamplesToRead; k ++) {
				vector[k+vectorOffset] = (m_maxValue * m_intData[k] * kftIntDiv); 
			}
		}

		public override void StoreFloatVector(float[] vector) {
			ScaleFloatVector(vector, 0x7F00, 0, m_numSamples);
			for (int k = 0; k < m_numSamples; k ++) {
				if (vector[k] >= 0.0 ) {
					m_intData[k] = (short)(vector[k] + 0.5);
				}
				else {
					m_intData[k] = (short)(vector[k] - 0.5);
				}
			}
		}
	}


	/// <summary>
	/// Four-byte samples. After the same 127 peak scaling used for byte traces, the scaled floats
	/// are copied bit for bit.
	/// </summary>
	internal class FloatSeisTrace : SeisTrace {
		protected float[] m_floatData;

		public FloatSeisTrace() {
			// do nothing
		}

		public override SeismicEnums.SampleFormatType GetFormat() {
			return SeismicEnums.SampleFormatType.kFormatFloat;
		}

		public override int GetBytesPerSample() {
			return 4;
		}


		public override bool ShallowCopy(SeisTrace pSrc) {
			if (!base.ShallowCopy(pSrc)) {
				return false;
			}

			FloatSeisTrace	pFloatSrc = (FloatSeisTrace) pSrc;

			Array.Copy(pFloatSrc.GetFloatDataPtr(), GetFloatDataPtr(), m_numSamples);

			return true;
		}

		public override void SetLength(int numSamples, int startSample) {
			m_floatData = new float[numSamples];
			m_numSamples = numSamples;
			m_startSample = startSample;
		}


		public override GCHandle GetBufferLock()
		{
			return GCHandle.Alloc(this.m_floatData, GCHandleType.Pinned);
		}
		public float[]	GetFloatDataPtr() {
			return m_floatData;
		}

		public override void	ZeroTraceData() {
			ArrayUtil.SetArray<float>(m_floatData, 0);
		}

		public override void GetFloatVector(float[] vector) {
			float[] floatData = m_floatData;		
			for (int k = 0; k < m_numSamples; k ++) {
				vector[k] = (m_maxValue * floatData[k] * kftTraceDiv); 
			}
		}
		public override void GetFloatVector(float[] vector, int vectorOffset, int numSamplesToRead) {
			float[] floatData = m_floatData;
			for (int k = 0; k < numSamplesToRead; k ++) {
				vector[k+vectorOffset] = (m_maxValue * floatData[k] * kftTraceDiv); 
			}
		}

		public unsafe override void	StoreFloatVector(float[] vector) {
			ScaleFloatVector(vector, 127.0f, 0, m_numSamples);
			// Both arrays are pinned for a raw copy of m_numSamples * 4 bytes. The vector needs at
			// least m_numSamples elements, and neither array may be empty, since element 0 is
			// addressed.
			fixed (float* pF = &m_floatData[0]) {
				fixed (float* pV = &vector[0]) {
					byte* pTo = (byte*)pF;
					byte* pFrom = (byte*)pV;
					int bytes = m_numSamples * 4;

					for (int i = 0; i < bytes; ++i) {
						*pTo++ = *pFrom++;
					}
				}
			}
		}
	}
}
