using System.Drawing;
using CommonTypesParms;
using DrawingItems;
using Xunit;

namespace DrawingItemGraphics.Tests
{
    public class StartTests
    {
        [Fact]
        public void SetAPIReadsTheShippedStageSettings()
        {
            Host host = new Host();
            float x, y, dx, dy;
            // Objective 3 is 20X, -2 pixels per micron: the half picture is 160 by 120 microns.
            host.control.GetOffsets(640, 480, out x, out y, out dx, out dy, 3, false);
            Assert.Equal(320 - 160, x);
            Assert.Equal(240 - 120, y);
        }

        [Fact]
        public void ADrawnContourIsDrawnByDrawItems()
        {
            Host host = new Host();
            host.Stroke(drawingTool.dtContour, Host.Square(100, 100, 100));
            host.g.Clear(Color.White);

            host.Draw();

            Assert.Equal(1, host.api.captureGroup.NumberItems(0));
            // A contour on a plain slide is LCM-only, so its path takes the border colour.
            Assert.Equal(Color.Orange.ToArgb(), host.At(150, 100).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), host.At(300, 300).ToArgb());
        }
    }
}
