/*
 * Holds faults in insertion order and hands out either the whole list or a filtered copy holding
 * only faults whose Display flag is set.
 */
using System.Collections.Generic;
using callerel.cstring;
using callerel.datatypes.coordsys;
using callerel.datatypes.geometry;
using callerel.generics.intervals;
using callerel.gpbase.gridding;
using callerel.datatypes.surveys;

namespace callerel.datatypes.faults
{
    public class FaultMgr : IFaultMgr
    {
        private List<IFault> m_faults;

        public FaultMgr()
        {
            m_faults = new List<IFault>();
        }

        public List<IFault> Faults
        {
            // Returns the live list, so callers who add or remove through it change this manager's
            // contents.
            get { return m_faults; }
        }
        public List<IFault> DisplayFaults
        {
            get
            {
                // Builds a new list on each call, so edits to the result leave m_faults unchanged.
                List<IFault> displayFaults = new List<IFault>();
                foreach (IFault flt in m_faults)
                {
                    if (flt.Display)
                        displayFaults.Add(flt);
                }

                return displayFaults;
            }
        }

        public void AddFault(IFault flt)
        {
            m_faults.Add(flt);
        }

        public void AddFaults(IList<IFault> faults)
        {
            m_faults.AddRange(faults);
        }
    }
}
