using System.Drawing;

namespace ScreenRecorder.Imaging
{
    /// <summary>
    /// Captures frames of the Bounds area in Format.
    /// </summary>
    public interface IImageCapture
    {
        /// <summary>
        /// 输出图片格式
        /// </summary>
        IImageFormat Format { get; }
        /// <summary>
        /// 屏幕捕获的边界
        /// </summary>
        Rectangle Bounds { get; }

        /// <summary>
        /// 捕获一帧画面
        /// </summary>
        IImage Capture();
    }
}
