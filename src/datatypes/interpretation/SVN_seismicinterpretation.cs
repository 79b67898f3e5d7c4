/*
 * Holds the settings and object managers of one seismic interpretation. SVNInterpInfo is a plain
 * property bag: every property reads and writes its own backing field, with no checks or links
 * between fields. SVNSeismicInterpretation gathers that info with the storage, horizon, fault,
 * horizon-pick and fault-segment managers. The horizon and fault managers are built with the
 * object and cannot be replaced; the others can be set.
 */
using callerel.datatypes.coordsys;
using callerel.datatypes.geometry;
using callerel.datatypes.faults;
using callerel.datatypes.horizons;
using callerel.datatypes.surveys;
using callerel.datatypes.seismic;
using callerel.datatypes.seismic3D;

namespace callerel.datatypes.interpretation 
{
	/// <summary>
	/// Summary description for SVNInterpInfo.
	/// </summary>
	public class SVNInterpInfo : callerel.datatypes.interpretation.ISeismicInterpInfo
	{
		public GeoRect AOIExtents 
		{ 
			get { return m_aoi; }
			set { m_aoi = value; }
		}

		public callerel.datatypes.coordsys.StockLengthUnit.StockLenUnits LengthUnits 
		{ 
			get { return m_lenUnits; }
			set { m_lenUnits = value; }
		}

		public callerel.datatypes.coordsys.ICoordSysInfo CoordSys
		{
			get { return m_iCoordSys; }
			set { m_iCoordSys = value; }
		}

		public float Datum 
		{ 
			get { return m_datum; } 
			set { m_datum = value; }
		}

		public callerel.datatypes.geometry.GeoRect InterpExtents
		{ 
			get { return m_extents; } 
			set { m_extents = value; }
		}	

		public string InterpName
		{ 
			get { return m_interpName; }
			set { m_interpName = value; }
		}

		public string InterpreterHsfID
		{
			get
			{
				return this.m_interpreterHsfID;
			}
			set
			{
				this.m_interpreterHsfID = value;
			}
		}

		public bool IsDOW
		{ 
			get { return m_isDOW; } 
			set { m_isDOW = value; } 
		}

		public SeismicZUnit.ZUnit MainDomain
		{ 
			get { return m_zunit; }
			set { m_zunit = value; }
		}

		public string ProjectName
		{ 
			get { return m_projectName; }
			set { m_projectName = value; }
		}

		public float ReplacementVelocity 
		{ 
			get { return m_replacementVelocity; }
			set { m_replacementVelocity = value; }
		}

		/// <summary>
		/// Stored apart from AOIExtents; nothing here checks or clears the extents when this flag
		/// changes, so callers must keep the two consistent.
		/// </summary>
		public bool UsingAOI		  
		{ 
			get { return m_aoiInUse; }
			set { m_aoiInUse = value; } 
		}

		private GeoRect m_extents;
		private ICoordSysInfo m_iCoordSys;
		private float m_datum;
		private GeoRect m_aoi;
		private bool m_aoiInUse;
		private bool m_isDOW;
		private string m_interpName;
		private string m_projectName;
		private SeismicZUnit.ZUnit m_zunit;
		private float m_replacementVelocity;
		private StockLengthUnit.StockLenUnits m_lenUnits;
		private string m_interpreterHsfID;
 
		/// <summary>
		/// Leaves every field at its default (references null, floats zero, flags false), so
		/// callers set each value they need.
		/// </summary>
		public SVNInterpInfo()
		{
		}


	}

	/// <summary>
	/// Summary description for SVNSeismicInterpretation.
	/// </summary>
	public class SVNSeismicInterpretation : 
		callerel.datatypes.interpretation.ISeismicInterpMeta
	{
		public callerel.datatypes.interpretation.ISeismicInterpInfo InterpInfo
		{
			get { return m_info; }
			set { m_info = value; }
		}

		/// <summary>
		/// Get-only: the manager created in the field initializer stays for the life of this
		/// object.
		/// </summary>
		public callerel.datatypes.horizons.IHorizonMgr HorizonMgr
		{
			get { return m_hrzMgr; }
		}

		public callerel.datatypes.faults.IFaultMgr FaultMgr	
		{
			get { return m_fltMgr; }
		}

		public callerel.datatypes.faults.IFaultSegmentMgr FaultSegmentMgr
		{
			get { return m_fltSegmentMgr; }
			set { m_fltSegmentMgr = value; }
		}

		/// <summary>
		/// Null until assigned, unlike the horizon and fault managers, which exist from
		/// construction; FaultSegmentMgr behaves the same way.
		/// </summary>
		public callerel.datatypes.horizons.IHorizonPicksMgr HorizonPicksMgr
		{
			get { return m_hrzPicksMgr; }
			set { m_hrzPicksMgr = value; }
		}

		public callerel.datatypes.surveys.IGeoObjStorage Storages
		{
			get
			{
				return m_storages;
			}
			set
			{
				m_storages = value;
			}
		}

		private ISeismicInterpInfo m_info;
		/// <summary>
		/// Starts as an empty GeoObjStorage, so Storages is non-null unless a caller sets it to
		/// null.
		/// </summary>
		private callerel.datatypes.surveys.IGeoObjStorage m_storages = new GeoObjStorage();
		
		private IHorizonMgr m_hrzMgr = new callerel.datatypes.horizons.HorizonMgr();
		private callerel.datatypes.horizons.IHorizonPicksMgr m_hrzPicksMgr;

		private IFaultMgr m_fltMgr = new callerel.datatypes.faults.FaultMgr();
		IFaultSegmentMgr m_fltSegmentMgr;

		public SVNSeismicInterpretation()
		{
		}

	}
}
