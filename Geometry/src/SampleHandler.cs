namespace Geometry
{
    /// <summary>
    /// Handles a sample of values a solver produced.
    /// </summary>
    public delegate void SampleHandler(object sender, double[] values);
}
