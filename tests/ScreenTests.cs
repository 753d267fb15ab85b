/*
 * Checks that screen enumeration yields exactly one screen, marked primary, whose bounds equal
 * both the Windows Forms primary screen and the expected 1280x720 area at the origin.
 */
using System.Linq;
using System.Windows.Forms;
using ScreenRecorder;
using Xunit;

namespace ScreenRecorder.Tests
{
    public class ScreenTests
    {
        [Fact]
        public void GetAllScreensGivesTheXvfbScreenWithItsBounds()
        {
            var screens = ScreenRecord.GetAllScreens().ToArray();

            var screen = Assert.Single(screens);
            Assert.Equal(Screen.PrimaryScreen.Bounds, screen.Bounds);
            Assert.Equal(new System.Drawing.Rectangle(0, 0, 1280, 720), screen.Bounds);
            Assert.True(screen.Primary);
        }
    }
}
