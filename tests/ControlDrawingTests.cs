using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CAT3649EVAL.Tests
{
    /// <summary>
    /// The PWM1 and adim1 controls drawn to a bitmap at the size FrmMain gives them.
    /// </summary>
    public class ControlDrawingTests
    {
        /// <summary>
        /// The control and the bitmap share one size, so every fixed coordinate of the drawings
        /// falls inside the bitmap.
        /// </summary>
        static Bitmap Draw(Control control)
        {
            control.Size = new Size(355, 100);
            var bitmap = new Bitmap(355, 100);
            control.DrawToBitmap(bitmap, new Rectangle(0, 0, 355, 100));
            return bitmap;
        }

        /// <summary>
        /// ARGB values are compared because Color equality also compares the colour's name.
        /// </summary>
        static bool Is(Bitmap bitmap, int x, int y, Color color) => bitmap.GetPixel(x, y).ToArgb() == color.ToArgb();

        /// <summary>
        /// Only rows 80 to 97, the label band, are scanned; toX is excluded.
        /// </summary>
        static bool AnyBlue(Bitmap bitmap, int fromX, int toX) =>
            Enumerable.Range(fromX, toX - fromX).Any(x => Enumerable.Range(80, 18).Any(y => Is(bitmap, x, y, Color.Blue)));

        [Fact]
        public void PwmDrawsOnePeriodWithTheHighPartValueOnWide()
        {
            var bitmap = Draw(new PWM1.PWM1 { ValueOn = 100 });
            Assert.True(Is(bitmap, 85, 50, Color.Red));
            Assert.True(Is(bitmap, 185, 50, Color.Red));
            // Just past the falling edge at 185.
            Assert.False(Is(bitmap, 186, 50, Color.Red));
            Assert.True(Is(bitmap, 135, 25, Color.Red));
            Assert.True(Is(bitmap, 260, 75, Color.Red));
            Assert.True(Is(bitmap, 340, 50, Color.Red));
        }

        [Fact]
        public void PwmToffLabelFollowsTheFallingEdgeUntilPinnedAt250()
        {
            var bitmap = Draw(new PWM1.PWM1 { ValueOn = 100, ToffTEXT = "Toff" });
            Assert.True(AnyBlue(bitmap, 205, 215));
            // Nothing before 205, so the label is not drawn left of the falling edge plus 20.
            Assert.False(AnyBlue(bitmap, 190, 205));

            bitmap = Draw(new PWM1.PWM1 { ValueOn = 126, ToffTEXT = "Toff" });
            // With ton=126 the label is pinned at 250, so nothing shows where it would have
            // followed the edge.
            Assert.False(AnyBlue(bitmap, 220, 250));
            Assert.True(AnyBlue(bitmap, 250, 260));
        }

        [Fact]
        public void AdimDrawsStepPulsesEndingAt65Plus8PerStep()
        {
            var bitmap = Draw(new adim1.adim1 { En = 1, Start = 1, Step = 3 });
            Assert.True(Is(bitmap, 30, 50, Color.Blue));
            Assert.True(Is(bitmap, 89, 25, Color.Blue));
            // The last high level ends at 89, so 91 is past it.
            Assert.False(Is(bitmap, 91, 25, Color.Blue));
            // With Start=1 there is no drop after the pulses, so x=104 stays empty.
            Assert.False(Is(bitmap, 104, 50, Color.Blue));

            bitmap = Draw(new adim1.adim1 { En = 0, Start = 1, Step = 3 });
            // En=0 gives only the flat line from x=20 to 60.
            Assert.True(Is(bitmap, 60, 80, Color.Blue));
            Assert.False(Is(bitmap, 30, 50, Color.Blue));
        }

        [Fact]
        public void AdimWithStart0FallsAfterThePulses()
        {
            var bitmap = Draw(new adim1.adim1 { En = 1, Start = 0, Step = 3 });
            Assert.True(Is(bitmap, 104, 50, Color.Blue));
            Assert.True(Is(bitmap, 134, 80, Color.Blue));
            Assert.False(Is(bitmap, 136, 80, Color.Blue));

            bitmap = Draw(new adim1.adim1 { En = 1, Start = 0, Step = 0 });
            Assert.True(Is(bitmap, 65, 50, Color.Blue));
            Assert.True(Is(bitmap, 95, 80, Color.Blue));
        }
    }
}
