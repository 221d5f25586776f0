/*
 * Checks that SetAPI loads the objective ratios from StageSettings.xml in the folder given by
 * P3api.files, and what happens when the file is missing or unreadable. It also checks that a
 * contour stroked through Host ends up in the capture group and is drawn. The offsets returned by
 * GetOffsets for objective 3 show which ratio was loaded.
 */
using System.Drawing;
using System.IO;
using P3API;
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
            // 640 by 480 pixels at 2 pixels a micron is 320 by 240 microns, and half of it is
            // taken from the stage at (320, 240).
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

        [Fact]
        public void AMissingStageSettingsFileThrows()
        {
            P3api api = new P3api();
            // A fresh empty temporary folder holds no StageSettings.xml.
            api.files.Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            Assert.Throws<FileNotFoundException>(delegate { new DIGraphics().SetAPI(api); });
        }

        [Fact]
        public void AStageSettingsFileThatDoesNotDeserializeLeavesTheRatiosAtOne()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "StageSettings.xml"), "not a stage serializer");
            P3api api = new P3api();
            api.files.Folder = folder;
            DIGraphics control = new DIGraphics();
            control.SetAPI(api);

            float x, y, dx, dy;
            control.GetOffsets(640, 480, out x, out y, out dx, out dy, 3, false);
            // 320 and 240 are half of the 640 by 480 picture at one pixel a micron, the ratio left
            // when deserializing fails.
            Assert.Equal(320, dx);
            Assert.Equal(240, dy);
        }
    }
}
