/*
 * Checks what DrawItems and the partial redraws of DIGraphics paint, by making items with Host's
 * mouse strokes and reading pixels of the 640 by 480 bitmap. The expected colours are black for
 * the cleared picture, orange for LCM-only paths and spots, red for UV boundaries, numbers and the
 * scale bar, and yellow for a highlighted item. Where exact shapes would be brittle, a test counts
 * pixels of one colour in a box and compares two drawings of the same item.
 */
using System.Drawing;
using CommonTypesParms;
using DrawingItems;
using Xunit;

namespace DrawingItemGraphics.Tests
{
    public class DrawTests
    {
        static Host WithCircle(materialType slide)
        {
            Host host = new Host();
            // The slide type is set before the stroke, because the tests in ToolTests show it
            // decides tacking spots when the item is made.
            host.api.container.GetLCMContainer(0).MaterialType = slide;
            host.Stroke(drawingTool.dtEllipse, new Point(200, 200), new Point(300, 300));
            return host;
        }

        [Fact]
        public void DrawItemsClearsThePictureUnlessMinusTwo()
        {
            Host host = new Host();
            host.g.Clear(Color.White);
            // Objective -2 leaves the white picture untouched, while Host.Draw passes -1 and the
            // picture turns black.
            host.control.DrawItems(host.g, -2, 1, Host.Width, Host.Height);
            Assert.Equal(Color.White.ToArgb(), host.At(10, 10).ToArgb());
            host.Draw();
            Assert.Equal(Color.Black.ToArgb(), host.At(10, 10).ToArgb());
        }

        [Fact]
        public void AnObjectiveIndexDrawsAtItsTableRatio()
        {
            Host host = new Host();
            // Drawn at 1 pixel a micron, the square spans 200 to 300 microns.
            host.Stroke(drawingTool.dtContour, Host.Square(200, 200, 100));

            // 20X is 2 pixels a micron: the top-left is (160, 120) microns.
            host.control.DrawItems(host.g, 3, 1, Host.Width, Host.Height);
            // At 2 pixels a micron with the top-left at (160, 120), the top edge maps to y = (200
            // - 120) * 2 = 160 and x = 80 to 280, so (180, 160) is on it. (300, 250) is 310
            // microns across, past the right side, so it stays black.
            Assert.Equal(Color.Orange.ToArgb(), host.At(180, 160).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), host.At(300, 250).ToArgb());
        }

        [Fact]
        public void PathColoursFollowTheItemKindAndStatus()
        {
            Host host = WithCircle(materialType.Normal);
            host.Stroke(drawingTool.dtCuttingPoints, new Point(400, 100), new Point(450, 100), new Point(500, 100),
                new Point(550, 100), new Point(600, 100));
            host.Draw();
            // A UV circle takes the boundary colour; a cutting path, LCM-only, the border colour.
            Assert.Equal(Color.Red.ToArgb(), host.At(250, 200).ToArgb());
            Assert.Equal(Color.Orange.ToArgb(), host.At(475, 100).ToArgb());
            // Three pixels inside the circle's top is not red for a normal item, but it is red
            // once the item is selected, so the selected outline covers more than the normal one.
            Assert.NotEqual(Color.Red.ToArgb(), host.At(250, 203).ToArgb());

            host.control.DeselectAndSelectItems(host.g, 0, 0, 1, Host.Width, Host.Height, false);
            host.Draw();
            Assert.Equal(Color.Red.ToArgb(), host.At(250, 203).ToArgb());

            host.api.captureGroup.GetDrawingItem(0, 0).Status = drawingItemStatus.highlighted;
            host.Draw();
            Assert.Equal(Color.Yellow.ToArgb(), host.At(250, 200).ToArgb());
        }

        [Fact]
        public void SpotsAreHatchedWhereTheGroupFillsThem()
        {
            Host host = WithCircle(materialType.Normal);
            host.Draw();
            // The box from (220, 220) to (280, 280) lies inside the circle, where only its spots
            // are drawn.
            int filled = host.Count(Color.Orange, 220, 220, 60, 60);
            // FillSpots is indexed by capture group. Turning it off for group 0 must leave
            // outlines, which gives fewer orange pixels but still some.
            host.api.captureGroup.FillSpots[0] = false;
            host.Draw();
            int outlined = host.Count(Color.Orange, 220, 220, 60, 60);
            Assert.True(outlined > 0 && filled > outlined + 200);
        }

        [Fact]
        public void PathsAreDashedOnFepSlidesWithCaps()
        {
            Host host = WithCircle(materialType.FEP);
            host.Draw();
            int solid = host.Count(Color.Red, 195, 195, 110, 110);
            host.control.CapsEnabled = true;
            host.Draw();
            int dashed = host.Count(Color.Red, 195, 195, 110, 110);
            // On an FEP slide with CapsEnabled set, the red outline must lose over a quarter of
            // its pixels in the box round the circle, but not all of them.
            Assert.True(dashed > 0 && dashed < solid * 3 / 4);
        }

        [Fact]
        public void NumbersAndTheScaleBarAreDrawnWhenAskedFor()
        {
            Host host = new Host();
            host.Stroke(drawingTool.dtCuttingPoints, new Point(400, 100), new Point(450, 100), new Point(500, 100),
                new Point(550, 100), new Point(600, 100));
            host.Draw();
            Assert.Equal(0, host.Count(Color.Red, 380, 80, 40, 20));
            // The rows from Height - 31 to Height - 29 and x from 20 to 69 are where DrawScale1
            // puts its 3 pixel line, as DrawScale1ChoosesARoundLength checks.
            Assert.Equal(0, host.Count(Color.Red, 20, Host.Height - 31, 50, 3));

            host.control.drawItemNumber = true;
            host.control.scaleEnabled = true;
            host.Draw();
            // The number stands above the first point, in the boundary colour.
            Assert.True(host.Count(Color.Red, 380, 80, 40, 20) > 0);
            // 150 is all 50 by 3 pixels of the box, so the bar is solid red across it.
            Assert.Equal(150, host.Count(Color.Red, 20, Host.Height - 31, 50, 3));
        }

        [Fact]
        public void ItemsOutOfViewAreSkippedUnlessSimulating()
        {
            Host host = new Host();
            // Drawn at 1 pixel a micron, this square spans 420 to 460 microns on x.
            host.Stroke(drawingTool.dtContour, Host.Square(420, 240, 40));
            // At 4 pixels a micron the hardware view is 160 microns wide round x 320, while the
            // 20X entry draws 320 microns: the item lies in the drawing only.
            host.api.hardware.PixelsPerMicron = 4;
            host.control.DrawItems(host.g, 3, 1, Host.Width, Host.Height);
            Assert.Equal(Color.Black.ToArgb(), host.At(560, 240).ToArgb());

            host.api.SimulationMode = true;
            host.control.DrawItems(host.g, 3, 1, Host.Width, Host.Height);
            Assert.Equal(Color.Orange.ToArgb(), host.At(560, 240).ToArgb());
        }

        [Fact]
        public void DrawItemsOnStaticDrawsTheItemsInItsArea()
        {
            Host host = new Host();
            host.Stroke(drawingTool.dtContour, Host.Square(200, 200, 40));
            host.Stroke(drawingTool.dtContour, Host.Square(300, 200, 40));
            host.control.staticImage = true;
            host.control.imagescale = 0.5f;
            host.control.drawScaleBar = true;
            host.api.DrawScale = true;
            host.g.Clear(Color.Black);

            // An image scale of 0.5 is 2 pixels a micron. Reading the last four arguments as a
            // corner at (150, 150) and a 100 by 100 area, the first square's top edge maps to x =
            // (200 - 150) * 2 = 100 to 180 at y = 100. The second square would start at 300,
            // outside the area, and stays undrawn.
            host.control.DrawItemsOnStatic(host.g, 0.5f, 150, 150, 100, 100);

            Assert.Equal(Color.Orange.ToArgb(), host.At(140, 100).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), host.At(340, 100).ToArgb());
            Assert.True(host.Count(Color.Red, 20, Host.Height - 31, 50, 3) > 0);
        }

        [Fact]
        public void PartsAreDrawnAgain()
        {
            Host host = new Host();
            host.Stroke(drawingTool.dtContour, Host.Square(100, 100, 100));
            host.Stroke(drawingTool.dtContour, Host.Square(300, 100, 100));
            host.api.captureGroup.GetDrawingItem(0, 1).Status = drawingItemStatus.selected;

            host.g.Clear(Color.White);
            // UpdateItems redraws every item of group 0, selected or not.
            host.control.UpdateItems(host.g, 0, false, 1, Host.Width, Host.Height);
            Assert.Equal(Color.Orange.ToArgb(), host.At(150, 100).ToArgb());
            Assert.Equal(Color.Orange.ToArgb(), host.At(350, 100).ToArgb());

            host.g.Clear(Color.White);
            host.control.UpdateItem(host.g, 0, 0, false, 1, Host.Width, Host.Height);
            Assert.Equal(Color.Orange.ToArgb(), host.At(150, 100).ToArgb());
            // (150, 150) is inside item 0 and turns black on a white picture, while item 1 at
            // (350, 100) stays white. UpdateItem therefore paints over the one item's area and
            // touches nothing else.
            Assert.Equal(Color.Black.ToArgb(), host.At(150, 150).ToArgb());
            Assert.Equal(Color.White.ToArgb(), host.At(350, 100).ToArgb());

            host.g.Clear(Color.White);
            // Only item 1 is selected, so only its edge may reappear.
            host.control.UpdateSelectedItems(host.g, false, 1, Host.Width, Host.Height);
            Assert.Equal(Color.White.ToArgb(), host.At(150, 100).ToArgb());
            Assert.Equal(Color.Orange.ToArgb(), host.At(350, 100).ToArgb());

            host.api.captureGroup.GetDrawingItem(0, 0).Status = drawingItemStatus.highlighted;
            host.g.Clear(Color.White);
            host.control.UpdateHighlightedItem(host.g, 0, 0, 1, Host.Width, Host.Height);
            Assert.Equal(Color.Yellow.ToArgb(), host.At(150, 100).ToArgb());
        }
    }
}
