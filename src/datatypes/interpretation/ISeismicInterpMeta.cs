namespace callerel.datatypes.interpretation
{
    /// <summary>
    /// An interpretation as the seismic factory sees it: its global info, and the horizon-pick and
    /// fault-segment managers the factory hands it.
    /// </summary>
    public interface ISeismicInterpMeta
    {
        ISeismicInterpInfo InterpInfo { get; }

        callerel.datatypes.horizons.IHorizonPicksMgr HorizonPicksMgr { get; set; }

        callerel.datatypes.faults.IFaultSegmentMgr FaultSegmentMgr { get; set; }
    }
}
