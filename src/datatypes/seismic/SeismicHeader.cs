using System;
using System.Runtime.Serialization;

namespace callerel.datatypes.seismic
{
	/// <summary>
	/// The common header of a seismic dataset: its name, description, sample format and the
	/// dataset-wide amplitude statistics. It is stored in the 64-bit metadata block and is sent to
	/// the seismic API service when a volume is created.
	/// </summary>
	[DataContract]
	public class SeismicHeader
	{
		/// <summary>largest absolute amplitude of the dataset</summary>
		[DataMember] public double m_datasetMaxValue;
		[DataMember] public double m_datasetMinValue;
		[DataMember] public string m_datasetName;
		[DataMember] public double m_datasetRMSValue;
		[DataMember] public string m_procDescription;
		[DataMember] public SeismicEnums.SampleFormatType m_sampleFormat;
		[DataMember] public SeismicEnums.SeisDataType m_seisDataType;
		/// <summary>version text of the dataset (not the file layout version of CALLERELSeismicHeaderEx)</summary>
		[DataMember] public string m_version;

		/// <summary>
		/// Strings start empty rather than null, because the metadata writer cannot store null.
		/// Samples default to bytes.
		/// </summary>
		public SeismicHeader()
		{
			m_datasetName = "";
			m_procDescription = "";
			m_version = "";
			m_sampleFormat = SeismicEnums.SampleFormatType.kFormatUnscaled;
		}

		/// <summary>
		/// Copies every field of src into this header.
		/// </summary>
		public void Copy(SeismicHeader src)
		{
			m_datasetMaxValue = src.m_datasetMaxValue;
			m_datasetMinValue = src.m_datasetMinValue;
			m_datasetName = src.m_datasetName;
			m_datasetRMSValue = src.m_datasetRMSValue;
			m_procDescription = src.m_procDescription;
			m_sampleFormat = src.m_sampleFormat;
			m_seisDataType = src.m_seisDataType;
			m_version = src.m_version;
		}
	}
}
