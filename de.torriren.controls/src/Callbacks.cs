namespace de.torriren.controls
{
    /// <summary>
    /// This is the callback delegate for initializing the rendering context and
    /// the drawn elements.
    /// </summary>
    internal delegate void SetupSceneCallback();

    /// <summary>
    /// This is the callback delegate for adjusting the viewport.
    /// </summary>
    internal delegate void SetupViewportCallback(int width, int height);

    /// <summary>
    /// This is the delegate for the scene rendering callback.
    /// Inside this callback scene functions should be invoked.
    /// </summary>
    internal delegate void RenderSceneCallback();

    /// <summary>
    /// This is the delegate for the scene update callback.
    /// Here drawing specific logic can be executed.
    /// </summary>
    /// <param name="timeDelta">The time (in seconds) since the last call.</param>
    internal delegate void UpdateSceneCallback(double timeDelta);
}
