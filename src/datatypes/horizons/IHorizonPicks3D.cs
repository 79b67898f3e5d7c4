namespace callerel.datatypes.horizons
{
    /// <summary>
    /// The picks of one horizon on one 3D survey, read point by point from its pick file.
    /// </summary>
    public interface IHorizonPicks3D : IHorizonPicks
    {
        /// <summary>
        /// Opens the pick file; throws when it cannot be opened.
        /// </summary>
        void Open(bool readOnly);

        /// <summary>
        /// The pick at (iline, xline) with the file's shift added, or NaN when it is not set;
        /// isNull tells the same as float.IsNaN of the result.
        /// </summary>
        float GetPick(int iline, int xline, out bool isNull);

        void Close();
    }
}
