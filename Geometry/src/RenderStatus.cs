namespace Geometry
{
    /// <summary>
    /// The state of the Direct3D renderer; Failed is the default.
    /// </summary>
    public enum RenderStatus
    {
        Failed,
        Ready,
        RemoteSession,
        DirectXNotFound
    }
}
