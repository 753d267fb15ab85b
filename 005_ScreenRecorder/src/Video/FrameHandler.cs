namespace ScreenRecorder.Video
{
    /// <summary>
    /// Frame handler.
    /// </summary>
    /// <param name="frameInfo">Frame info.</param>
    /// <returns>True to continue and false to stop.</returns>
    public delegate bool FrameHandler(FrameInfo frameInfo);
}
