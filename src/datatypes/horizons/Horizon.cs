/*
 * Stores the attributes of one interpreted horizon as plain settable properties, plus a list of
 * group IDs. Setters keep no links between fields, so the packed ColorRGB value and the separate
 * R, G and B bytes are stored independently and may disagree. SVNInterpReader creates each
 * Horizon, sets its properties from the metadata stream in file order, and passes the finished
 * list to the horizon manager.
 */
using System.Collections.Generic;
using callerel.datatypes.coordsys;
using callerel.datatypes.geometry;
using callerel.datatypes.surveys;

namespace callerel.datatypes.horizons
{
    public class Horizon : IHorizon
    {
        private string m_formationName;
        private uint m_color;
        private byte m_colorR;
        private byte m_colorG;
        private byte m_colorB;
        private EventDectectParams m_eventParams;
        private ZapParams m_zapParams;

        private string m_horizonName;

        private string m_symbol;

        private string m_hsfID;
        private int m_ID;

        private string m_interpreter;
        private bool m_isMultiZ;
        /// <summary>
        /// Holds NaN when the metadata marks K as invalid.
        /// </summary>
        private float m_K;

        /// <summary>
        /// Initialized at declaration, so GroupIDs never returns null, even before any ID is added.
        /// </summary>
        private List<int> m_groupIDs = new List<int>();

        private HorizonUsage m_usage;
        private string m_interpretationPath;

        private bool m_display;
        public Horizon()
        {
            // New horizons start hidden, and the metadata reader does not set Display, so a loaded
            // horizon shows only after Display is set to true.
            m_display = false;
        }
        public string AssocFormationName
        {
            get { return m_formationName; }
            set { m_formationName = value; }
        }

        public uint ColorRGB
        {
            get { return m_color; }
            set { m_color = value; }
        }

        public byte ColorR
        {
            get { return m_colorR; }
            set { m_colorR = value; }
        }

        public byte ColorG
        {
            get { return m_colorG; }
            set { m_colorG = value; }
        }

        public byte ColorB
        {
            get { return m_colorB; }
            set { m_colorB = value; }
        }

        public EventDectectParams DetectInfo
        {
            get { return m_eventParams; }
            set { m_eventParams = value; }
        }

        public string HorizonName
        {
            get { return m_horizonName; }
            set { m_horizonName = value; }
        }

        public string HsfID
        {
            get { return m_hsfID; }
            set { m_hsfID = value; }
        }

        public int ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }

        public string Interpreter
        {
            get { return m_interpreter; }
            set { m_interpreter = value; }
        }

        public bool IsMultiZ
        {
            get { return m_isMultiZ; }
            set { m_isMultiZ = value; }
        }

        public float K
        {
            get { return m_K; }
            set { m_K = value; }
        }

        public string InterpretationPath
        {
            get { return m_interpretationPath; }
            set { m_interpretationPath = value; }
        }

        public string Symbol
        {
            get { return m_symbol; }
            set { m_symbol = value; }
        }

        public ZapParams ZapInfo
        {
            get { return m_zapParams; }
            set { m_zapParams = value; }
        }

        public HorizonUsage Usage
        {
            get { return m_usage; }
            set { m_usage = value; }
        }

        public List<int> GroupIDs
        {
            // Returns the live list, so changes made through it bypass AddGroupID and
            // RemoveGroupID.
            get { return m_groupIDs; }
        }
        
        public void AddGroupID(int id)
        {
            // Duplicates are allowed, so adding 3 twice stores it twice.
            m_groupIDs.Add(id);
        }

        public bool RemoveGroupID(int id)
        {
            // Removes only the first match and returns false when the ID is absent; with IDs [3,
            // 3], one call leaves [3].
            return m_groupIDs.Remove(id);
        }

        public bool Display
        {
            get 
            { 
                return m_display; 
            }
            set 
            { 
                m_display = value; 
            }
        }
    }
}
