/*
 * Keeps the loaded horizons and horizon groups, plus a dictionary from group ID to group so that
 * each horizon can be attached to its groups as it is added. Groups must be registered before the
 * horizons that name them. AddHorizon and AddHorizons look up each of a horizon's group IDs in the
 * map and skip IDs that have no group. A group added later does not pick up horizons that were
 * added earlier.
 */
using System.Collections.Generic;

namespace callerel.datatypes.horizons
{
    public class HorizonMgr : IHorizonMgr
    {
        private List<HorizonGroup> m_groups;
        /// <summary>
        /// Index of m_groups by group ID. Only AddGroup fills it, so groups appended straight to
        /// the Groups list are never found by ID.
        /// </summary>
        private Dictionary<int, HorizonGroup> m_groupMap;
        private List<IHorizon> m_horizons;

        public HorizonMgr()
        {
            m_groups = new List<HorizonGroup>();
            m_horizons = new List<IHorizon>();
            m_groupMap = new Dictionary<int, HorizonGroup>();
        }

        /// <summary>
        /// Returns the live list rather than a copy. Adding to it bypasses m_groupMap, and horizons
        /// added later will not join that group.
        /// </summary>
        public List<HorizonGroup> Groups
        {
            get { return m_groups; }

        }

        public List<IHorizon> Horizons
        {
            get { return m_horizons; }
        }

        /// <summary>
        /// Builds a new list on every call, keeping only horizons whose Display flag is set, in
        /// their original order. Changing the returned list does not change m_horizons.
        /// </summary>
        public List<IHorizon> DisplayHorizons
        {
            get
            {
                List<IHorizon> hrzs = new List<IHorizon>();

                foreach (IHorizon h in m_horizons)
                    if (h.Display) hrzs.Add(h);

                return hrzs;
            }
        }

        public void AddGroup(HorizonGroup group)
        {
            // The list append happens before the map insert. A duplicate ID makes Dictionary.Add
            // throw ArgumentException after the group is already in m_groups.
            m_groups.Add(group);
            m_groupMap.Add(group.ID, group);
        }

        public void AddHorizon(IHorizon hrz)
        {
            m_horizons.Add(hrz);

            List<int> gids = hrz.GroupIDs;

            for (int i = 0; i < gids.Count; i++)
            {
                HorizonGroup group;
                // Group IDs with no registered group are skipped without error, so the horizon is
                // still stored in m_horizons.
                if (m_groupMap.TryGetValue(gids[i], out group))
                {
                    group.Add(hrz);
                }
            }
        }

        public void AddHorizons(IList<IHorizon> horizons)
        {
            // Appends every horizon first, then attaches each one to its groups exactly as
            // AddHorizon does.
            m_horizons.AddRange(horizons);
            foreach (IHorizon h in horizons)
            {
                List<int> gids = h.GroupIDs;

                for (int i = 0; i < gids.Count; i++)
                {
                    HorizonGroup group;
                    if (m_groupMap.TryGetValue(gids[i], out group))
                    {
                        group.Add(h);
                    }
                }
            }
        }
    }
}
