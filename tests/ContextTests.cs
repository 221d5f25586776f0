/*
 * Checks the context operations of DIGraphics on contours drawn through Host. Each test places the
 * last point with SetLastPoint and calls FindDrawingItemNearLastPoint with that same point, then
 * reads the capture groups or the console lines that P3api writes for cuts, captures, relocations
 * and pastes. Output swaps Console.Out for a StringWriter around one action and restores it in
 * finally, so those lines can be matched even when an assert fails inside the action. The swap is
 * process-wide, and the assembly attribute in Host keeps the tests from running in parallel.
 */
using System;
using System.Drawing;
using System.IO;
using CommonTypesParms;
using DrawingItems;
using Xunit;

namespace DrawingItemGraphics.Tests
{
    public class ContextTests
    {
        // Two contours in group 0: item 0 at (50, 50) and item 1 at (150, 50), 40 pixels wide.
        static Host TwoItems()
        {
            Host host = new Host();
            host.Stroke(drawingTool.dtContour, Host.Square(50, 50, 40));
            host.Stroke(drawingTool.dtContour, Host.Square(150, 50, 40));
            return host;
        }

        static void Operate(Host host, contextOperation op, int x, int y, drawingTool tool)
        {
            // The point is passed twice: once as the stored last point and once as the point to
            // search near.
            host.control.SetLastPoint(new Point(x, y));
            host.control.FindDrawingItemNearLastPoint(op, new Point(x, y), tool);
        }

        static string Output(Action action)
        {
            TextWriter saved = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(saved);
            }
            return output.ToString();
        }

        [Fact]
        public void AnOperationActsOnTheItemUnderThePoint()
        {
            Host host = TwoItems();
            DrawingItem second = host.api.captureGroup.GetDrawingItem(0, 1);
            Assert.NotEmpty(second.LaserSpots);

            // (170, 70) is inside item 1 only, so its spots must go while item 0 keeps its own.
            Operate(host, contextOperation.deleteLaserSpots, 170, 70, drawingTool.dtCursor);

            Assert.Empty(second.LaserSpots);
            Assert.NotEmpty(host.api.captureGroup.GetDrawingItem(0, 0).LaserSpots);
        }

        [Fact]
        public void WithNoItemUnderThePointTheSelectionIsActedOn()
        {
            Host host = TwoItems();
            // Index 1 with the last argument false leaves item 1 as the only selected item.
            host.control.DeselectAndSelectItems(host.g, 0, 1, 1, Host.Width, Host.Height, false);

            // No item lies at (400, 400), so the operation falls to the selection. Item 0 must
            // stay normal, which shows the operation did not reach the unselected item.
            Operate(host, contextOperation.selectitems, 400, 400, drawingTool.dtCursor);
            Assert.Equal(drawingItemStatus.normal, host.api.captureGroup.GetDrawingItem(0, 0).Status);

            // The survivor sits at index 0 with ID 1. Its ID shows it is the first contour, so the
            // selected second one was deleted (IDs here start at 1, as MoveToAnotherCaptureGroup
            // also shows with ID 2).
            Operate(host, contextOperation.deleteitems, 400, 400, drawingTool.dtCursor);
            Assert.Equal(1, host.api.captureGroup.NumberItems(0));
            Assert.Equal(1, host.api.captureGroup.GetDrawingItem(0, 0).ID);
        }

        [Fact]
        public void WithNoItemAndNoSelectionNothingHappens()
        {
            Host host = TwoItems();
            // With nothing under the point and nothing selected, a paste must not reach
            // PasteItemsToGroup and a delete must remove nothing, so the console stays empty.
            string output = Output(delegate
            {
                Operate(host, contextOperation.pasteItems, 400, 400, drawingTool.dtCursor);
                Operate(host, contextOperation.deleteitems, 400, 400, drawingTool.dtCursor);
            });
            Assert.Equal("", output);
            Assert.Equal(2, host.api.captureGroup.NumberItems(0));
        }

        [Fact]
        public void TheCutBoxIsTheItemsBoundsInMicrons()
        {
            Host host = new Host();
            // 2 pixels a micron, the view's top-left at (900, 900) microns.
            host.api.hardware.PixelsPerMicron = 2;
            host.api.hardware.StageX = 900 + 160;
            host.api.hardware.StageY = 900 + 120;
            host.Stroke(drawingTool.dtEllipse, new Point(200, 200), new Point(260, 260));

            // The ellipse was dragged from pixel 200 to 260. At 2 pixels a micron that is 900 +
            // 100 = 1000 to 900 + 130 = 1030 microns, the box printed by CutItems.
            string output = Output(delegate { Operate(host, contextOperation.cutword, 230, 230, drawingTool.dtCursor); });

            Assert.Equal("CutItems group 0 box 1000 1000 1030 1030", output.Trim());
            Assert.True(host.api.captureGroup.GetDrawingItem(0, 0).Cut);
        }

        [Fact]
        public void LaserSpotOperations()
        {
            Host host = TwoItems();
            DrawingItem first = host.api.captureGroup.GetDrawingItem(0, 0);
            int spots = first.LaserSpots.Count;

            // The first spot of item 0 is centred 5 microns inside its corner.
            Operate(host, contextOperation.deleteLaserSpot, 55, 55, drawingTool.dtCursor);
            Assert.Equal(spots - 1, first.LaserSpots.Count);

            // A contour on a plain slide starts LCM-only (see
            // AContourBecomesAClosedItemFilledWithSpotsAndNumbered), so the first toggle clears
            // the flag.
            Operate(host, contextOperation.togglelcmonly, 70, 70, drawingTool.dtCursor);
            Assert.False(first.LCMOnlyItem);
            Operate(host, contextOperation.deleteLaserSpots, 70, 70, drawingTool.dtCursor);
            // After all spots are deleted, toggling back to LCM-only must restore the full
            // original count, including the spot deleted first.
            Operate(host, contextOperation.togglelcmonly, 70, 70, drawingTool.dtCursor);
            Assert.True(first.LCMOnlyItem);
            Assert.Equal(spots, first.LaserSpots.Count);
        }

        [Fact]
        public void SelectionAndLaserOperations()
        {
            Host host = TwoItems();
            DrawingItem first = host.api.captureGroup.GetDrawingItem(0, 0);

            Operate(host, contextOperation.selectitems, 70, 70, drawingTool.dtCursor);
            Assert.Equal(drawingItemStatus.selected, first.Status);
            Operate(host, contextOperation.toggleitems, 70, 70, drawingTool.dtCursor);
            Assert.Equal(drawingItemStatus.normal, first.Status);

            string output = Output(delegate
            {
                // P3api.CaptureItems sets Captured on the group's items. Only one of the two
                // repositionnow calls, which differ only in the tool, may reach
                // RelocateItemsInGroup.
                Operate(host, contextOperation.captureItems, 70, 70, drawingTool.dtCursor);
                Operate(host, contextOperation.repositionnow, 70, 70, drawingTool.dtCursor);
                Operate(host, contextOperation.repositionnow, 70, 70, drawingTool.dtRectangle);
            });
            Assert.True(first.Captured);
            Assert.Contains("CaptureItems group 0", output);
            Assert.Equal(1, output.Split(new string[] { "RelocateItemsInGroup" }, StringSplitOptions.None).Length - 1);

            // P3api.PasteItemsToGroup only writes a line, so clearing Captured here must come from
            // DIGraphics itself.
            Operate(host, contextOperation.pasteItems, 70, 70, drawingTool.dtCursor);
            Assert.False(first.Captured);
        }

        [Fact]
        public void MoveToAnotherCaptureGroup()
        {
            Host host = TwoItems();
            host.control.DeselectAndSelectItems(host.g, 0, 1, 1, Host.Width, Host.Height, false);
            host.control.SetLastPoint(new Point(170, 70));

            // P3api.MoveItemsToGroup removes the selected item 1 from group 0 and appends it to
            // group 2, where it becomes index 0.
            host.control.MoveObjectToCaptureGroup(host.g, 2, 1, Host.Width, Host.Height);

            Assert.Equal(1, host.api.captureGroup.NumberItems(0));
            Assert.Equal(2, host.api.captureGroup.GetDrawingItem(2, 0).ID);
        }
    }
}
