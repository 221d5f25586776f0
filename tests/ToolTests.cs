/*
 * Checks each drawing tool of DIGraphics through Host.Stroke, which presses at the first point,
 * moves through the middle points and releases at the last. The tests then read the items that the
 * capture group holds, their spots and primitives, and some drawn pixels. Line has five points
 * along y = 100, enough for a path to be kept, since shorter strokes are removed.
 */
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using CommonTypesParms;
using DrawingItems;
using Xunit;

namespace DrawingItemGraphics.Tests
{
    public class ToolTests
    {
        static readonly Point[] Line = { new Point(400, 100), new Point(450, 100), new Point(500, 100),
            new Point(550, 100), new Point(600, 100) };

        static DrawingItem Item(Host host, int index)
        {
            return host.api.captureGroup.GetDrawingItem(0, index);
        }

        [Fact]
        public void AClickSelectsCtrlTogglesAndNoItemClears()
        {
            Host host = new Host();
            host.Stroke(drawingTool.dtContour, Host.Square(100, 100, 40));
            host.Stroke(drawingTool.dtContour, Host.Square(200, 100, 40));
            DIGraphics c = host.control;

            // With the last argument false, selecting index 1 must clear index 0, so only one item
            // stays selected.
            c.DeselectAndSelectItems(host.g, 0, 0, 1, Host.Width, Host.Height, false);
            c.DeselectAndSelectItems(host.g, 0, 1, 1, Host.Width, Host.Height, false);
            Assert.Equal(drawingItemStatus.normal, Item(host, 0).Status);
            Assert.Equal(drawingItemStatus.selected, Item(host, 1).Status);

            // With the last argument true, index 0 is added to the selection, and a second call on
            // index 1 toggles it off again.
            c.DeselectAndSelectItems(host.g, 0, 0, 1, Host.Width, Host.Height, true);
            Assert.Equal(2, host.api.captureGroup.TotalItemsSelected(0));
            c.DeselectAndSelectItems(host.g, 0, 1, 1, Host.Width, Host.Height, true);
            Assert.Equal(drawingItemStatus.normal, Item(host, 1).Status);

            // Index -1 with the last argument false clears every selection in group 0.
            c.DeselectAndSelectItems(host.g, 0, -1, 1, Host.Width, Host.Height, false);
            Assert.Equal(0, host.api.captureGroup.TotalItemsSelected(0));
        }

        [Fact]
        public void AContourBecomesAClosedItemFilledWithSpotsAndNumbered()
        {
            Host host = new Host();
            host.g.Clear(Color.White);
            // Square(100, 100, 100) ends at (102, 105), a few pixels from its start, and the test
            // expects the shape to become closed.
            host.Stroke(drawingTool.dtContour, Host.Square(100, 100, 100));

            DrawingItem item = Item(host, 0);
            Assert.True(host.api.captureGroup.IsDrawingItemClosed(0, 0));
            Assert.True(item.LCMOnlyItem);
            Assert.False(item.TackingPoints);
            // Radius 5 spots on a 10 micron grid inside the square.
            Assert.True(item.LaserSpots.Count >= 90);
            // The box from (85, 80) to (105, 100) lies just above and left of the first point
            // (100, 100), where the number is expected in red.
            Assert.True(host.Count(Color.Red, 85, 80, 20, 20) > 0);
        }

        [Fact]
        public void ContoursOnFepSlidesGetTackingSpotsUnlessLcmOnly()
        {
            Host host = new Host();
            // On a Teflon slide a contour gets only tacking spots, and here there are four of
            // them.
            host.api.container.GetLCMContainer(0).MaterialType = materialType.Teflon;
            host.Stroke(drawingTool.dtContour, Host.Square(100, 100, 100));
            Assert.True(Item(host, 0).TackingPoints);
            Assert.Equal(4, Item(host, 0).LaserSpots.Count);

            // P3api.LcmOnly overrides the slide, so the next contour is filled with spots instead
            // of tacking.
            host.api.LcmOnly = true;
            host.Stroke(drawingTool.dtContour, Host.Square(300, 100, 100));
            Assert.False(Item(host, 1).TackingPoints);
            Assert.True(Item(host, 1).LaserSpots.Count > 4);
        }

        [Fact]
        public void StrokesOfFewerThanFivePointsAreRemoved()
        {
            Host host = new Host();
            // Each stroke has three points, below the five needed, so both are discarded.
            host.Stroke(drawingTool.dtContour, new Point(100, 100), new Point(150, 100), new Point(150, 150));
            host.Stroke(drawingTool.dtCuttingPoints, new Point(100, 100), new Point(150, 100), new Point(150, 150));
            Assert.Equal(0, host.api.captureGroup.NumberItems(0));
        }

        [Fact]
        public void AContourStartingAtAnOpenItemIsJoinedOntoIt()
        {
            Host host = new Host();
            host.Stroke(drawingTool.dtCuttingPoints, Line);
            // The contour starts at (605, 102), near the end (600, 100) of the open path, and ends
            // at (400, 110), near its start. It is joined onto the path as one item of 5 + 5 = 10
            // points, which is then closed.
            host.Stroke(drawingTool.dtContour, new Point(605, 102), new Point(605, 200), new Point(500, 200),
                new Point(400, 200), new Point(400, 110));

            Assert.Equal(1, host.api.captureGroup.NumberItems(0));
            Assert.Equal(10, Item(host, 0).Primitive.NumberPoints);
            Assert.True(host.api.captureGroup.IsDrawingItemClosed(0, 0));
        }

        [Fact]
        public void ACuttingPathIsAnLcmOnlyFirmwareUVItemWithSpots()
        {
            Host host = new Host();
            host.Stroke(drawingTool.dtCuttingPoints, new Point(100, 100), new Point(200, 100), new Point(200, 200),
                new Point(100, 200), new Point(100, 120));

            DrawingItem item = Item(host, 0);
            Assert.Equal(drawingPrimitiveTypes.FirmwareUV, item.Primitive.Type);
            Assert.True(item.LCMOnlyItem);
            Assert.False(host.api.captureGroup.IsDrawingItemClosed(0, 0));
            Assert.True(item.LaserSpots.Count >= 90);
        }

        [Fact]
        public void TheCircleToolAddsAUVCircleInTheDraggedSquare()
        {
            Host host = new Host();
            // The drag is 60 by 40 and the expected end is (160, 160), so the circle takes a
            // square of the larger side from the start.
            host.Stroke(drawingTool.dtEllipse, new Point(100, 100), new Point(160, 140));

            DrawingItem item = Item(host, 0);
            Assert.Equal(drawingPrimitiveTypes.UVItem, item.Primitive.Type);
            Assert.Equal(new PointF(160, 160), item.Primitive.EndBoundary);
            Assert.False(item.TackingPoints);
            Assert.True(item.LaserSpots.Count > 20);
        }

        [Fact]
        public void CircleSizeRules()
        {
            Host host = new Host();
            host.api.container.GetLCMContainer(0).MaterialType = materialType.FEP;
            // A 5 by 3 drag is too small, so no item is made and the custom circle below becomes
            // index 0.
            host.Stroke(drawingTool.dtEllipse, new Point(100, 100), new Point(105, 103));
            Assert.Equal(0, host.api.captureGroup.NumberItems(0));

            host.control.useCustomCircle = true;
            host.control.customCircleDiam = 50;
            // With the custom circle on, a click gives a circle of the set 50 micron diameter
            // centred on it: (300 - 25, 300 - 25) to (300 + 25, 300 + 25).
            host.Stroke(drawingTool.dtEllipse, new Point(300, 300), new Point(300, 300));
            DrawingItem item = Item(host, 0);
            Assert.Equal(new PointF(275, 275), item.Primitive.StartBoundary);
            Assert.Equal(new PointF(325, 325), item.Primitive.EndBoundary);
            Assert.True(item.TackingPoints);
        }

        [Fact]
        public void TheRectangleToolSelectsTheItemsWhollyInside()
        {
            Host host = new Host();
            host.Stroke(drawingTool.dtContour, Host.Square(100, 100, 40));
            host.Stroke(drawingTool.dtContour, Host.Square(200, 100, 40));

            // The box runs from (90, 90) to (220, 160). Item 0 spans 100 to 140 and lies wholly
            // inside, while item 1 spans 200 to 240 and crosses the right side.
            host.Stroke(drawingTool.dtRectangle, new Point(220, 160), new Point(150, 120), new Point(90, 90));

            Assert.Equal(drawingItemStatus.selected, Item(host, 0).Status);
            Assert.Equal(drawingItemStatus.normal, Item(host, 1).Status);
        }

        [Fact]
        public void TheLaserToolAddsASpotInsideAnItemOrANewIRItem()
        {
            Host host = new Host();
            host.api.container.GetLCMContainer(0).MaterialType = materialType.FEP;
            host.Stroke(drawingTool.dtContour, Host.Square(100, 100, 100));

            // The FEP contour has four tacking spots. A click inside it adds a fifth to the same
            // item instead of making a new one.
            host.Stroke(drawingTool.dtLaser, new Point(150, 150), new Point(150, 150));
            Assert.Equal(5, Item(host, 0).LaserSpots.Count);

            // A click on empty space makes a new IR item holding one spot at the click point.
            host.Stroke(drawingTool.dtLaser, new Point(400, 300), new Point(400, 300));
            DrawingItem ir = Item(host, 1);
            Assert.Equal(drawingPrimitiveTypes.IR, ir.Primitive.Type);
            Assert.Single(ir.LaserSpots);
            Assert.Equal(new PointF(400, 300), ((DrawingPrimitive)ir.LaserSpots[0]).CenterPoint);
        }

        [Fact]
        public void TheEraserRemovesWhatLiesUnderTheBrush()
        {
            Host host = new Host();
            host.Stroke(drawingTool.dtContour, Host.Square(100, 100, 100));
            DrawingItem item = Item(host, 0);
            int spots = item.LaserSpots.Count;

            host.Stroke(drawingTool.dtEraser, new Point(105, 105), new Point(105, 105));

            // The brush is 20 pixels: it holds the spot at (105, 105) and the outline's last two
            // points and its first, which end the segments from points 3, 4 and 5.
            Assert.Equal(spots - 1, item.LaserSpots.Count);
            // With the corner spot at (105, 105) gone, the first remaining spot is its neighbour
            // 10 microns along x.
            Assert.Equal(new PointF(115, 105), ((DrawingPrimitive)item.LaserSpots[0]).CenterPoint);
            Assert.Equal(3, item.Primitive.NumberPoints);
            Assert.Equal(new PointF(200, 200), (PointF)item.Primitive.Points[2]);
        }

        [Fact]
        public void TheRulerDrawsTheDistanceInMicrons()
        {
            Host host = new Host();
            host.api.hardware.PixelsPerMicron = 2;
            // The 100 pixel stroke at 2 pixels a micron measures 50 microns.
            host.Stroke(drawingTool.dtRuler, new Point(100, 100), new Point(200, 100));

            Assert.Equal(Color.Yellow.ToArgb(), host.At(150, 100).ToArgb());
            Font font = new Font("Arial", 10, FontStyle.Regular);
            // The label is expected in a white 80 by 30 box at (215, 85), with "50" and "microns"
            // in blue on two lines.
            Assert.True(host.Shows(Color.Black, new Rectangle(215, 85, 80, 30), delegate(Graphics e)
            {
                e.FillRectangle(Brushes.White, 215, 85, 80, 30);
                e.DrawString("50", font, Brushes.Blue, 225, 85);
                e.DrawString("microns", font, Brushes.Blue, 225, 100);
            }));
        }

        [Fact]
        public void TheCursorPreviewsAndMovesTheSelectionByTheDragInMicrons()
        {
            Host host = new Host();
            host.api.hardware.PixelsPerMicron = 2;
            host.Stroke(drawingTool.dtContour, Host.Square(100, 100, 100));
            host.control.DeselectAndSelectItems(host.g, 0, 0, 1, Host.Width, Host.Height, false);
            PointF start = Item(host, 0).Primitive.StartBoundary;
            int left = (int)MouseButtons.Left;

            host.control.ProcessMouseDown(host.g, 150, 150, left, drawingTool.dtCursor, 1, Host.Width, Host.Height);
            host.control.ProcessMouseMove(host.g, 160, 150, left, false, drawingTool.dtCursor, 1, Host.Width, Host.Height);
            // The 250 ms pause separates the two moves in time, and the test expects the preview
            // to be painted after the second move.
            Thread.Sleep(250);
            host.g.Clear(Color.Black);
            host.control.ProcessMouseMove(host.g, 170, 160, left, false, drawingTool.dtCursor, 1, Host.Width, Host.Height);
            // The drag from (150, 150) to (170, 160) is 20 by 10 pixels. The previewed top edge
            // moves from y = 100 to 110 and is drawn in white.
            Assert.Equal(Color.White.ToArgb(), host.At(170, 110).ToArgb());
            host.control.ProcessMouseUp(host.g, 170, 160, false, drawingTool.dtCursor, 1, Host.Width, Host.Height);

            // 20 by 10 pixels at 2 pixels a micron moves the item by 10 by 5 microns.
            Assert.Equal(new PointF(start.X + 10, start.Y + 5), Item(host, 0).Primitive.StartBoundary);
        }
    }
}
