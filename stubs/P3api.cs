// Stand-in for the host program's API object (P3api) and its stage and camera: a plain
// replacement that lets DIGraphics run. Selection, deletion and moves hand on to the
// drawing-item model; the lasers, the stage moves and the clipboard only write one line to
// standard output; the window refreshes do nothing. Not the host program's code.
using System;
using System.Collections;
using System.Drawing;
using CommonTypesParms;
using Container;
using DrawingItems;
using FileManager;

namespace P3API
{
    public enum msgID
    {
        MSG_RUNTIME_ERROR,
        MSG_IO_EXCPT_STG_TRANS
    }

    /// <summary>
    /// The stage and camera: the camera's pixels per micron and the stage position in microns.
    /// </summary>
    public class Hardware
    {
        public float PixelsPerMicron = 1;
        public float StageX;
        public float StageY;

        public float MicronToPixel(float microns)
        {
            return microns * PixelsPerMicron;
        }

        public float PixelToMicron(int pixels)
        {
            return pixels / PixelsPerMicron;
        }

        public bool GetCurrentStagePositionMem(ref float x, ref float y, bool unused)
        {
            x = StageX;
            y = StageY;
            return true;
        }

        public bool GetCurrentStagePositionFw(ref float x, ref float y, bool unused)
        {
            return GetCurrentStagePositionMem(ref x, ref y, unused);
        }
    }

    public class ImageSettings
    {
        public Font ImageAnnotationFont = new Font(FontFamily.GenericSansSerif, 8);
    }

    public class P3api
    {
        public Hardware hardware = new Hardware();
        public CaptureGroups captureGroup = new CaptureGroups();
        public ContainerList container = new ContainerList();
        public Files files = new Files();
        public ImageSettings image = new ImageSettings();

        public bool LcmOnly;
        public bool SimulationMode;
        public bool DrawScale;
        public float ZoomFactor = 1;
        // The picture size in pixels that the host shows, for GetZoomFactor.
        public int PictureWidth;
        public int PictureHeight;

        public bool Simulate()
        {
            return SimulationMode;
        }

        public bool GetDrawScale()
        {
            return DrawScale;
        }

        public void GetCapSlideInfo(ref int index, ref int activeGroup)
        {
            index = 0;
            activeGroup = captureGroup.GetActiveCaptureGroup();
        }

        public string GetMessage(msgID id)
        {
            if(id == msgID.MSG_RUNTIME_ERROR)
                return "Runtime error in {0}: {1}";
            return "Stage transfer failed: {0}";
        }

        public void SelectItemsInGroup(int group, int index)
        {
            captureGroup.SelectItemsInGroup(group, index);
        }

        public void UnselectItemsInGroup(int group, int index)
        {
            foreach(DrawingItem item in captureGroup.ItemsOf(group, index))
                item.Status = drawingItemStatus.normal;
        }

        public void DeleteItemsInGroup(int group, int index)
        {
            captureGroup.DeleteItemsInGroup(group, index);
        }

        public void MoveItemsToGroup(int newgroup, int group, int index)
        {
            ArrayList moved = captureGroup.ItemsOf(group, index);
            captureGroup.DeleteItemsInGroup(group, index);
            captureGroup.groups[newgroup].AddRange(moved);
        }

        /// <summary>
        /// The zoom factor, and the micron top-left and size of the picture the host shows, as
        /// DIGraphics.GetOffsets finds them for the hardware ratio.
        /// </summary>
        public void GetZoomFactor(out float zoom, out float x, out float y, out float width, out float height)
        {
            zoom = ZoomFactor;
            x = hardware.StageX - hardware.PixelToMicron((int)(PictureWidth / 2f));
            y = hardware.StageY - hardware.PixelToMicron((int)(PictureHeight / 2f));
            width = hardware.PixelToMicron(PictureWidth);
            height = hardware.PixelToMicron(PictureHeight);
        }

        public bool CutItems(int group, float upperx, float uppery, float lowerx, float lowery,
            float dashCutLength, float dashSkipLength, int speed, float powerScale,
            float pixelmicrons, float offsetx, float offsety, bool unused, out int count, out string error)
        {
            ArrayList items = captureGroup.ItemsOf(group, -1);
            foreach(DrawingItem item in items)
                item.Cut = true;
            count = items.Count;
            error = "";
            Console.WriteLine("CutItems group {0} box {1} {2} {3} {4}", group, upperx, uppery, lowerx, lowery);
            return true;
        }

        public bool CaptureItems(int group, bool unused, float upperx, float uppery, float lowerx, float lowery,
            bool unused2, out int count, out string error)
        {
            ArrayList items = captureGroup.ItemsOf(group, -1);
            foreach(DrawingItem item in items)
                item.Captured = true;
            count = items.Count;
            error = "";
            Console.WriteLine("CaptureItems group {0} box {1} {2} {3} {4}", group, upperx, uppery, lowerx, lowery);
            return true;
        }

        public void RelocateItemsInGroup(int group, int index)
        {
            Console.WriteLine("RelocateItemsInGroup {0} {1}", group, index);
        }

        public void PasteItemsToGroup(int group, int index)
        {
            Console.WriteLine("PasteItemsToGroup {0} {1}", group, index);
        }

        public void Update()
        {
        }

        public void UpdateSelectControl()
        {
        }

        public void UpdateOverlay()
        {
        }

        public void UpdateOverlayOnStaticImages()
        {
        }

        public void UpdateOverview()
        {
        }

        public void RefreshForm1Propertygrid(object o)
        {
        }
    }
}
