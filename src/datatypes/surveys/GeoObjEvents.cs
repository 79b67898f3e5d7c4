using System;
using System.Collections.Generic;

namespace callerel.datatypes.surveys
{
    /// <summary>
    /// The kind of a geo object. The values are the storage's layer indices.
    /// </summary>
    public enum GeoObjEnum
    {
        Seismic3D = 0,
        SeismicSurvey2D = 1,
        MappingGrid = 2,
    }

    /// <summary>
    /// The kinds of object a storage event carries; Unknown for a mixed batch.
    /// </summary>
    [Flags]
    public enum GeoObjFlags
    {
        Unknown = 0,
        Seismic3D = 1,
        Seismic2D = 2,
        MappingGrid = 4,
    }

    /// <summary>
    /// Tells listeners which objects were added to or are about to be removed from a storage.
    /// </summary>
    public class GeoObjectEventArgs : EventArgs
    {
        public enum EventType
        {
            Create,
            Remove,
        }

        private IList<IGeoObj> m_objs;
        private EventType m_type;
        private GeoObjFlags m_flags;

        public GeoObjectEventArgs(IList<IGeoObj> objs, EventType type, GeoObjFlags flags)
        {
            m_objs = objs;
            m_type = type;
            m_flags = flags;
        }

        public IList<IGeoObj> Objects
        {
            get { return m_objs; }
        }

        public EventType Type
        {
            get { return m_type; }
        }

        public GeoObjFlags Flags
        {
            get { return m_flags; }
        }
    }

    /// <summary>
    /// The argument of a storage's LayerUpdate event.
    /// </summary>
    public class GeoObjLayerEventArgs : EventArgs
    {
    }
}
