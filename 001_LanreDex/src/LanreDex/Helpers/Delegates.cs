namespace LanreDex.Helpers
{
    public delegate void RoundedButtonChangedDelegate();

    public delegate void BackgroundTintListColorChangedDelegate(string color);

    public delegate void OnDisappearing(string scannedBarcode);

    /// <summary>
    /// How pages are animated in; only OutTop is used.
    /// </summary>
    public enum AnimationType
    {
        OutTop
    }
}
