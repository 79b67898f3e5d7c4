/*
 * Holds every geo object in one flat list and also in one layer per type (3D surveys, 2D surveys,
 * mapping grids), with the layers indexed by GeoObjEnum value and 2D vintages looked up by name.
 * The add methods put objects into their layer, append them to the list and raise StorageUpdate
 * with a type flag. AddGeoObjects sends each item through a single-item add, so listeners get one
 * event per item and then one more for the whole batch. RemoveGeoObjects raises its event before
 * removing anything. All layers share one comparer that orders objects by ID.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using callerel.generics.arrays;
using Wintellect.PowerCollections;

namespace callerel.datatypes.surveys
{
    public class GeoObjStorage : IGeoObjStorage
    {
        private List<IGeoObj>  m_allObjs;
        private List<IGeoObjLayer> m_layers;
        private Dictionary<string, Vintage2D> m_vintages;   // canonical vintages

        /// <summary>
        /// One comparer, shared by all storages, orders every layer by ascending ID.
        /// </summary>
        static private GeoObjComparer m_comp = new GeoObjComparer();

        public GeoObjStorage()
        {
            m_allObjs = new List<IGeoObj>();
            m_layers = new List<IGeoObjLayer>();
            // The layers are added in the order that GetLayer and the typed getters index with
            // (int)GeoObjEnum, so each layer's list position must equal its enum value.
            m_layers.Add(new Seismic3DLayer(m_comp));
            m_layers.Add(new Seismic2DLayer(m_comp));
            m_layers.Add(new MappingGridLayer(m_comp));
            m_vintages = new Dictionary<string, Vintage2D>();
        }
        public IGeoObjLayer GetLayer(GeoObjEnum type)
        {
            // An enum value outside 0 to 2 has no layer, and the list indexer throws for it.
            return m_layers[(int)type];
        }
        public callerel.datatypes.surveys.Seismic3DLayer GetSeismic3DLayer()
        {
            return (Seismic3DLayer) m_layers[(int)GeoObjEnum.Seismic3D];
        }
        public callerel.datatypes.surveys.Seismic2DLayer GetSeismic2DLayer()
        {
            return (Seismic2DLayer) m_layers[(int)GeoObjEnum.SeismicSurvey2D]; 
        }
        public callerel.datatypes.surveys.MappingGridLayer GetMappingGridLayer()
        {
            return (MappingGridLayer) m_layers[(int)GeoObjEnum.MappingGrid];
        }
        public void AddMappingGrids(IList<IMappingGrid> grids)
        {
            MappingGridLayer layer = GetMappingGridLayer();
            layer.AddMany(grids);
            // Objects go to the layer first, then to the flat list, and the event fires last, so
            // handlers find them in both.
            foreach (IMappingGrid grid in grids)
            {
                m_allObjs.Add(grid);
            }
            if (StorageUpdate != null)
            {
                StorageUpdate(this,
                            new GeoObjectEventArgs(ArrayUtil.ToBaseArray<IMappingGrid, IGeoObj>(grids),
                                                     GeoObjectEventArgs.EventType.Create, GeoObjFlags.MappingGrid));
            }

        }
        public void AddSeismic2D(IList<ISeismicSurvey2D> surveys)
        {
            Seismic2DLayer layer = GetSeismic2DLayer();
            layer.AddMany(surveys);
            foreach (ISeismicSurvey2D survey in surveys)
            {
                // Handle multiple vintages here
                Vintage2D vintage;
                // Only surveys whose vintage name was registered through AddVintage join a
                // vintage; the others are stored without one.
                if (m_vintages.TryGetValue(survey.VintageName, out vintage))
                {
                    vintage.Add(survey);
                }
            }
            foreach (ISeismicSurvey2D survey in surveys)
            {
                m_allObjs.Add(survey);
            }
            if (StorageUpdate != null)
            {
                StorageUpdate(this,
                            new GeoObjectEventArgs(ArrayUtil.ToBaseArray<ISeismicSurvey2D, IGeoObj>(surveys),
                                                     GeoObjectEventArgs.EventType.Create, GeoObjFlags.Seismic2D));
            }
        }
        public void AddSeismic3D(IList<ISeismicSurvey3D> surveys)
        {
            Seismic3DLayer layer = GetSeismic3DLayer();
            layer.AddMany(surveys);

            foreach (ISeismicSurvey3D survey in surveys)
            {
                m_allObjs.Add(survey);
            }
            if (StorageUpdate != null)
            {
                StorageUpdate(this,
                            new GeoObjectEventArgs(ArrayUtil.ToBaseArray<ISeismicSurvey3D, IGeoObj>(surveys),
                                                     GeoObjectEventArgs.EventType.Create, GeoObjFlags.Seismic3D));
            }
        }
        /// <summary>
        /// Each supported object is added by a single-item call that raises its own typed event.
        /// The batch event afterwards repeats all of objs, including objects of other types that
        /// were not stored.
        /// </summary>
        public void AddGeoObjects(IList<IGeoObj> objs)
        {
            foreach (IGeoObj obj in objs)
            {
                // Dispatch based on known type, currently 3D seismic, 2D seismic and mapping grids
                if (obj is ISeismicSurvey3D)
                {
                    AddSeismic3D(new ISeismicSurvey3D[] { obj as ISeismicSurvey3D });
                }
                else if (obj is ISeismicSurvey2D)
                {
                    AddSeismic2D(new ISeismicSurvey2D[] { obj as ISeismicSurvey2D });
                }
                else if (obj is IMappingGrid)
                {
                    AddMappingGrids(new IMappingGrid[] { obj as IMappingGrid });
                }             
            }
            if (StorageUpdate != null)
            {
                StorageUpdate(this,
                            new GeoObjectEventArgs(objs,
                                                     GeoObjectEventArgs.EventType.Create, GeoObjFlags.Unknown));
            }
        }
        public void RemoveGeoObjects(IList<IGeoObj> objs)
        {
            // The event fires before removal, so handlers still find the objects in storage.
            if (StorageUpdate != null)
            {
                StorageUpdate(this,
                            new GeoObjectEventArgs(objs,
                                                     GeoObjectEventArgs.EventType.Remove, GeoObjFlags.Unknown));
            }
            foreach (IGeoObj obj in objs)
            {
                // List.Remove drops only the first match; objects of other types leave the flat
                // list only.
                m_allObjs.Remove(obj);
                if (obj is ISeismicSurvey3D)
                {
                    GetSeismic3DLayer().Remove(obj as ISeismicSurvey3D);
                }
                else if (obj is ISeismicSurvey2D)
                {
                    GetSeismic2DLayer().Remove(obj as ISeismicSurvey2D);
                }
                else if (obj is IMappingGrid)
                {
                    GetMappingGridLayer().Remove(obj as IMappingGrid);
                }
            }
        }
        public void AddVintage(Vintage2D vintage)
        {
            // Dictionary.Add throws ArgumentException when a vintage with the same name already
            // exists.
            m_vintages.Add(vintage.Name, vintage);
        }
        /// <summary>
        /// Returns null when no vintage has that name.
        /// </summary>
        private Vintage2D GetVintage(String vintageName)
        {
            Vintage2D vintage;
            if (m_vintages.TryGetValue(vintageName, out vintage))
            {
                return vintage;
            }
            return null;
        }

        public event EventHandler<GeoObjLayerEventArgs> LayerUpdate;

        public event EventHandler<GeoObjectEventArgs> StorageUpdate;

        private class GeoObjComparer : IComparer<ISeismicSurvey3D>, IComparer<ISeismicSurvey2D>,
               IComparer<IMappingGrid>
        {
            public int Compare(ISeismicSurvey3D x, ISeismicSurvey3D y)
            {
                // The result is negative, zero or positive as x's ID is below, equal to or above
                // y's.
                return x.ID - y.ID;
            }

            public int Compare(ISeismicSurvey2D x, ISeismicSurvey2D y)
            {
                return x.ID - y.ID;
            }
            public int Compare(IMappingGrid x, IMappingGrid y)
            {
                return x.ID - y.ID;
            }
        }
    }
}
