/*
 * Supplies CALLEREL-format seismic objects through ISeismicFactory. Constructing the factory
 * installs horizon-pick and fault-segment managers on the given interpretation, and
 * GetHorizonPicksMgr later hands back whatever the interpretation holds. Readers come back with no
 * volume opened. CreateVolume first makes the file through the seismic API and closes any service
 * channel, and only then opens the file for writing.
 */
using System;
using System.IO;
using System.ServiceModel;

using callerel.datatypes.interpretation;
using callerel.datatypes.surveys;
using callerel.datatypes.horizons;
using callerel.datatypes.faults;
using callerel.datatypes.seismic2D;
using callerel.datatypes.seismic3D;
using callerel.datatypes.geometry;
using callerel.datatypes.seismic;

using callerel.datatypes.seismicApi;
using callerel.CALLERELSeismicApi;
using callerel.generics.intervals;

namespace callerel.datatypes.factory
{
    /// <summary>
    /// Adds the brick layout and the extended header to the base path, geometry and header.
    /// CreateVolume rejects any other VolumeCreateInfoBase.
    /// </summary>
    public class CALLERELVolumeCreateInfo : VolumeCreateInfoBase
    {
        public CALLERELSeismicHeaderEx CALLERELHeader;
        public CALLERELSeismic3DBrickInfo BrickInfo;

        public CALLERELVolumeCreateInfo(string volumePath, VolumeGeometry volGeom, SeismicHeader header, CALLERELSeismic3DBrickInfo brickInfo, CALLERELSeismicHeaderEx headerEx)
            : base(volumePath, volGeom, header)
        {
            BrickInfo = brickInfo;
            CALLERELHeader = headerEx;
        }
    }

    // This class is a factory for creating objects specific to the CALLEREL file format
    public class CALLERELSeismicFactory : ISeismicFactory
    {
        ISeismicInterpMeta m_interp = null;

        /// <summary>
        /// Writes into the interpretation passed in and replaces its existing managers, so interp
        /// and its InterpInfo must be non-null.
        /// </summary>
        public CALLERELSeismicFactory(ISeismicInterpMeta interp)
        {
            m_interp = interp;
            interp.HorizonPicksMgr = new IxvaViaHorizonPicksMgr(interp.InterpInfo.InterpName);
            interp.FaultSegmentMgr = new CALLERELSeismicFaults.CALLERELSeismicFaultSegmentMgr(interp.InterpInfo.InterpName);
        }

        public ISeismic3DRead GetVolumeReader()
        {
            // Each call returns a new file object that has no volume opened yet.
            return new CALLERELSeismic3DFile64();
        }

        public ISeismic3D GetVolumeReadWriter()
        {
            return new CALLERELSeismic3DFile64();
        }

        public ISeismic3D CreateVolume(VolumeCreateInfoBase info)
        {
            CALLERELVolumeCreateInfo callerelInfo = info as CALLERELVolumeCreateInfo;
            if (callerelInfo == null)
                throw new ArgumentException("CreateVolume requires a CALLERELVolumeCreateInfo instance");
            IGGXSeismicApiAccess iggx = CALLERELSeismicApiFactory.GetSeismicApiAccess();

            // The file has to exist on disk before OpenVolumeForWrite, so creation through the API
            // must come first; a file it could not create is not opened.
            bool created = iggx.Create3DSeismicFile(callerelInfo.VolumePath, callerelInfo.VolumeGeom, callerelInfo.Header, callerelInfo.BrickInfo, callerelInfo.CALLERELHeader);
            // A service proxy's channel is closed once the file is made.
            ICommunicationObject channel = iggx as ICommunicationObject;
            if (channel != null)
                channel.Close();
            // The channel is closed before the result is tested, so a failed creation still
            // releases it.
            if (!created)
                throw new IOException("The seismic API could not create " + callerelInfo.VolumePath);

            CALLERELSeismic3DFile64 file = new CALLERELSeismic3DFile64();
            file.OpenVolumeForWrite(callerelInfo.VolumePath);

            return file;
        }

        public string BuildOpenVolumeStr(ISeismicSurvey3D iSurv3D, VersionRecord vRec)
        {
            // Only the version record's file name is used; the survey argument is ignored.
            return vRec.FileName;
        }

        public IHorizonPicksMgr GetHorizonPicksMgr()
        {
            // Returns the manager the interpretation holds now. That is the one the constructor
            // installed, unless it has been replaced since.
            return m_interp.HorizonPicksMgr;
        }
    }
}
