namespace ScreenRecorder
{
    /// <summary>
    /// 图像捕获接口类型
    /// </summary>
    public enum ImageApiType
    {
        /// <summary>
        /// GDI
        /// </summary>
        GDI,
        /// <summary>
        /// DXGI
        /// </summary>
        DXGI
    }
}
