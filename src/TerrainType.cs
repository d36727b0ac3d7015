namespace Tordavan
{
    /// <summary>
    /// Kind of terrain a run of the spline is classified as. FILL is the inside of a closed shape
    /// and NONE stands for no terrain at all.
    /// </summary>
    public enum TerrainType
    {
        GROUND,
        WALL,
        CEILING,
        FILL,
        NONE
    }
}
