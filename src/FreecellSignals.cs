namespace Freecell
{
    /// <summary>
    /// Freecell's scenes use the common signals only.
    /// </summary>
    public class FreecellSignals : SignalContextCommon
    {
    }
}
