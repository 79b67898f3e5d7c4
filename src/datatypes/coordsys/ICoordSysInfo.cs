namespace callerel.datatypes.coordsys
{
    /// <summary>
    /// A coordinate reference system, described by the three init strings of the coordinate
    /// transform library.
    /// </summary>
    public interface ICoordSysInfo
    {
        /// <summary>
        /// Returns the three init strings, in the order they were given to the system.
        /// </summary>
        void CTransJrInitStrings(ref string s1, ref string s2, ref string s3);
    }
}
