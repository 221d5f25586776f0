/*
 * Checks the overlay drawing of DIGraphics, including cross-hairs, crosses, circles, the ruler box
 * and the scale bar, and the offsets used to place items, at set pixels-per-micron ratios. Each
 * test reads the colours of bitmap pixels, or compares an area with the expected drawing made
 * through Host.Shows.
 */
using System.Drawing;
using System.Threading;
using Xunit;

namespace DrawingItemGraphics.Tests
{
    public class OverlayTests
    {
        [Fact]
        public void OverlaysAreDrawnAtTheGivenPixel()
        {
            Host host = new Host();
            host.api.hardware.PixelsPerMicron = 2;
            DIGraphics c = host.control;
            host.g.Clear(Color.Black);

            c.DrawCrossHairs(host.g, 320, 240, Color.White, 400);
            // (320, 190) is 50 pixels above the centre passed in.
            Assert.Equal(Color.White.ToArgb(), host.At(320, 190).ToArgb());
            Assert.True(host.Count(Color.Violet, 377, 238, 3, 5) > 0);
            Assert.True(host.Count(Color.Salmon, 508, 238, 3, 5) > 0);

            // 50 microns at 2 pixels a micron: a ring 100 pixels across.
            c.DrawCrossHairs(host.g, 100, 100, Color.Cyan, 50, 400, 1);
            Assert.True(host.Count(Color.Violet, 149, 98, 3, 5) > 0);

            // The arm reaches x = 119 but not 122, about 20 pixels or half of 40.
            c.DrawCrossOnOverlay(host.g, 100, 400, Color.Lime, 40);
            Assert.Equal(Color.Lime.ToArgb(), host.At(119, 400).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), host.At(122, 400).ToArgb());

            // With the extra 1, a size of 10 gives a ring near x = 520, or 20 pixels, which is 10
            // microns at 2 pixels a micron. Without it, a size of 30 gives a ring near x = 530.
            c.DrawCircleOnOverlay(host.g, 500, 400, Color.Red, 10, 1);
            Assert.True(host.Count(Color.Red, 519, 398, 3, 5) > 0);
            c.DrawCircleOnOverlay(host.g, 500, 400, Color.Blue, 30);
            Assert.True(host.Count(Color.Blue, 529, 398, 3, 5) > 0);
        }

        [Fact]
        public void DrawScaleDrawsTheRulerBoxWithTicks()
        {
            Host host = new Host();
            host.control.DrawScale(host.g);

            // The ruler box starts 75 pixels above the bottom. The salmon fill is tested at 30
            // pixels down and the ticks at 5 and 12 pixels down.
            int top = Host.Height - 75;
            Assert.Equal(Color.Salmon.ToArgb(), host.At(120, top + 30).ToArgb());
            // At 1 pixel a micron the ticks are 50 pixels apart, long and short in turn.
            Assert.Equal(Color.Red.ToArgb(), host.At(20, top + 12).ToArgb());
            // At x = 70 the short tick reaches top + 5 but not top + 12, while the long tick at x
            // = 20 reaches both.
            Assert.Equal(Color.Red.ToArgb(), host.At(70, top + 5).ToArgb());
            Assert.NotEqual(Color.Red.ToArgb(), host.At(70, top + 12).ToArgb());

            // A static image of 0.5 microns a pixel is 2 pixels a micron: ticks 10 microns apart.
            host = new Host();
            host.control.staticImage = true;
            host.control.imagescale = 0.5f;
            host.control.DrawScale(host.g);
            // 10 microns at 2 pixels a micron is 20 pixels, so a tick lands at x = 40.
            Assert.Equal(Color.Red.ToArgb(), host.At(40, top + 5).ToArgb());
        }

        [Fact]
        public void DrawScaleEndsWhereOneMicronIsWiderThanTheBox()
        {
            Host live = new Host();
            live.api.hardware.PixelsPerMicron = 200;
            Host image = new Host();
            image.control.staticImage = true;
            image.control.imagescale = 0;
            foreach(Host host in new Host[] { live, image })
            {
                // Each DrawScale call runs on a background thread with a 5 second join. A scale
                // loop that never ends then fails the assert instead of hanging the run, and the
                // background flag lets the process exit anyway.
                Thread draw = new Thread(delegate() { host.control.DrawScale(host.g); });
                draw.IsBackground = true;
                draw.Start();
                Assert.True(draw.Join(5000));
            }
            // Tenths of a micron, 20 pixels apart.
            Assert.Equal(Color.Red.ToArgb(), live.At(40, Host.Height - 75 + 5).ToArgb());
        }

        [Fact]
        public void DrawScale1ChoosesARoundLength()
        {
            Host host = new Host();
            host.api.hardware.PixelsPerMicron = 0.8f;
            host.g.Clear(Color.Black);
            // At 0.8 pixels a micron, 100 microns is 80 pixels. The expected bar runs from x = 20
            // to 100, 3 pixels thick, with its label 5 pixels below.
            host.control.DrawScale1(host.g, Color.Red);

            int y = Host.Height - 30;
            Font font = new Font("Arial", 8, FontStyle.Regular);
            // Shows draws the expected bar and label on a black bitmap and requires every pixel of
            // the 200 by 30 area to match.
            Assert.True(host.Shows(Color.Black, new Rectangle(0, y - 5, 200, 30), delegate(Graphics e)
            {
                e.DrawLine(new Pen(Color.Red, 3), 20, y, 100, y);
                e.DrawString("100 microns", font, Brushes.Red, 20, y + 5);
            }));
        }

        [Fact]
        public void DrawScale1DrawsNothingOnAStaticImageOfScaleZero()
        {
            Host host = new Host();
            host.control.staticImage = true;
            host.control.imagescale = 0;
            host.control.DrawScale1(host.g, Color.Red);
            // A scale of zero must draw no bar and no label anywhere in the bottom 40 rows.
            Assert.Equal(0, host.Count(Color.Red, 0, Host.Height - 40, 200, 40));
        }

        [Fact]
        public void GetOffsetsGivesTheTopLeftAndItsOffsetFromTheStage()
        {
            Host host = new Host();
            host.api.hardware.PixelsPerMicron = 2;
            float x, y, dx, dy;
            // Half of 640 by 480 pixels at 2 pixels a micron is 160 by 120 microns. With the stage
            // at (320, 240) the top-left is (160, 120), and its offset from the stage is (-160,
            // -120).
            host.control.GetOffsets(Host.Width, Host.Height, out x, out y, out dx, out dy, -1, true);
            Assert.Equal(new float[] { 160, 120, -160, -120 }, new float[] { x, y, dx, dy });
        }
    }
}
