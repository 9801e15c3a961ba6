namespace RemoteCenterWinForms
{
    /// <summary>
    /// Which icon a tab displays.
    /// </summary>
    internal enum TabIconKind
    {
        Monitor,
        Shield,
        Info,
        Power
    }
}
