namespace Geometry
{
    /// <summary>
    /// The base of the machine connections (SerialConnection).
    /// </summary>
    public abstract class ConnectionBase
    {
    }
}
