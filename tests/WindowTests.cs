/*
 * Shows a Windows Forms window with a unique title on its own STA thread and shares it, through an
 * xUnit class fixture, with every test in WindowTests. The tests use it to check window
 * enumeration, the size of a window recording, and how a window region follows moves and resizes.
 * Find looks the window up by title through the window manager; Invoke runs a change on the form's
 * UI thread and then waits so the window system catches up before the next read.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ScreenRecorder.Sys;
using ScreenRecorder.Sys.Windows;
using Xunit;

namespace ScreenRecorder.Tests
{
    /// <summary>
    /// A Windows Forms form with a known title, shown under Xvfb on its own UI thread.
    /// </summary>
    public sealed class TestForm : IDisposable
    {
        public Form Form { get; private set; }
        /// <summary>
        /// The random suffix keeps the title unique, so Find matches this window alone.
        /// </summary>
        public string Title { get; } = "Test window " + Guid.NewGuid().ToString("N").Substring(0, 8);

        public TestForm()
        {
            var shown = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                // With an odd 301x201 client size, the tests expect recordings and region bounds
                // of 300x200.
                Form = new Form { Text = Title, StartPosition = FormStartPosition.Manual, Location = new Point(100, 80), ClientSize = new Size(301, 201), BackColor = Color.DarkOrange };
                Form.Shown += (s, e) => shown.Set();
                // The form is created on this thread because Application.Run pumps its messages
                // here until the form closes.
                Application.Run(Form);
            });
            thread.SetApartmentState(ApartmentState.STA);
            // As a background thread, it does not keep the test process alive.
            thread.IsBackground = true;
            thread.Start();
            // Waits at most 10 s for Shown and goes on even if it never fires, then sleeps 500 ms
            // so the window can be found by enumeration.
            shown.Wait(10000);
            Thread.Sleep(500);
        }

        public void Invoke(Action action)
        {
            Form.Invoke(action);
            Thread.Sleep(500);
        }

        public WindowInfo Find()
        {
            var manager = ProviderFactory.CreateWindowManagerProvider().GetWindowManager();
            // First throws if no window has this title.
            return manager.EnumWindows().First(p => p.Title == Title);
        }

        public void Dispose()
        {
            // Close has to run on the form's own thread, hence Invoke; closing the form ends
            // Application.Run and its thread.
            Form.Invoke(new Action(Form.Close));
        }
    }

    public class WindowTests : IClassFixture<TestForm>
    {
        readonly TestForm _form;

        public WindowTests(TestForm form)
        {
            _form = form;
            // Makes sure the FFmpeg directory is set before the recording test.
            _ = TestEnv.Root;
        }

        [Fact]
        public void EnumWindowsListsTheFormAndTheFilterKeepsIt()
        {
            var info = _form.Find();

            Assert.True(info.IsVisible);
            Assert.Equal(new Rectangle(100, 80, 301, 201), info.ClientBounds);
            // The full window bounds have to contain the client area, and the window filter has to
            // keep this window.
            Assert.True(info.Bounds.Contains(info.ClientBounds));
            Assert.True(WindowFilterData.WindowInfoFilter(info));
        }

        [Fact]
        public async Task RecordingTheWindowGivesItsClientSizeMadeEven()
        {
            var dir = TestEnv.NewDir();
            var recorder = ScreenRecord.CreateScreenVideoRecorder("window", ProviderFactory.CreateWindowRegionProvider(_form.Find().Hwnd), new RecordingSettings(), dir);
            await recorder.StartAsync();
            await Task.Delay(1500);
            await recorder.StopAsync();

            Assert.Equal("300\n200", TestEnv.Probe(Path.Combine(dir, "window.mp4"), "stream=width,height"));
        }

        [Fact]
        public void RegionFollowsTheWindowAndLockSizeKeepsTheSize()
        {
            var region = (WindowRegion)ProviderFactory.CreateWindowRegionProvider(_form.Find().Hwnd).GetRegion();
            // The region is the client area with each side made even: 300x200 at the client origin
            // (100,80).
            Assert.Equal(new Rectangle(100, 80, 300, 200), region.GetBounds());

            _form.Invoke(() => _form.Form.Bounds = new Rectangle(new Point(150, 120), _form.Form.Size + new Size(40, 40)));
            // Moving the form and enlarging it by 40x40 moves the region to the new origin, but
            // LockSize keeps it at 300x200.
            Assert.Equal(new Rectangle(150, 120, 300, 200), region.GetBounds());

            region.LockSize = false;
            // Unlocked, the size follows the grown client: 341x241, made even, gives 340x240.
            Assert.Equal(new Size(340, 240), region.GetBounds().Size);
            // Puts the form back at its starting place and size, because the shared form is
            // expected at (100,80) with a 301x201 client area.
            _form.Invoke(() => _form.Form.Bounds = new Rectangle(new Point(100, 80), _form.Form.Size - new Size(40, 40)));
        }
    }
}
