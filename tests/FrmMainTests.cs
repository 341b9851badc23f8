using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CAT3649EVAL.Tests
{
    /// <summary>
    /// FrmMain as Main creates it, with the stand-in board from stubs/ (found through
    /// LD_LIBRARY_PATH); the board's log file holds every report it received.
    /// </summary>
    public class FrmMainTests : IDisposable
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly MouseEventArgs LeftButton = new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0);
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own log file.
        /// </summary>
        readonly string log = Path.GetTempFileName();
        FrmMain form;

        public FrmMainTests()
        {
            // These are process-wide, which is why parallel runs are off. ABSENT is cleared so one
            // test setting it does not carry over to the next.
            Environment.SetEnvironmentVariable("CAT3649_BOARD_LOG", log);
            Environment.SetEnvironmentVariable("CAT3649_BOARD_ABSENT", null);
            Environment.SetEnvironmentVariable("CAT3649_BOARD_ALS", "512");
        }

        public void Dispose()
        {
            // Every test calls Start, so form is set by now.
            form.Dispose();
            File.Delete(log);
        }

        void Start()
        {
            form = new FrmMain();
            form.Show();
            // One DoEvents runs the messages queued by showing the form before the test looks at
            // it.
            Application.DoEvents();
        }

        T Field<T>(string name) => (T)typeof(FrmMain).GetField(name, Any).GetValue(form);
        void Click(string control) => Raise("OnClick", control, EventArgs.Empty);
        string Text(string control) => Field<Control>(control).Text;
        string[] Log() => File.ReadAllLines(log);
        /// <summary>
        /// The board logs reports in the order received, so the last line is the most recent.
        /// </summary>
        string LastSent() => Log().Last();

        /// <summary>
        /// Pads to 9 bytes, for example Report(1, 0x30, 0) gives "01 30 00 00 00 00 00 00 00". More
        /// than 9 bytes throws.
        /// </summary>
        static string Report(params byte[] bytes) => string.Join(" ", bytes.Concat(new byte[9 - bytes.Length]).Select(b => b.ToString("x2")));

        void Raise(string method, string control, EventArgs e)
        {
            // Calling the protected On* method raises the event without a real mouse or window
            // input.
            typeof(Control).GetMethod(method, Any).Invoke(Field<Control>(control), new object[] { e });
        }

        /// <summary>
        /// Timers only tick while messages are pumped. On timeout this returns quietly and the
        /// caller's assert fails.
        /// </summary>
        static void PumpUntil(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.ElapsedMilliseconds < 3000)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void StartFindsTheBoardPastTheOtherDeviceAndConnects()
        {
            Start();
            Assert.True(form.deviceDetected);
            // The five startup reports in the order sent.
            Assert.Equal(new[] { Report(1, 0x30, 0), Report(1, 0x42), Report(1, 0x04, 1), Report(1, 0x04, 1), Report(1, 0x30, 0) }, Log());
            Assert.Equal("CAT3649 EVAL BOARD  Rev. 1.1", form.Text);
            Assert.Equal("CAT3649 - PWM Mode.  ALS - Power down.", Text("listBox"));
            Assert.True(Field<Control>("grayLED").Visible);
            Assert.False(Field<Control>("redLED").Visible);
            Assert.Equal("0.0 V", form.vcBox.Text);
        }

        [Fact]
        public void NoBoardSaysSoAndEnds()
        {
            Environment.SetEnvironmentVariable("CAT3649_BOARD_ABSENT", "1");
            string message = null;
            // Start blocks while the message box is up. This timer ticks inside its modal loop,
            // reads its text and closes it.
            var closer = new System.Windows.Forms.Timer { Interval = 100 };
            closer.Tick += (sender, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                {
                    message = (string)box.GetType().GetField("msgbox_text", Any).GetValue(box);
                    box.Close();
                }
            };
            closer.Start();
            Start();
            closer.Stop();
            Assert.Equal("CAT3649EVAL Board is not detected!", message);
            Assert.False(form.deviceDetected);
            Assert.Empty(Log());
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void SliderSetsTheManualDuty()
        {
            Start();
            // Setting Value raises ValueChanged at once. 128 goes out as 0x80 and shows as 50 %.
            Field<TrackBar>("intensSlider").Value = 128;
            Assert.Equal(Report(1, 0x31, 0, 0x80), LastSent());
            Assert.Equal("50 %", Text("ledBox"));
            Assert.Equal(50, form.progressBar1.Value);
            var pwm = Field<PWM1.PWM1>("pwm1");
            Assert.Equal(128, pwm.ValueOn);
            Assert.Equal("Ton = 1.65 ms", pwm.TonTEXT);
            Assert.Equal("Toff = 1.65 ms", pwm.ToffTEXT);
        }

        [Fact]
        public void AdimModeSwapsTheDiagramsAndPwmModeRestoresThem()
        {
            Start();
            Click("adimCheck");
            // Skip(5) passes over the startup reports.
            Assert.Equal(new[] { Report(1, 0x30, 0), Report(1, 0x30, 0), Report(1, 0x04, 1) }, Log().Skip(5));
            Assert.False(Field<Control>("pwm1").Visible);
            Assert.True(Field<Control>("adim1").Visible);
            Assert.False(Field<Control>("intensSlider").Visible);
            Assert.Equal(32, form.progressBar1.Maximum);

            Click("pwmCheck");
            // Skip(8) passes over startup and the three ADIM reports.
            Assert.Equal(new[] { Report(1, 0x30, 1), Report(1, 0x04, 1) }, Log().Skip(8));
            Assert.True(Field<Control>("pwm1").Visible);
            Assert.True(Field<Control>("intensSlider").Visible);
            Assert.Equal(100, form.progressBar1.Maximum);
        }

        [Fact]
        public void EnDisTogglesAdimAndItsLed()
        {
            Start();
            Click("adimCheck");
            Click("enButton");
            Assert.Equal(Report(1, 0x01), LastSent());
            Assert.True(Field<Control>("redLED").Visible);
            Assert.Equal("1", Text("stepBox"));
            Assert.Equal("100 %", Text("ledBox"));

            Click("enButton");
            Assert.Equal(Report(1, 0x02), LastSent());
            Assert.True(Field<Control>("grayLED").Visible);
            Assert.False(Field<Control>("redLED").Visible);
            Assert.Equal(0, form.progressBar1.Value);
        }

        [Fact]
        public void DimStepsOncePerPressAndRepeatsWhileHeld()
        {
            Start();
            Click("adimCheck");
            Click("enButton");
            // The press steps once at once; holding starts timer2 for the repeats.
            Raise("OnMouseDown", "dimButton", LeftButton);
            Assert.Equal(Report(1, 0x03), LastSent());
            Assert.Equal("2", Text("stepBox"));
            Assert.Equal("96 %", Text("ledBox"));
            Assert.Equal(1, Field<adim1.adim1>("adim1").Step);

            // The pump lets timer2 tick while the button is held.
            PumpUntil(() => Text("stepBox") == "3");
            Assert.Equal("3", Text("stepBox"));
            Raise("OnMouseUp", "dimButton", LeftButton);
            Assert.False(form.timer2.Enabled);
        }

        [Fact]
        public void DimWrapsStep33To1AndTheEmptyBarTo32()
        {
            Start();
            Click("adimCheck");
            Click("enButton");
            for (int press = 1; press <= 32; press++)
            {
                Raise("OnMouseDown", "dimButton", LeftButton);
                // Releasing after every press keeps the repeat timer from adding steps.
                Raise("OnMouseUp", "dimButton", LeftButton);
                // After 31 presses the step is 32 and the bar 1; the 32nd press wraps to step 1,
                // bar 32 and diagram Step 0.
                if (press == 31)
                {
                    Assert.Equal("32", Text("stepBox"));
                    Assert.Equal(1, form.progressBar1.Value);
                }
            }
            Assert.Equal("1", Text("stepBox"));
            Assert.Equal(32, form.progressBar1.Value);
            Assert.Equal(0, Field<adim1.adim1>("adim1").Step);
        }

        [Fact]
        public void SensorLoopDrivesTheDutyUntilPowerDown()
        {
            Start();
            Click("alsCheck");
            Assert.True(Field<Control>("gainBox").Enabled);
            Click("mCheck");
            Assert.Equal(Report(1, 0x40), LastSent());
            // Waits for the timer1 sensor loop to update vcBox.
            PumpUntil(() => form.vcBox.Text != "0.0 V");
            Assert.Equal("1.72  V ", form.vcBox.Text);
            Assert.Equal("49 %", Text("ledBox"));
            // The six reports that follow the first nine.
            Assert.Equal(new[]
            {
                Report(2, 0, 3), Report(2, 0, 3, 0, 0, 0, 1), Report(2, 0, 3, 0, 0, 0, 1), Report(1, 0x20, 3, 0, 0, 0, 1),
                Report(1, 0x31, 0x7e, 0x7d), Report(1, 0x30, 1)
            }, Log().Skip(9).Take(6));

            Click("pdownCheck");
            Assert.Equal(Report(1, 0x42), LastSent());
            Assert.False(form.timer1.Enabled);
        }

        [Fact]
        public void ClearingSelectPowersTheSensorDown()
        {
            Start();
            Click("alsCheck");
            Click("lowCheck");
            Assert.Equal(Report(1, 0x41), LastSent());
            Click("alsCheck");
            Assert.Equal(Report(1, 0x42), LastSent());
            Assert.False(form.timer1.Enabled);
            Assert.False(Field<Control>("gainBox").Enabled);
            Assert.True(Field<Control>("intensSlider").Visible);
            Assert.Equal("0.0 V", form.vcBox.Text);
        }

        [Fact]
        public void ExitResetsTheBoardAndReleasesIt()
        {
            Start();
            Click("exitButton");
            Assert.Equal(Report(1, 0x05), LastSent());
            Assert.False(form.deviceDetected);
            Assert.True(Field<SafeFileHandle>("writeHandle").IsClosed);
        }

        [Fact]
        public void ClosingTheWindowStopsTheSensorLoopAndReleasesTheBoard()
        {
            Start();
            Click("alsCheck");
            Click("mCheck");
            form.Close();
            Assert.False(form.timer1.Enabled);
            Assert.True(Field<SafeFileHandle>("hidHandle").IsClosed);
            Assert.True(Field<SafeFileHandle>("readHandle").IsClosed);
        }

        [Fact]
        public void DeviceChangesOfAnotherDeviceLeaveTheBoardAndRemovingTheBoardEnds()
        {
            Start();
            // The uppercased path must still be taken as the board, so the path match ignores
            // case.
            string board = Field<string>("myDevicePathName").ToUpperInvariant();
            const string other = @"\\?\hid#vid_0001&pid_0002#1#{4d1e55b2-f16f-11cf-88cb-001111000030}";
            DeviceChange(Arrival, board);
            Assert.Equal("Device attached", Text("listBox"));

            DeviceChange(Arrival, other);
            DeviceChange(Removal, other);
            Assert.True(form.deviceDetected);
            Assert.True(form.Visible);

            DeviceChange(Removal, board);
            Assert.Equal("CAT3649EVAL Board removed", Text("listBox"));
            Assert.False(form.deviceDetected);
            Assert.False(form.Visible);
        }

        /// <summary>
        /// Same values as Hid.DBT_DEVICEARRIVAL and Hid.DBT_DEVICEREMOVECOMPLETE.
        /// </summary>
        const int Arrival = 0x8000, Removal = 0x8004;

        /// <summary>
        /// WM_DEVICECHANGE with change (DBT_DEVICEARRIVAL or DBT_DEVICEREMOVECOMPLETE) and a
        /// device-interface broadcast naming path, as Windows sends it; the name follows the
        /// 12-byte header and the class GUID.
        /// </summary>
        void DeviceChange(int change, string path)
        {
            // The paths are ASCII, so UTF-8 gives the same bytes as an ANSI name.
            byte[] name = Encoding.UTF8.GetBytes(path + "\0");
            IntPtr broadcast = Marshal.AllocHGlobal(28 + name.Length);
            // The total size covers header, GUID and the terminated name. The 5 written next is
            // DBT_DEVTYP_DEVICEINTERFACE.
            Marshal.WriteInt32(broadcast, 0, 28 + name.Length);
            Marshal.WriteInt32(broadcast, 4, 5);
            Marshal.Copy(name, 0, broadcast + 28, name.Length);
            // WndProc is called directly with WM_DEVICECHANGE, so it has read the broadcast before
            // the memory is freed.
            typeof(Form).GetMethod("WndProc", Any).Invoke(form, new object[] { Message.Create(form.Handle, 0x219, new IntPtr(change), broadcast) });
            Marshal.FreeHGlobal(broadcast);
        }
    }
}
