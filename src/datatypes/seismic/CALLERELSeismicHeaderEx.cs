using System;
using System.Runtime.Serialization;

namespace callerel.datatypes.seismic
{
	/// <summary>
	/// The extended CALLEREL header of a seismic file: the file layout version and the customer,
	/// location and owner strings.
	/// </summary>
	[DataContract]
	public class CALLERELSeismicHeaderEx
	{
		/// <summary>
		/// File layout version. Before 19 the info area in front of the samples is 1000 bytes,
		/// from 19 on it is 3000; from 13 on the trace maxima are stored as floats.
		/// </summary>
		[DataMember] public int m_version;
		[DataMember] public string m_customerName;
		[DataMember] public int m_customerID;
		[DataMember] public string m_locationName;
		[DataMember] public string m_ownerName;

		/// <summary>
		/// A new header describes the current layout, version 19 (3000-byte info area, float
		/// trace maxima). Strings start empty rather than null, because the metadata writer cannot
		/// store null.
		/// </summary>
		public CALLERELSeismicHeaderEx()
		{
			m_version = 19;
			m_customerName = "";
			m_locationName = "";
			m_ownerName = "";
		}
	}
}
