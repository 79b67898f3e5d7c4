namespace callerel.datatypes.faults
{
    /// <summary>
    /// Manages the fault segments of one interpretation. Nothing here reads segments yet; the
    /// factory only attaches a manager to the interpretation.
    /// </summary>
    public interface IFaultSegmentMgr
    {
    }
}
