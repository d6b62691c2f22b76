namespace CylaRen.Controls
{
    /// <summary>
    /// Where an icon button places its image.
    /// </summary>
    public enum PPImageAlignment
    {
        Center
    }
}
