namespace RemoteCenterWinForms
{
    /// <summary>
    /// Which action a custom caption button performs.
    /// </summary>
    internal enum CaptionButtonMode
    {
        Minimize,
        Close
    }
}
