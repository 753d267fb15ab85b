using SharpDX.Direct3D;

namespace ScreenRecorder.Dx
{
    public static class DxHelper
    {
        /// <summary>
        /// True when a Direct3D 11 device of feature level 11.0 or higher can be created; false
        /// also where Direct3D cannot be loaded at all.
        /// </summary>
        public static bool IsDirectX11Supported()
        {
            try
            {
                return SharpDX.Direct3D11.Device.GetSupportedFeatureLevel() >= FeatureLevel.Level_11_0;
            }
            catch
            {
                return false;
            }
        }
    }
}
