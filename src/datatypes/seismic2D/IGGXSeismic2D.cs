namespace callerel.datatypes.seismic2D
{
    /// <summary>
    /// A 2D seismic line file that carries the extended header of the product.
    /// </summary>
    public interface IGGXSeismic2D
    {
    }
}
