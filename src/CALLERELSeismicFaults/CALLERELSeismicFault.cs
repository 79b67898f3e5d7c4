using callerel.datatypes.coordsys;
using callerel.datatypes.faults;

namespace callerel.CALLERELSeismicFaults
{
    /// <summary>
    /// A fault as the interpretation metadata lists it. FileName is the full path of the fault's
    /// file; the colour is kept as separate R, G and B bytes. New faults start hidden, like
    /// horizons.
    /// </summary>
    public class CALLERELSeismicFault : IFault
    {
        private string m_name;
        private string m_symbol;
        private string m_fileName;
        private string m_hsfID;
        private int m_ID;
        private SeismicZUnit.ZUnit m_zunit;
        private byte m_colorR;
        private byte m_colorG;
        private byte m_colorB;
        private bool m_display;

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string Symbol
        {
            get { return m_symbol; }
            set { m_symbol = value; }
        }

        public string FileName
        {
            get { return m_fileName; }
            set { m_fileName = value; }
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

        public SeismicZUnit.ZUnit ZUnit
        {
            get { return m_zunit; }
            set { m_zunit = value; }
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

        public bool Display
        {
            get { return m_display; }
            set { m_display = value; }
        }
    }
}
