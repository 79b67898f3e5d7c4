namespace callerel.gridding
{
    /// <summary>
    /// The gridding settings that go with a contour file. The contour file format stores none of
    /// them, so a file read back holds a fresh instance.
    /// </summary>
    public class GridProperties
    {
    }
}
