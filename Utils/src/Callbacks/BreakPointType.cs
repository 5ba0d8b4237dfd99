namespace Callbacks
{
    /// <summary>
    /// Who set a break point.
    /// </summary>
    public enum BreakPointType
    {
        User,
        System
    }
}
