namespace callerel.gpbase.contouring
{
    /// <summary>
    /// A contour file: identifiers, contour and grid properties, and the contour lines with their
    /// values, stored as an MFC archive.
    /// </summary>
    public interface IContourFile
    {
    }
}
