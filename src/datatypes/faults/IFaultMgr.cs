using System.Collections.Generic;

namespace callerel.datatypes.faults
{
    /// <summary>
    /// Keeps an interpretation's faults; DisplayFaults lists those shown.
    /// </summary>
    public interface IFaultMgr
    {
        List<IFault> Faults { get; }
        List<IFault> DisplayFaults { get; }
        void AddFault(IFault flt);
    }
}
