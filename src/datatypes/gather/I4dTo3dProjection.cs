namespace callerel.datatypes.gather
{
    /// <summary>
    /// Shows a 4D file as a 3D volume by fixing one dimension at a value.
    /// </summary>
    public interface I4dTo3dProjection
    {
    }
}
