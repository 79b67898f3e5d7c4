/*
 * Chooses a seismic API access object by process bitness: a 32-bit process gets a
 * CALLERELSeismicApiAccess directly, and a 64-bit one gets the proxy exposed by a new
 * CALLERELSeismicApiFor64.
 */
using System;
using callerel.datatypes.seismicApi;

namespace callerel.CALLERELSeismicApi
{
    public static class CALLERELSeismicApiFactory
    {
        static public IGGXSeismicApiAccess GetSeismicApiAccess()
        {
            if (Is32BitProcess)
                return new CALLERELSeismicApiAccess();
            
            if (Is64BitProcess)
            {
                return new CALLERELSeismicApiFor64().SeismicApiProxy;
            }

            // Reached only when the pointer size is neither 4 nor 8 bytes, so callers can receive
            // null.
            return null;
        }

        static public bool Is64BitProcess
        {
            get
            {
                return (IntPtr.Size == 8);
            }
        }
        static public bool Is32BitProcess
        {
            get
            {
                return (IntPtr.Size == 4);
            }
        }
    }
}
