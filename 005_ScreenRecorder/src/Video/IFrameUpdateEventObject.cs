using System;

namespace ScreenRecorder.Video
{
    /// <summary>
    /// Provides methods for frame update event object.
    /// </summary>
    public interface IFrameUpdateEventObject
    {
        /// <summary>
        /// Gets or sets a value indicating whether this object is enable
        /// to raise FrameUpdated event, default value is True.
        /// </summary>
        bool EnableRaisingFrameUpdatedEvent { get; set; }

        /// <summary>
        /// Occurs when frame updated.
        /// </summary>
        event EventHandler<FrameUpdatedEventArgs> FrameUpdated;
    }
}
