/*
 * Names two data sources with explicit values 0 and 1, so their integer codes stay fixed.
 */
namespace callerel.datatypes.factory
{
    public enum DataSource
    {
        IXVAVIA = 0,
        OpenWorks = 1,
    }
}
