namespace Geometry
{
    /// <summary>
    /// How files go to the machine: raw or by XMODEM, and the line ends raw text gets. Settings
    /// store it as its int value.
    /// </summary>
    public enum SenderState
    {
        Default,
        DOS,
        Unix,
        Raw,
        Xmodem,
        Xmodem1K
    }
}
