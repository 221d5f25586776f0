// Stand-in for the host program's common types and its cut and capture settings: the enums
// and settings that DIGraphics names, with working defaults. Not the host program's code.
namespace CommonTypesParms
{
    public enum materialType
    {
        Normal,
        LCM,
        FEP,
        Teflon
    }

    public enum drawingTool
    {
        dtNone,
        dtCursor,
        dtContour,
        dtCuttingPoints,
        dtEllipse,
        dtRectangle,
        dtLaser,
        dtEraser,
        dtRuler
    }

    public enum contextOperation
    {
        deleteLaserSpots,
        deleteLaserSpot,
        togglelcmonly,
        toggleitems,
        selectitems,
        cutword,
        captureItems,
        repositionnow,
        deleteitems,
        pasteItems
    }

    /// <summary>
    /// The laser settings of the capture groups. Lengths and radii are in microns.
    /// </summary>
    public class CutCaptureSettings
    {
        public float DashedCutLength = 20;
        public float DashedSkipLength = 10;
        public float IRSpotRadius = 5;
        public double IRSpotOuterRadius = 7.5;
        public float IRPower = 50;
        public float IRDuration = 1000;
        public float FirmwareUVPowerScale = 1;
        public double UVCuttingSpeed = 100;
    }
}
