using System.Runtime.Serialization;

namespace callerel.datatypes.coordsys
{
    /// <summary>
    /// One of the stock length units. The unit is persisted as the int of its StockLenUnits
    /// value.
    /// </summary>
    [DataContract]
    public class StockLengthUnit : ILengthUnit
    {
        /// <summary>
        /// The stock units; the short and the STOCK_LEN_ spellings name the same values.
        /// </summary>
        public enum StockLenUnits
        {
            STOCK_LEN_FEET = 0,
            Feet = STOCK_LEN_FEET,
            STOCK_LEN_METER = 1,
            Meters = STOCK_LEN_METER
        }

        [DataMember]
        private StockLenUnits m_lenUnit;

        public StockLengthUnit(StockLenUnits u)
        {
            m_lenUnit = u;
        }

        public StockLenUnits LenUnit
        {
            get { return m_lenUnit; }
        }
    }
}
