namespace ScreenRecorder.Sys
{
    /// <summary>
    /// Provides methods for region provider.
    /// </summary>
    public interface IRegionProvider
    {
        /// <summary>
        /// Gets region of interest.
        /// </summary>
        /// <returns>Region of interest.</returns>
        IRegion GetRegion();
    }
}
