/*
 * Draws capture-group drawing items, their cut paths and laser spots, onto a Graphics surface over
 * the live stage view or a still image, and turns mouse gestures into new, moved, selected or
 * erased items. Pixels map to microns through a scale (MicronToPixel(1), a per-objective table, or
 * imagescale) and an origin from GetOffsets or imagex/imagey. One gesture runs ProcessMouseDown,
 * ProcessMouseMove and ProcessMouseUp in that order: the first stores the start point, origin, new
 * item index and eraser state that the others reuse. The offset fields and di are shared scratch
 * state that most methods overwrite. SetAPI must come first.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

using DrawingItems;
using P3API;
using CommonTypesParms;
using FileManager;
using System.Xml.Serialization;
using System.IO;

namespace DrawingItemGraphics
{
    /// <summary>
    /// Summary description for DIGraphics.
    /// </summary>
    public class DIGraphics: System.Windows.Forms.UserControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        /// 
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Host interface for hardware, capture groups and messages; null until SetAPI, and only
        /// some methods check for null before using it.
        /// </summary>
        P3api api;
        /// <summary>
        /// Scratch reference reassigned by most methods and set to null at the end of
        /// ProcessMouseUp; treat its value as stale on entry to any method.
        /// </summary>
        DrawingItem di;
        /// <summary>
        /// Receives the lists returned through out parameters by the capture-group queries and is
        /// cleared between queries, so its contents are only meaningful right after the call that
        /// filled it.
        /// </summary>
        ArrayList overlaypoints;

        /// <summary>
        /// Indices 0 to 6 hold the seven coefficients loaded by LoadPixelToMicronRatios and 7 to 9
        /// stay at 1; the table is read whenever an objective index other than -1 reaches
        /// UpdateItem, DrawItems or GetOffsets.
        /// </summary>
        float[] pixelmicron; // number of pixels per micron (for each objective)
        /// <summary>
        /// Mouse position, in the coordinates passed to the ProcessMouse methods, where the current
        /// gesture began; ProcessMouseUp shifts it for a custom circle.
        /// </summary>
        Point startPoint;
        /// <summary>
        /// Previous mouse position: contour segments, rubber-band erasing, eraser throttling,
        /// DrawRuler and MoveObjectToCaptureGroup all start from it, and SetLastPoint can set it
        /// from outside.
        /// </summary>
        Point lastPoint;
        /// <summary>
        /// Normalised corners of the last rectangle selection, written by ProcessMouseUp.
        /// </summary>
        Point startSelectionPoint;
        Point endSelectionPoint;
        /// <summary>
        /// Button recorded by ProcessMouseDown for the current gesture.
        /// </summary>
        int lastButton;
        float offsetx;   // NOTE: These two fields are shared by most functions in this class
        float offsety;   // Make sure you know what you're doing when you try to change these values
        /// <summary>
        /// Index returned by AddDrawingItem when a contour or cutting-point stroke starts;
        /// ProcessMouseMove appends points to it and ProcessMouseUp closes, snaps or deletes it.
        /// </summary>
        int drawingItemIndex;

        /// <summary>
        /// Tracks whether moveTimer is running for the current cursor drag; ProcessMouseMove starts
        /// it and ProcessMouseUp clears the flag.
        /// </summary>
        bool moveTimerStarted;        
        TestTimer moveTimer;

        /// <summary>
        /// Pixel offsets of the last preview drawn by DrawMoveObjects, handed back to it as the old
        /// offsets so the previous preview can be blacked out.
        /// </summary>
        float lastMoveOffsetx;
        float lastMoveOffsety;

        /// fields used for eraser/////////////////////////////////////////////
        int lobound;  // eraser size represented by a square with lobound as half of the side... 
        int upbound;  // upbound is the other half...
        float eraserx;  //the left top corner of brush coardinate;
        float erasery;  //the left top cornet coardinate;
        float eraserscale;   //scale for brush
        float eraserrscale;  //the opposite one for brush;
        /// <summary>
        /// One flag per item of the active group, filled by GetObjectsInView; MarkErasedPoint
        /// examines only flagged items, and ProcessMouseUp sets the array to null after an erase.
        /// </summary>
        bool[] objectInView;
        /// <summary>
        /// Cutting-point hits gathered while the eraser moves; applied by EraseCuttingPoints on
        /// mouse up and cleared by GetEraserParameters.
        /// </summary>
        ArrayList erasedPoints;
        /// <summary>
        /// Laser-spot hits gathered the same way and applied by EraseLaserSpots on mouse up.
        /// </summary>
        ArrayList erasedSpots;


        /// <summary>
        /// True between ProcessMouseDown and ProcessMouseUp; the move and up handlers do nothing
        /// for a tool while it is false.
        /// </summary>
        public bool drawingInProcess;


        /////////////////////////////////////////////////////////////////////////

        private bool            _CapsEnabled        = false;

        // Scale
        protected bool _scaleEnabled;
        /// <summary>
        /// Frame of the tick-mark scale; DrawScale overwrites it on every call.
        /// </summary>
        protected Rectangle _scaleRectangle;

        //Picture
        protected float _graphicscenterx;
        protected float _graphicscentery;
        /// <summary>
        /// startx/starty and scalex/scaley map the coordinates returned by the capture-group
        /// queries to screen pixels in DrawCuttingPoints, DrawLaserSpots and the item-number
        /// labels: pixel = coordinate * scale + start.
        /// </summary>
        protected int _startx;
        protected int _starty;
        protected float _scalex;
        protected float _scaley;
        /// <summary>
        /// When true, scale comes from imagescale and the origin from imagex/imagey instead of the
        /// stage, and several black erase strokes and the laser-off segments are not drawn.
        /// </summary>
        protected bool _staticImage;
        /// <summary>
        /// Micron coordinate of the still image's pixel (0,0): a click at px maps to px *
        /// imagescale + imagex.
        /// </summary>
        protected float _imagex;
        protected float _imagey;
        /// <summary>
        /// Microns per pixel of the still image; its reciprocal is used as pixels per micron, and
        /// the scale drawers return early when it is 0.
        /// </summary>
        protected float _imagescale;
        /// <summary>
        /// Drawing-area limits: DrawCuttingPoints and DrawLaserSpots skip anything whose scaled
        /// coordinate exceeds them, and DrawItems uses boxx * imagescale as the still image's width
        /// in microns.
        /// </summary>
        protected float _boxx;
        protected float _boxy;

        /// <summary>
        /// When set, the ellipse tool ignores the drag size and creates a circle of
        /// customCircleDiam microns centred on the mouse-down point.
        /// </summary>
        protected bool _useCustomCircle = false;
        protected float _customCircleDiam;

        /// <summary>
        /// Adds the item ID beside each item's first cutting point in DrawItems and
        /// DrawItemsOnStatic, and beside new laser items in ProcessMouseUp.
        /// </summary>
        protected bool _drawItemNumber = false;
        /// <summary>
        /// DrawItemsOnStatic draws DrawScale1 only when this and api.GetDrawScale() are both true.
        /// </summary>
        protected bool _drawScaleBar = false;

        /// <summary>
        /// Cached origin: UpdateItem stores GetOffsets' values negated and DrawMoveObjects stores
        /// them as returned; both refresh it only when told to, so a batch of redraws reads the
        /// stage once.
        /// </summary>
        float offsetx_last;
        float offsety_last;
        /// <summary>
        /// Set by ProcessMouseDown and cleared by the first DrawMoveObjects call or by mouse up,
        /// which makes DrawMoveObjects read the origin once per drag.
        /// </summary>
        bool moveObjMouseDown;
        /// <summary>
        /// Material type captured at mouse down, so ProcessMouseMove can choose the stroke colour
        /// without querying the container on every move.
        /// </summary>
        materialType currentSlideType;


        /// <summary>
        /// Creates the lists, timer and ten-entry objective table; the table holds zeros and api
        /// stays null until SetAPI runs.
        /// </summary>
        public DIGraphics()
        {
            InitializeComponent();
            api = null;
            pixelmicron = new float[10];
            overlaypoints = new ArrayList();
            erasedPoints = new ArrayList();
            erasedSpots = new ArrayList();
            moveTimer = new TestTimer();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Flag which indicates if the caps are present or not
        /// </summary>
        [Browsable(false)]
        public bool CapsEnabled
        {
            get
            {
                return _CapsEnabled;
            }
            set
            {
                _CapsEnabled = value;
            }
        }

        /// <summary>
        /// When true, DrawItems ends by drawing the DrawScale1 bar in red.
        /// </summary>
        [
            CategoryAttribute("Scale"),
            DescriptionAttribute("The flag which indicates if the scale is enabled")
        ]
        public bool scaleEnabled
        {
            get
            {
                return _scaleEnabled;
            }
            set
            {
                _scaleEnabled = value;
            }
        }

        /// <summary>
        /// DrawScale recomputes and overwrites this rectangle each time, so a value set here does
        /// not survive a DrawScale call.
        /// </summary>
        [
            CategoryAttribute("Scale"),
            DescriptionAttribute("The rectangle in which the scale will be drawn on the graphics object")
        ]
        public Rectangle scaleRectangle
        {
            get
            {
                return _scaleRectangle;
            }
            set
            {
                _scaleRectangle = value;
            }
        }

        public float graphicscenterx
        {
            get
            {
                return _graphicscenterx;
            }
            set
            {
                _graphicscenterx = value;
            }
        }

        public float graphicscentery
        {
            get
            {
                return _graphicscentery;
            }
            set
            {
                _graphicscentery = value;
            }
        }

        public int startx
        {
            get
            {
                return _startx;
            }
            set
            {
                _startx = value;
            }
        }

        public int starty
        {
            get
            {
                return _starty;
            }
            set
            {
                _starty = value;
            }
        }

        /// <summary>
        /// Multiplies x coordinates from the capture-group queries before startx is added; scaley
        /// does the same for y.
        /// </summary>
        public float scalex
        {
            get
            {
                return _scalex;
            }
            set
            {
                _scalex = value;
            }
        }

        public float scaley
        {
            get
            {
                return _scaley;
            }
            set
            {
                _scaley = value;
            }
        }

        public bool staticImage
        {
            get
            {
                return _staticImage;
            }
            set
            {
                _staticImage = value;
            }
        }

        public float imagex
        {
            get
            {
                return _imagex;
            }
            set
            {
                _imagex = value;
            }
        }

        public float imagey
        {
            get
            {
                return _imagey;
            }
            set
            {
                _imagey = value;
            }
        }

        public float imagescale
        {
            get
            {
                return _imagescale;
            }
            set
            {
                _imagescale = value;
            }
        }

        public float boxx
        {
            get
            {
                return _boxx;
            }
            set
            {
                _boxx = value;
            }
        }

        public float boxy
        {
            get
            {
                return _boxy;
            }
            set
            {
                _boxy = value;
            }
        }

        public bool useCustomCircle
        {
            get
            {
                return _useCustomCircle;
            }
            set
            {
                _useCustomCircle = value;
            }
        }

        public float customCircleDiam
        {
            get
            {
                return _customCircleDiam;
            }
            set
            {
                _customCircleDiam = value;
            }
        }

        public bool drawItemNumber
        {
            get
            {
                return _drawItemNumber;
            }
            set
            {
                _drawItemNumber = value;
            }
        }

        public bool drawScaleBar
        {
            get
            {
                return _drawScaleBar;
            }
            set
            {
                _drawScaleBar = value;
            }
        }



        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion

        /// <summary>
        /// Resets the objective table to 1 and then overwrites entries from the stage settings XML
        /// file, so a failed read leaves a neutral ratio of 1 everywhere.
        /// </summary>
        void LoadPixelToMicronRatios()
        {
            for (int x = 0; x < 10; x++)
            {
                pixelmicron[x] = 1;
            }

            // The file name comes from api, so this runs only after SetAPI has stored it.
            string filename = api.files.GetXMLFilename( XMLFile.StageSettings, false );

            // The file is opened before the try, so a missing or locked file throws out to
            // SetAPI's caller, while a deserialisation error is caught and the stream closed.
            FileStream f = new FileStream(filename, FileMode.Open);

            stageSerializer ss = null;

            try
            {
                XmlSerializer xSz = new XmlSerializer(typeof(stageSerializer));
                ss = (stageSerializer)xSz.Deserialize(f);

                f.Close();
            }

            catch
            {
                f.Close();
            }

            // ss is still null when deserialising failed, leaving every entry at 1.
            if (ss == null)
                return;

            // Seven coefficients fill indices 0 to 6 in the order of the properties read; indices
            // 7 to 9 keep 1.
            pixelmicron[0] = ss.CoefficientObjective2X;            
            pixelmicron[1] = ss.CoefficientObjective4X;
            pixelmicron[2] = ss.CoefficientObjective10X;
            pixelmicron[3] = ss.CoefficientObjective20X;
            pixelmicron[4] = ss.CoefficientObjective40X;
            pixelmicron[5] = ss.CoefficientObjective60X;
            pixelmicron[6] = ss.CoefficientObjective100X;
        }

        /// <summary>
        /// Returns the picture's size in microns and the stage position read with
        /// GetCurrentStagePositionMem; callers pass these four values to ItemIsVisible to decide
        /// whether an item is drawn.
        /// </summary>
        void GetStageCenterParameters(int picWidth, int picHeight, 
            out float xm, out float ym, out float videoWidthM, out float videoHeightM)
        {
            //////////////////////////////////////////////////////////////
            videoWidthM  = api.hardware.PixelToMicron(picWidth);
            videoHeightM = api.hardware.PixelToMicron(picHeight);

            // Zeroed first because the position is passed by ref.
            xm = ym = 0;
            api.hardware.GetCurrentStagePositionMem(ref xm, ref ym, true);
        }

        /// <summary>
        /// Returns the material type of the container for the active group reported by
        /// GetCapSlideInfo, or Normal when api is null or GetLCMContainer returns null; the drawing
        /// code uses FEP and Teflon to enable dashed cuts and LCM to change colours and item flags.
        /// </summary>
        materialType GetActiveSlidesType()
        {
            materialType curType = materialType.Normal;
            if(api == null)
                return curType;

            // The -1 placeholders are overwritten through ref by GetCapSlideInfo.
            int activeGroup = -1;
            int index = -1;
            api.GetCapSlideInfo( ref index, ref activeGroup );

            Container.container _LCMContainer = api.container.GetLCMContainer(activeGroup);
            if(_LCMContainer != null)
                curType = _LCMContainer.MaterialType;

            return curType;
        }

        

        /// <summary>
        /// Draws the rubber-band rectangle; corners are sorted first so a drag up or left still
        /// gives positive sizes: start (50,40) and end (10,90) give left 10, top 40, width 40,
        /// height 50.
        /// </summary>
        void DrawDottedRectangle(Graphics g, Color c, int startx, int starty, int endx, int endy)
        {
            Pen myPen = new Pen(c);
            float[] pattern;
            // Dash pattern in pen widths: 2 on, 10 off, giving sparse dots.
            pattern = new float[2] {2,10};
            myPen.DashStyle  = System.Drawing.Drawing2D.DashStyle.Dash;
            myPen.DashPattern= pattern ;

            int left   = Math.Min(startx, endx);
            int top    = Math.Min(starty, endy);
            int width  = Math.Abs(startx - endx);
            int height = Math.Abs(starty - endy);
            g.DrawRectangle(myPen, left, top, width, height);
        }


        /// <summary>
        /// Draws a point list as connected segments transformed by scalex/startx and scaley/starty.
        /// Each segment takes the LaserOn flag of its end point: on segments use colour c, off
        /// segments are drawn black on the live view and not at all on a still image.
        /// </summary>
        void DrawCuttingPoints(Graphics g, ArrayList points, Color c, drawingItemStatus status)
        {
            Pen myLaserPenON  = new Pen(c);
            Pen myLaserPenOFF = new Pen(Color.Black);
            Pen penWhite      = new Pen(Color.White);

            // Selected items get 6-pixel lines and others 2; highlighted items also swap the
            // laser-on colour for the capture group's HighlightColor.
            int penWidth = 2;
            if(status == drawingItemStatus.selected)
            {
                myLaserPenON.Width  = penWidth * 3;
                myLaserPenOFF.Width = penWidth * 3;
            }
            else if(status == drawingItemStatus.highlighted)
            {
                myLaserPenON.Width  = penWidth;
                myLaserPenON.Color  = api.captureGroup.HighlightColor;
                myLaserPenOFF.Width = penWidth;
            }
            else
            {
                myLaserPenON.Width  = penWidth;
                myLaserPenOFF.Width = penWidth;
            }

            for(int i = 0 ; i < points.Count ; ++i)
            {
                MicronPoint startPoint;
                MicronPoint p2;
                // The last point pairs with itself, giving a zero-length segment instead of
                // reading past the end of the list.
                if( i == (points.Count-1) )
                {
                    startPoint  = (MicronPoint) points[i];
                    p2 = startPoint;
                }
                else
                {
                    startPoint  = (MicronPoint) points[i];
                    p2 = (MicronPoint) points[i+1];
                }

                ///////////////////////////////////////////////////////////////////////////
                //Only draw if the start point is not negative and lies within the box.
                if(startPoint.X < 0 || startPoint.Y < 0 || startPoint.X*scalex > boxx || startPoint.Y*scaley > boxy)
                    continue;

                // Only the start point was range-checked, so the segment's end may lie outside the
                // box.
                if( p2.LaserOn == true )
                    g.DrawLine( myLaserPenON, Convert.ToInt32(startPoint.X*scalex+startx), Convert.ToInt32(startPoint.Y*scaley+starty), Convert.ToInt32(p2.X*scalex+startx), Convert.ToInt32(p2.Y*scaley+starty) );
                else if(staticImage == false)
                    g.DrawLine( myLaserPenOFF, Convert.ToInt32(startPoint.X*scalex+startx), Convert.ToInt32(startPoint.Y*scaley+starty), Convert.ToInt32(p2.X*scalex+startx), Convert.ToInt32(p2.Y*scaley+starty) );
            }
            myLaserPenON.Dispose();
            myLaserPenOFF.Dispose();
            penWhite.Dispose();
        }

        /// <summary>
        /// Draws each spot as an ellipse around its centre, with the radius scaled separately by
        /// scalex and scaley; with cgFillSpot a 25% hatch fills it over a fully transparent
        /// background on a still image or a black one on the live view.
        /// </summary>
        void DrawLaserSpots(Graphics g, ArrayList lpoints, Color laserSpotColor, bool cgFillSpot)
        {
            Color boundaryColor = laserSpotColor;
            Color fillColor     = staticImage ? Color.FromArgb(0, laserSpotColor) : Color.Black;
            HatchBrush hatchBrush1 = new HatchBrush(HatchStyle.Percent25, boundaryColor, fillColor);
            Pen boundaryPen     = new Pen(laserSpotColor);

            foreach(DrawingPrimitive dp in lpoints)
            {
                ///////////////////////////////////////////////////////////////////////////
                //Only draw if the center is not negative and lies within the box.
                if( ( dp.CenterPoint.X        < 0 ) ||
                    ( dp.CenterPoint.Y        < 0 ) ||
                    ( dp.CenterPoint.X*scalex > boxx ) ||
                    ( dp.CenterPoint.Y*scaley > boxy ) )
                    continue;

                // A diameter between 0 and 1 pixel is raised to 1 so tiny spots still show: radius
                // 0.3 with scalex 1 gives 0.6, drawn as 1, while a radius of 0 stays 0.
                float diameX = 2 * dp.Radius * scalex;
                int w1 = (diameX > 0 && diameX < 1) ? 1 : Convert.ToInt32(diameX);

                float diameY = 2 * dp.Radius * scaley;
                int h1 = (diameY > 0 && diameY < 1) ? 1 : Convert.ToInt32(diameY);

                if(cgFillSpot)
                {
                    g.FillEllipse(hatchBrush1, 
                        Convert.ToInt32((dp.CenterPoint.X - dp.Radius) * scalex + startx), 
                        Convert.ToInt32((dp.CenterPoint.Y - dp.Radius) * scaley + starty), 
                        w1, 
                        h1);
                }

                g.DrawEllipse(boundaryPen, 
                    Convert.ToInt32((dp.CenterPoint.X - dp.Radius) * scalex + startx), 
                    Convert.ToInt32((dp.CenterPoint.Y - dp.Radius) * scaley + starty), 
                    w1,  
                    h1);
            }
			
            hatchBrush1.Dispose();
            boundaryPen.Dispose();
        }

        /// <summary>
        /// Draws one spot at given pixel bounds, as the laser tool does right after adding it; the
        /// hatch background follows the same still-image rule as DrawLaserSpots.
        /// </summary>
        void DrawLaserSpot(Graphics g, int x, int y, int w, int h, Color spotColor, bool cgFillSpot)
        {
            Pen p = new Pen(spotColor);

            if(cgFillSpot)
            {
                Color bgColor = staticImage ? Color.FromArgb(0, spotColor) : Color.Black;
                HatchBrush hatchBrush = new HatchBrush(HatchStyle.Percent25, spotColor, bgColor);
            
                g.FillEllipse(hatchBrush, x, y, w, h);
                
                hatchBrush.Dispose();
            }

    		g.DrawEllipse(p, x, y, w, h);
            p.Dispose();
        }


        /// <summary>
        /// Redraws one item's laser spots (when drawSpots) and cut path without clearing the
        /// background. Scale is 1/imagescale on a still image, otherwise MicronToPixel(1) for
        /// objective -1 or the negated table entry for any other. On the live view GetOffsets is
        /// called only when bGetOffsets is set and its result is cached negated in
        /// offsetx_last/offsety_last; otherwise the cache is reused, which lets batch callers read
        /// the stage once. Every return path gives false.
        /// </summary>
        bool UpdateItem(Graphics g, object o, DrawingItem di, int index, int captureGroupIndex, bool drawSpots, float zoomfactor, 
            int picWidth, int picHeight, bool bGetOffsets)
        {
            if(di == null)
                return false;

            // o must box an int; -1 selects the hardware scale and any other value indexes the
            // objective table.
            int objective = (int)o;
            
            if(api == null)
                return false;

            float offx,offy;

            float pixelmicrons = 0;
            float scalefactor = 0;
            if (staticImage == true)
            {
                scalefactor = imagescale;
                pixelmicrons = 1.0F / scalefactor;
            }
            else
            {
                if(objective == -1)
                    pixelmicrons = (float)api.hardware.MicronToPixel(1);
                else
                    pixelmicrons = (float)-1.0 * pixelmicron[objective];

                scalefactor = 1.0F / pixelmicrons;
            }

            float dashCutLength = api.captureGroup.cutCaptureSettings.DashedCutLength;
            float dashSkipLength = api.captureGroup.cutCaptureSettings.DashedSkipLength;
            string errorstr;

            if (staticImage == true)
            {
                offx = -imagex;
                offy = -imagey;
            }
            else
            {
                if (bGetOffsets)
                {
                    float dummyx, dummyy;
                    GetOffsets(picWidth, picHeight, out offx, out offy, 
                        out dummyx, out dummyy, objective, false);

                    // Stored negated, the same form DrawItems passes as the origin to
                    // GetLaserSpots and GetCuttingPoints.
                    offsetx_last = 0 - offx;
                    offsety_last = 0 - offy;
                }

                offx = offsetx_last;
                offy = offsety_last;
            }

            Color boundaryColor = Color.Red; 
            Color borderColor   = Color.Red;
            // GetLineColors fills the boundary colour, used for ordinary items, and the border
            // colour, used for spots and for IR, FirmwareUV and LCM-only items; red remains for
            // whatever it leaves untouched.
            api.captureGroup.GetLineColors(captureGroupIndex, ref boundaryColor, ref borderColor);

            materialType sType = GetActiveSlidesType();

            Color SpotFillColor;

            if (drawSpots == true)
            {
                overlaypoints.Clear();
                if (api.captureGroup.GetLaserSpots(captureGroupIndex, index, out overlaypoints, out errorstr,
                   pixelmicrons,
                   offx, offy))
                {
                    bool spotColorFill = api.captureGroup.GetIRSpotFillColor(captureGroupIndex, out SpotFillColor);
                    DrawLaserSpots(g, overlaypoints, borderColor, spotColorFill);
                }
            }
            // Cleared before the cut-path query replaces the field again.
            if(overlaypoints != null)
                overlaypoints.Clear();
            // FEP and Teflon slides take the dashed cut and skip lengths from the settings; other
            // materials pass 0, 0 for a solid path.
            if (sType == materialType.FEP || sType == materialType.Teflon) 
            {
                if(api.captureGroup.GetCuttingPoints(captureGroupIndex, index,
                    dashCutLength,
                    dashSkipLength,
                    out overlaypoints,
                    out errorstr,
                    pixelmicrons,
                    offx, offy,
                    false))
                {
                    if( di.Primitive.Type == drawingPrimitiveTypes.IR ||
                        di.Primitive.Type == drawingPrimitiveTypes.FirmwareUV ||
                        di.LCMOnlyItem)
                        DrawCuttingPoints(g,overlaypoints,borderColor,di.Status);
                    else
                        DrawCuttingPoints(g,overlaypoints,boundaryColor,di.Status);
                }
            }
            else
            {
                if(api.captureGroup.GetCuttingPoints(captureGroupIndex, index, 
                    0,
                    0,
                    out overlaypoints,
                    out errorstr,
                    pixelmicrons,
                    offx, offy,
                    false))
                {
                    if( di.Primitive.Type == drawingPrimitiveTypes.IR ||
                        di.Primitive.Type == drawingPrimitiveTypes.FirmwareUV ||
                        di.LCMOnlyItem)
                        DrawCuttingPoints(g,overlaypoints,borderColor,di.Status);
                    else
                        DrawCuttingPoints(g,overlaypoints,boundaryColor,di.Status);
                }
            }
            return false;
        }


        /// <summary>
        /// Sets both colours of item itIndex in group index to c, then redraws it without spots
        /// when it is in view or api.Simulate() is true. Returns false only when the item exists
        /// but is off screen outside simulation; callers treat true as the point to stop requesting
        /// offsets. The group comes first here, while UpdateItem receives item index before group
        /// index.
        /// </summary>
        bool DeselectAndUpdateItem(Graphics g, int index, int itIndex, Color c, float zoomfactor, 
            int picWidth, int picHeight, bool bGetOffsets)
        {
            float curx,cury,picWidthM,picHeightM;
            GetStageCenterParameters(picWidth, picHeight, out curx, out cury, out picWidthM, out picHeightM);

            ///////////////////////////////////////////////////////////////////////////
            // Verification of condition: the item exists
            // Add condition: if the item is in view, or if we are in simulation mode
            di = api.captureGroup.GetDrawingItem(index,itIndex);
            if(di != null)
            {
                api.captureGroup.SetDrawingItemColor(index,itIndex,c,c);
                if(!di.ItemIsVisible(curx, cury, picWidthM, picHeightM) && !(api.Simulate()))
                    return false;

                UpdateItem(g,-1,di,itIndex, index, false,
                    zoomfactor, picWidth, picHeight, bGetOffsets);
            }
            return true;
        }

        #region Eraser_Functions

        /////////////////////////Eraser Implementation ////////////////////////////
        //Eraser fuction:
        bool MarkErasedPoint(Graphics g, int xpos, int ypos, float zoomvid, Color clr, bool finalPoint)
        {
            // Moves the eraser cursor from lastPoint to (xpos, ypos) and records what the eraser
            // square covers. Cursor ellipses are drawn at mouse coordinates divided by zoomvid,
            // while hits compare the raw mouse square with points that GetCuttingPoints and
            // GetLaserSpots return using eraserrscale and eraserx/erasery from
            // GetEraserParameters. Hits accumulate in erasedPoints and erasedSpots until
            // ProcessMouseUp applies them. Returns true only for the final call.
            if(api == null)
                return false;	
            SolidBrush solidbrusha = new SolidBrush(Color.Black);

            //Erase the previous rectangle
            if(!staticImage)
                g.FillEllipse(solidbrusha, (int)((lastPoint.X - lobound)/zoomvid),(int)((lastPoint.Y - lobound)/zoomvid), 
                    (int)((lobound + upbound)/zoomvid), (int)((lobound + upbound)/zoomvid));

            //When user finish this session, remove the visual clue:
            if(finalPoint)
                return true;

            SolidBrush solidbrushc = new SolidBrush(Color.White);

            //Draw a new rectangle
            if(!staticImage)
                g.FillEllipse(solidbrushc, (int)((xpos-lobound)/zoomvid),(int)((ypos-lobound)/zoomvid),
                    (int)((lobound + upbound)/zoomvid),(int)((lobound + upbound)/zoomvid));

            //Assume that the new area never overlaps an existing point;
            int leftb = xpos - lobound;
            // The square reaches lobound left and up and upbound right and down: eraser size 7 at
            // x 100 spans 97 to 104, and the strict comparisons below exclude points lying exactly
            // on an edge.
            int rightb = xpos + upbound;
            int topb = ypos - lobound;
            int bottomb = ypos + upbound;

            //Find nearest drawing items
            int pGroup = api.captureGroup.GetActiveCaptureGroup();
            // Only the active group is searched; calcedPgroup carries the same value into the
            // queries.
            int pTotaldi = api.captureGroup.NumberItems(pGroup);

            float dashCutLength = api.captureGroup.cutCaptureSettings.DashedCutLength;
            float dashSkipLength = api.captureGroup.cutCaptureSettings.DashedSkipLength;
            
            ArrayList points;
            string errorstr;
            Color pBoundaryColor = Color.Red;
            Color pBorderColor = Color.Red;

            api.captureGroup.GetLineColors(pGroup, ref pBoundaryColor, ref pBorderColor);

            int calcedPgroup = pGroup;
            int di_found = 0;

            int ii = 0;
            Pen myPen = new Pen(pBoundaryColor);
            Pen pen = new Pen(Color.Black);
            int ind = 0;
            materialType mType;
            int pCount;
            MicronPoint pa;
            MicronPoint pb;

            int p_count;
            erasedPoint ap;
            MicronPoint p1;
            MicronPoint p2;

            ArrayList lpoints;

            // ii walks item indices while di_found counts items found, so slots where
            // GetDrawingItem returns null are stepped over until every item of the group has been
            // seen.
            while(di_found < pTotaldi)
            {
                if(objectInView[di_found])
                {
                    di = api.captureGroup.GetDrawingItem(ii);
                    if(di != null)
                    {
                        di_found++;
                        pBoundaryColor = di.Primitive.LineColor;
                        // Items of type IR are skipped entirely, so the eraser touches neither
                        // their path nor their spots.
                        if (di.Primitive.Type != drawingPrimitiveTypes.IR)
                        {
                     ////////////////////////////////////////////////////////////////////
                     mType = GetActiveSlidesType();					
                        

                     // Dashed lengths are used on FEP and Teflon, matching how DrawItems presents
                     // those paths.
                     if ((mType == materialType.FEP)||(mType == materialType.Teflon))
                     {
                       if(api.captureGroup.GetCuttingPoints(calcedPgroup, ii,
                           dashCutLength,
                           dashSkipLength,
                           out points,
                           out errorstr,
                           eraserrscale,
                           eraserx, erasery,
                           false))
                        {
                            // Segments are taken pairwise; one counts as hit when its end point
                            // falls inside the square, and the entry is keyed by group, item and
                            // the start point's pointsIndex. On the live view hit segments are
                            // redrawn with the group's boundary-colour pen.
                            pCount = points.Count - 1 ;
                            
                            for(ind = 0; ind< pCount; ind++)
                            {
                                pa = (MicronPoint)points[ind];
                                pb = (MicronPoint)points[ind+1];
                             
                                erasedPoint bilboo=new erasedPoint();
                            if((pb.X > leftb)&&(pb.X < rightb)&&(pb.Y > topb)&&(pb.Y < bottomb))
                            {
                                bilboo.group = calcedPgroup;
                                bilboo.item = ii;
                                bilboo.id = pa.pointsIndex;                                

                                // An entry that Contains already reports as present is not added
                                // again while the eraser lingers over the same point.
                                if(erasedPoints.Contains(bilboo) == false)
                                    erasedPoints.Add(bilboo);
                                if(!staticImage)
                                    g.DrawLine(myPen,(int)(pa.X/zoomvid),(int)(pa.Y/zoomvid),(int)(pb.X/zoomvid),(int)(pb.Y/zoomvid));
                            }                            
                            }
                        }
                        
                     }
                     else
                     {

                       if(api.captureGroup.GetCuttingPoints(calcedPgroup, ii,
                           0, 0,
                           out points,
                           out errorstr,
                           eraserrscale,
                           eraserx, erasery,
                           false))
                        {
                            
                            p_count = points.Count - 1;
                            for(ind = 0; ind< p_count; ind++)
                            {
                                p1 = (MicronPoint)points[ind];
                                p2 = (MicronPoint)points[ind+1];
                                
                                ap = new erasedPoint();
                                if((p2.X > leftb)&&(p2.X < rightb)&&(p2.Y > topb)&&(p2.Y < bottomb))
                                {
                                    ap.group = calcedPgroup;
                                    ap.item = ii;
                                    ap.id = p1.pointsIndex;

                                    if(erasedPoints.Contains(ap) == false)
                                        erasedPoints.Add(ap);
                                    if(!staticImage)
                                        g.DrawLine(myPen,(int)(p1.X/zoomvid),(int)(p1.Y/zoomvid),(int)(p2.X/zoomvid),(int)(p2.Y/zoomvid));
                                }
                            }
                        }
                     }

                       // Spots are hit by their centre alone and recorded with their
                       // LaserSpotIndex; on the live view each hit is outlined in black.
                       if (api.captureGroup.GetLaserSpots(ii, out lpoints, out errorstr,
                               eraserrscale,
                               eraserx,erasery))
                           {
                           foreach(DrawingPrimitive dp in lpoints)
                            {
                               if((dp.CenterPoint.X > leftb)&&(dp.CenterPoint.X < rightb)&&(dp.CenterPoint.Y > topb)&&(dp.CenterPoint.Y < bottomb))
                               {
                                  erasedPoint bili = new erasedPoint();
                                    bili.group = pGroup;
                                    bili.item = ii;
                                    bili.id   = dp.LaserSpotIndex;

                                   if(erasedSpots.Contains(bili) == false)
                                    erasedSpots.Add(bili);
                                   if(!staticImage)
                                     
                                      g.DrawEllipse(pen, (int)((dp.CenterPoint.X - dp.Radius)/zoomvid),
                                                (int)((dp.CenterPoint.Y - dp.Radius)/zoomvid),
                                     (int)((2 * dp.Radius)/zoomvid),
                                      (int) ((2 * dp.Radius)/zoomvid));

                               }
                           }
                        }
                     ////////////////////////////////////////////////////////////////////
                    }

                }
                }
                ii++;
            }

            // The hit lists, not this return value, carry the result of a non-final call.
            return false;
        }

        /// <summary>
        /// Throttles eraser updates: the first call always marks, later calls only when the mouse
        /// has moved more than 5 pixels from the last mark, tested as squared distance against 25
        /// (dx 3, dy 4 gives 25 and is skipped; 4, 4 gives 32 and marks). lastPoint advances only
        /// when a mark is made.
        /// </summary>
        void ErasePoints(Graphics g, int endx, int endy, float zoomvid, bool startpoint)
        {
            float deltax = endx - lastPoint.X;
            float deltay = endy - lastPoint.Y;
            float distance = deltax * deltax + deltay * deltay;
            if(startpoint)
            {
                MarkErasedPoint(g,endx,endy,zoomvid,Color.Black,false);
                lastPoint.X = endx;
                lastPoint.Y = endy;
                return;
            }
            if(distance > 25)
            {
                MarkErasedPoint(g,endx,endy,zoomvid,Color.Black,false);
                lastPoint.X = endx;
                lastPoint.Y = endy;
            }
       

        }
        /// <summary>
        /// Delegates unchanged to MarkErasedPoint.
        /// </summary>
        bool MarkErasedArea(Graphics g, int xpos, int ypos, float zoomvid, Color clr, bool finalPoint)
        {

            return MarkErasedPoint(g,xpos,ypos,zoomvid,clr,finalPoint);
        }

        /////////////////////////////////////////////////////////////////////////

        bool GetObjectsInView(out bool[] objectsInView)
        {
            // Marks every item of the active group as in view; the array length is the group's
            // item count, which MarkErasedPoint's loop indexes with its found-item counter. Always
            // returns true.
            int activeGroup = api.captureGroup.GetActiveCaptureGroup();
            int totalItems = api.captureGroup.NumberItems(activeGroup);
            objectsInView = new bool[totalItems];

            for (int i = 0; i < totalItems; i++)
                objectsInView[i] = true;

            return true;
        }
        /// <summary>
        /// Prepares an eraser gesture and must run before its first MarkErasedPoint, as
        /// ProcessMouseDown does: it sets the origin and scales for hit testing, rebuilds
        /// objectInView, clears the previous hit lists and splits EraserSize into lobound and
        /// upbound.
        /// </summary>
        void GetEraserParameters(int picWidth, int picHeight, float zoomfactor)
        {
            if (api == null)
                return;

            if (staticImage)
            {
                eraserx = -imagex;
                erasery = -imagey;
                eraserscale = imagescale;
                eraserrscale = 1 / eraserscale;
            }
            else
            {
                float dummyx, dummyy;
                // Uses the real stage position (last argument true), negated into the form
                // DrawItems passes to the same queries.
                GetOffsets(picWidth, picHeight, out eraserx, out erasery, out dummyx, out dummyy, -1, true);
                
                eraserx = 0 - eraserx;		   
                erasery = 0 - erasery;

                // eraserrscale is mouse pixels per micron including zoom: 2 pixels per micron at
                // zoom 1.5 gives 3, and eraserscale becomes its reciprocal, 1/3 micron per pixel.
                eraserrscale = ((float)api.hardware.MicronToPixel(1)) * zoomfactor;     
                eraserscale = (float)api.hardware.MicronToPixel(1);
                eraserscale = 1 / ( zoomfactor * eraserscale );
            }

            GetObjectsInView(out objectInView);

            erasedPoints.Clear();
            erasedSpots.Clear();

            // Odd sizes put the extra pixel on the upbound side: 7 gives 3 and 4, 8 gives 4 and 4.
            lobound = (int)api.captureGroup.EraserSize / 2;
            upbound = (int)api.captureGroup.EraserSize - lobound;
        }

        #endregion

        /// <summary>
        /// Computes the micron coordinate of the picture's pixel (0,0): the stage position plus
        /// graphicscenterx/y less half the picture. All four outputs start at 0 and stay 0 when api
        /// is null or the stage read fails or throws; a thrown exception is also shown in a message
        /// box. needRealStagePosition picks GetCurrentStagePositionFw over
        /// GetCurrentStagePositionMem, and videoOffsetx/y return the offset alone.
        /// </summary>
        public void GetOffsets(int picWidth, int picHeight, out float x, out float y, out float videoOffsetx, out float videoOffsety, int obj, bool needRealStagePosition)
        {
            x = y = videoOffsetx = videoOffsety = 0;
            float microscopeCenterX,microscopeCenterY;
            float microscopeStageXPosition = 0;
            float microscopeStageYPosition = 0;

            if(api == null)
                return;
           
            try
            {
                if (needRealStagePosition)
                {
                    if (api.hardware.GetCurrentStagePositionFw(ref microscopeStageXPosition, ref microscopeStageYPosition, true) == false) return;
                }
                else
                {
                    if (api.hardware.GetCurrentStagePositionMem(ref microscopeStageXPosition, ref microscopeStageYPosition, true) == false) return;
                }
            }
            catch (Exception exc)
            {
                string errorstr = api.GetMessage(msgID.MSG_IO_EXCPT_STG_TRANS);
                MessageBox.Show(string.Format(errorstr, exc.Message));
                return;
            }
            /////////////////////////////////////////////////////////////////////
            microscopeCenterX = microscopeStageXPosition;
            microscopeCenterY = microscopeStageYPosition;
            float deltax = 0, deltay = 0;            

            // Hardware scale (obj -1): graphicscenterx 0, picWidth 640 and PixelToMicron(320)
            // returning 160 give deltax -160, so a stage at 1000 yields x 840.
            if(obj == -1)
            {
                deltax = graphicscenterx - api.hardware.PixelToMicron( (int)(picWidth/2f) ) ;
                deltay = graphicscentery - api.hardware.PixelToMicron( (int)(picHeight/2f) ) ;
            }
            else
            {
                // A table objective divides the half width by its coefficient, negates it and
                // subtracts: picWidth 640 with coefficient 2 gives temp -160 and deltax
                // graphicscenterx + 160.
                float temp = -(picWidth/2f)/pixelmicron[obj] ;
                deltax = graphicscenterx - temp;
                temp = -(picHeight/2f)/pixelmicron[obj] ;
                deltay = graphicscentery - temp;
            }

            videoOffsetx = deltax;
            videoOffsety = deltay;

            x = microscopeCenterX + deltax;
            y = microscopeCenterY + deltay;
        }

        /// <summary>
        /// Draws a drag preview of every selected item in the four groups, shifted by newOffsetx/y
        /// pixels. Old offsets of -1 mean no previous preview; otherwise the previous position's
        /// bounding box is first filled black. The origin comes from GetOffsets only on the first
        /// call after mouse down and is cached in offsetx_last/offsety_last. The new offsets go to
        /// lastMoveOffsetx/y, which ProcessMouseMove passes back as the old ones next time.
        /// </summary>
        public void DrawMoveObjects(Graphics g, Color c, 
            float newOffsetx, float newOffsety, // new coordinates (already calculated)
            float oldOffsetx, float oldOffsety, // old coordinates (if they were saved)
            float zoomfactor, 
            int picWidth, int picHeight)
        {
            bool oldProvided = false;
            // Both must differ from -1; an old offset of exactly -1 pixel on either axis is
            // treated as absent, and both are then zeroed.
            if(oldOffsetx != -1 && oldOffsety != -1)
                oldProvided = true;
            else
                oldOffsetx = oldOffsety = 0;

            string errorstr = "";

            int i;

            int[] items = null;
            di = null;
            int totalItems;

            float pixelmicrons = (float)api.hardware.MicronToPixel(1);


            if(moveObjMouseDown)
            {
                float dummyx, dummyy;
                GetOffsets(picWidth, picHeight, 
                    out offsetx_last, out offsety_last, out dummyx, out dummyy, -1, false);
                moveObjMouseDown = false;
            }

            offsetx = offsetx_last;
            offsety = offsety_last;

            lastMoveOffsetx = newOffsetx;
            lastMoveOffsety = newOffsety;

            // Pixel offsets are truncated to int before PixelToMicron, so fractions of a pixel are
            // dropped.
            oldOffsetx = api.hardware.PixelToMicron((int)oldOffsetx);
            oldOffsety = api.hardware.PixelToMicron((int)oldOffsety);
            newOffsetx = api.hardware.PixelToMicron((int)newOffsetx);
            newOffsety = api.hardware.PixelToMicron((int)newOffsety);


            float deltax,deltay;

            if(overlaypoints != null)
                overlaypoints.Clear();

            for(int ci = 0 ; ci < 4 ; ++ci)
            {
                totalItems = api.captureGroup.GetSelectedDrawingItemIndexes(ci, out items);
                for(i = 0 ; i < totalItems ; ++i)
                {
                    di = api.captureGroup.GetDrawingItem(ci, items[i]);
                    if(di != null)
                    {
                        if(oldProvided)
                        {
                            // The old box is the item's boundary moved by the old offset relative
                            // to the origin, in pixels; the fill starts 10 pixels before the start
                            // corner and ends 5 past the end corner.
                            deltax = ( di.Primitive.StartBoundary.X + oldOffsetx - offsetx  ) * pixelmicrons;
                            deltay = ( di.Primitive.StartBoundary.Y + oldOffsety - offsety ) * pixelmicrons;
                            float deltax2 = ( di.Primitive.EndBoundary.X + oldOffsetx - offsetx ) * pixelmicrons;
                            float deltay2 = ( di.Primitive.EndBoundary.Y + oldOffsety - offsety ) * pixelmicrons;

                            SolidBrush eraserBrush = new SolidBrush(Color.Black);


                            g.FillRectangle(eraserBrush, 
                                Convert.ToInt32(deltax)-10 , Convert.ToInt32(deltay)-10 ,
                                Convert.ToInt32(deltax2-deltax)+15, Convert.ToInt32(deltay2-deltay)+15);
                        }

                        if(api.captureGroup.GetCuttingPoints(ci, items[i], 
                            // 100 and 50 are the dash properties
                            100,   
                            50, 
                            out overlaypoints,
                            out errorstr,  
                            pixelmicrons,
                            newOffsetx-offsetx, newOffsety-offsety, //diff 
                            false)) 
                        {
                            DrawCuttingPoints(g, overlaypoints, c, di.Status);
                            overlaypoints.Clear();
                        }
                    }
                }
            }
        }

        // When moving an item that has already been created, it is copied to the
        // location of the last mouse point.
        public void MoveObjectToCaptureGroup(Graphics g, int newgroup, float zoomfactor, 
            int picWidth, int picHeight)
        {
            // Converts lastPoint to microns and moves the item found near it to newgroup. Groups 0
            // to 3 are searched and the first group other than newgroup holding an item near the
            // point is used; an item found in newgroup itself is passed over. One selected item in
            // all groups moves that item by index, several pass -1, -1, and none moves nothing,
            // though the live view is still redrawn.
            if(api == null)
                return;

            float pixelmicrons;
            float scalefactor;
            if(staticImage)
            {
                scalefactor = imagescale;
                offsetx = imagex;
                offsety = imagey;
            }
            else
            {
                pixelmicrons = (float)api.hardware.MicronToPixel(1) * zoomfactor;
                scalefactor  = 1 / pixelmicrons;
                // Both video offsets are written into pixelmicrons, which is no longer read once
                // scalefactor is set.
                GetOffsets(picWidth, picHeight, out offsetx, out offsety, out pixelmicrons, out pixelmicrons, -1, false);
            }

            float x = lastPoint.X * scalefactor + offsetx;
            float y = lastPoint.Y * scalefactor + offsety;
            PointF apx = new PointF(x, y);        

            di = null;	
            DrawingItem temp = null;
            int totalItemsSelected = 0;

            for(int i = 0 ; i < 4 ; ++i)
                totalItemsSelected += api.captureGroup.TotalItemsSelected(i);

            for(int i = 0 ; i < 4 ; ++i)
            {
                di = api.captureGroup.FindDrawingItemNearPoint(i, apx);
                if(di != null)
                {
                    if(i == newgroup)
                        continue;

                    int j;
                    // The found item's index is recovered by comparing references across the
                    // group.
                    for(j = 0 ; j < api.captureGroup.NumberItems(i); ++j)
                    {
                        temp = api.captureGroup.GetDrawingItem(i,j);
                        if(temp == di)
                            break;
                    }

                    if( totalItemsSelected == 1)
                        api.MoveItemsToGroup(newgroup, i, j);
                    else if( totalItemsSelected > 1 )
                        api.MoveItemsToGroup(newgroup, -1, -1);

                    // A still image is not redrawn here.
                    if(staticImage)
                        break;

                    DrawItems(g, -1, zoomfactor, 
                        picWidth, picHeight);
                    break;
                }
            }
        }

        /// <summary>
        /// Redraws, without clearing, every item of group cgIndex that is in view or shown under
        /// simulation; only the first drawn item triggers a GetOffsets call and the rest reuse the
        /// cached origin. Always returns true.
        /// </summary>
        public bool UpdateItems(Graphics g, int cgIndex, bool drawSpots, float zoomfactor, int picWidth, int picHeight)
        {
            float picCenterx,picCentery,picWidthM,picHeightM;
            GetStageCenterParameters(picWidth, picHeight, out picCenterx, out picCentery, out picWidthM, out picHeightM);

            di = null;
            bool getOffsets = true;

            for(int i = 0 ; i < api.captureGroup.NumberItems(cgIndex) ; i++)
            {
                di = api.captureGroup.GetDrawingItem(cgIndex,i);
                if(di != null)
                {
                    if(di.ItemIsVisible(picCenterx, picCentery, picWidthM, picHeightM) || api.Simulate())
                    {
                        UpdateItem(g,-1,di,i, cgIndex, drawSpots, zoomfactor, 
                            picWidth, picHeight, getOffsets);
                        getOffsets = false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Redraws one item after blacking out its bounding box, converted to pixels with
        /// MicronToPixel(1) and the origin from GetOffsets, stored in the offsetx/offsety fields.
        /// Off-screen items outside simulation are left alone, and the result is true either way.
        /// </summary>
        public bool UpdateItem(Graphics g, int cgIndex, int itemIndex, bool drawSpots, float zoomfactor, 
            int picWidth, int picHeight)
        {
            float picCenterx,picCentery,picWidthM,picHeightM;
            GetStageCenterParameters(picWidth, picHeight, out picCenterx, out picCentery, out picWidthM, out picHeightM);

            di = null;	
            di = api.captureGroup.GetDrawingItem(cgIndex,itemIndex);
            if(di != null)
            {
                if(!di.ItemIsVisible(picCenterx, picCentery, picWidthM, picHeightM) && !api.Simulate())
                    return true;

                float pixelmicrons = (float)api.hardware.MicronToPixel(1);
                //This works because offsets are defined as class fields
                float dummyx,dummyy;
                GetOffsets(picWidth, picHeight, out offsetx, out offsety, out dummyx, out dummyy, -1, false);
                // Boundaries become pixels relative to the origin: a start of 110 with origin 100
                // at 2 pixels per micron gives 20.
                float x1t = (di.Primitive.StartBoundary.X - offsetx) * pixelmicrons;
                float y1t = (di.Primitive.StartBoundary.Y - offsety) * pixelmicrons;
                float x2t = (di.Primitive.EndBoundary.X - offsetx) * pixelmicrons;
                float y2t = (di.Primitive.EndBoundary.Y - offsety) * pixelmicrons;
    
                SolidBrush eraserBrush = new SolidBrush(Color.Black);
                g.FillRectangle(eraserBrush, 
                    Convert.ToInt32(x1t), Convert.ToInt32(y1t), 
                    Convert.ToInt32(x2t-x1t), Convert.ToInt32(y2t-y1t));

                UpdateItem(g, -1, di, itemIndex, cgIndex, drawSpots, zoomfactor, 
                    picWidth, picHeight, true);
            }        
            return true;
        }

        /// <summary>
        /// Draws a 120-pixel cross centred on (pixelx, pixely) and five rings: with picSize 60
        /// integer division gives diameters 20, 30, 60 and 116, and the fifth has diameter
        /// picHeight - 20 (460 for 480), reaching within 10 pixels of top and bottom when the
        /// centre is at mid-height. Always returns true.
        /// </summary>
        public bool DrawCrossHairs(Graphics g, int pixelx, int pixely, Color c, int picHeight)
        {
            int picSize = 60;

            Pen crossPen = new Pen(c);
            Pen ringPen = new Pen(Color.White);
            Pen ringPen2 = new Pen(Color.Yellow);
            Pen ringPen3 = new Pen(Color.Green);
            Pen ringPen4 = new Pen(Color.Violet);
            Pen ringPen5 = new Pen(Color.Salmon);

            g.DrawLine(crossPen, pixelx, pixely - picSize, pixelx, pixely + picSize);
            g.DrawLine(crossPen, pixelx - picSize, pixely, pixelx + picSize, pixely);

            g.DrawEllipse(ringPen,  pixelx - picSize / 6, pixely - picSize / 6, 
                2 * picSize / 6, 2 * picSize / 6);

            g.DrawEllipse(ringPen2, pixelx - picSize / 4, pixely - picSize / 4, 
                2 * picSize / 4, 2 * picSize / 4);

            g.DrawEllipse(ringPen3, pixelx - picSize / 2, pixely - picSize / 2, 
                picSize, picSize);

            g.DrawEllipse(ringPen4, pixelx - (picSize - 2), pixely - (picSize - 2), 
                2 * (picSize - 2), 2 * (picSize - 2));

            g.DrawEllipse(ringPen5, pixelx - picHeight / 2 + 10, pixely - picHeight / 2 + 10, 
                2 * (picHeight / 2 - 10), 2 * (picHeight / 2 - 10));

            return true;
        }

        /// <summary>
        /// Variant with one ring sized in microns: ringSize is MicronToPixel(micronDiam) times
        /// zoomfactor, so a call returning 100 at zoom 1 gives a 100-pixel ring, plus the picHeight
        /// - 20 ring. Each arm runs from one pixel before the centre line to one after, so the
        /// lines lean by 2 pixels across 120.
        /// </summary>
        public bool DrawCrossHairs(Graphics g, int pixelx, int pixely, Color c, 
            float micronDiam, int picHeight, float zoomfactor)
        {
            int picSize = 60;

            Pen crossPen = new Pen(c);
            Pen ringPen4 = new Pen(Color.Violet);
            Pen ringPen5 = new Pen(Color.Salmon);

            g.DrawLine(crossPen, pixelx - 1, pixely - picSize, pixelx + 1, pixely + picSize);
            g.DrawLine(crossPen, pixelx - picSize, pixely - 1, pixelx + picSize, pixely + 1);

            int ringSize = (int)(api.hardware.MicronToPixel(micronDiam) * zoomfactor);

            g.DrawEllipse(ringPen4, pixelx - ringSize / 2, pixely - ringSize / 2, 
                ringSize, ringSize);

            g.DrawEllipse(ringPen5, pixelx - picHeight / 2 + 10, pixely - picHeight / 2 + 10, 
                picHeight - 20, picHeight - 20);

            return true;
        }


        /// <summary>
        /// Arms extend crossSize/2 pixels each way, rounded down: 9 gives arms of 4, spanning 9
        /// pixels.
        /// </summary>
        public bool DrawCrossOnOverlay(Graphics g, int pixelx, int pixely, Color c, int crossSize)
        {
            int picSize = crossSize / 2;

            Pen crossPen = new Pen(c);

            g.DrawLine(crossPen, pixelx, pixely - picSize, pixelx, pixely + picSize);
            g.DrawLine(crossPen, pixelx - picSize, pixely, pixelx + picSize, pixely);
            
            return true;
        }

        /// <summary>
        /// Radius is microns times pixels per micron times zoom, rounded by Convert.ToInt32 with
        /// halves going to even: 10 microns at 2.5 pixels per micron and zoom 1 gives 25, a
        /// 50-pixel box.
        /// </summary>
        public bool DrawCircleOnOverlay(Graphics g, int pixelx, int pixely, 
            Color c, float micronRadius, float zoomfactor)
        {

            float pixmicron = (float)api.hardware.MicronToPixel(1) * zoomfactor;
            int pixradius = Convert.ToInt32(micronRadius * pixmicron);
            Pen circlePen = new Pen(c);
            g.DrawEllipse(circlePen, pixelx - pixradius, pixely - pixradius, 
                2 * pixradius, 2 * pixradius);

            return true;
        }

        /// <summary>
        /// Same circle with the radius already in pixels.
        /// </summary>
        public bool DrawCircleOnOverlay(Graphics g, int pixelx, int pixely, Color c, 
            int pixelRadius)
        {
            Pen circlePen = new Pen(c);

            g.DrawEllipse(circlePen, pixelx - pixelRadius, pixely - pixelRadius, 
                2 * pixelRadius, 2 * pixelRadius);

            return true;
        }

        /// <summary>
        /// Draws tick marks in a 100 by 50 pixel frame 20 pixels from the left and 75 above the
        /// bottom of the visible clip. rulerscale is pixels per micron (1/imagescale on a still
        /// image); ticks are spaced by the largest power of ten of microns that fits the frame,
        /// halved when that exceeds half its width. With a still image and imagescale 0 only the
        /// frame and caption appear.
        /// </summary>
        public void DrawScale(Graphics g)
        {
            scaleRectangle = new Rectangle(20, ((int)g.VisibleClipBounds.Height) - 75, 100, 50);

            int recleftpos   = scaleRectangle.Left;
            int recttoppos   = scaleRectangle.Top;
            int recwidth     = scaleRectangle.Width;
            int recheight    = scaleRectangle.Height;

            Color rulerColor = Color.Salmon;

            Pen pmyPen = new Pen(rulerColor);
            Font textFont = new Font("Arial", (float)8.0, FontStyle.Regular);
            SolidBrush solidbrushb = new SolidBrush(rulerColor);
            
            g.DrawString("Microns",textFont,solidbrushb,scaleRectangle.Left + 33, scaleRectangle.Top + 33);

            g.DrawRectangle(pmyPen,recleftpos,recttoppos,recwidth,recheight);

            
            int i,j,x;
            float rulerscale;
            if(staticImage)
            {
                if(imagescale == 0)
                    return;

                rulerscale = 1 / imagescale;
            }
            else
            {
                rulerscale = api.hardware.MicronToPixel(1);
            }


            int scale=2;
            float dpi = 1;

            //Calc scale factor
            for(i=0; i<4; i++)
            {
                // With rulerscale 2.5, 1, 10 and 100 microns measure 2.5, 25 and 250 pixels, so
                // the loop stops at i 2 and the decrement below gives 10 microns, 25 pixels per
                // tick; if no power up to 1000 exceeds 100 pixels, i ends at 4 and becomes 3.
                if(rulerscale * Math.Pow(10, i) > recwidth)
                    break;
            }
            // If even 1 micron is wider than the box, i becomes -1 and the ticks are tenths of a
            // micron.
            i--;
            dpi = (float)Math.Pow(10, i);
            scale = (int)(rulerscale * dpi);

            //Limit to half the width, recale
            if(scale > recwidth / 2)
            {
                // With rulerscale 6, 10 microns span 60 pixels, over 50, so ticks become 30 pixels
                // and 5 microns.
                scale /= 2;
                dpi /= 2;
            }

            j = 0;
            Pen mWarpPen = new Pen(Color.Red);
            
            // Ticks start at the frame's left edge every scale pixels, 15 pixels long on even
            // counts and 7 on odd; 25-pixel spacing in a frame from 20 to 120 gives ticks at 20,
            // 45, 70 and 95.
            for(x = recleftpos; x < recleftpos+recwidth; x += scale)
            {
                if((j&1) == 0) 
                    g.DrawLine(mWarpPen, x, recttoppos, x, recttoppos+15);
                else
                    g.DrawLine(mWarpPen, x, recttoppos, x, recttoppos+7);
                j++;
            } 

            // Labels j*dpi go under every tick, or only under even ticks when scale <= 8*i; with
            // scale 25 and i 1 every tick is labelled 0, 10, 20, 30.
            bool dotext = false;
            if(scale <= 8 * i)
                dotext = true;
            
            j = 0 ;
            for(x = recleftpos; x < recleftpos + recwidth; x+=scale)
            { // Now to Draw textual 10mu markers
                if(dotext)
                {
                    if((j&1)==0)
                        g.DrawString((j*dpi).ToString(),textFont,solidbrushb,((float)(x-2)),((float)(int)(recttoppos+18)));
                }
                else
                    g.DrawString((j*dpi).ToString(),textFont,solidbrushb,((float)(x-2)),((float)(int)(recttoppos+18)));
                j++;
            }
        }

        /// <summary>
        /// Draws a solid bar of a round micron length near 100 pixels, 20 pixels from the left and
        /// 30 above the bottom, with a caption below it. rulerScaleInMicrons holds pixels per
        /// micron (1/imagescale on a still image); the loop picks the power of ten whose length
        /// fits in 100 pixels, and the leftover ratio is snapped to 10, 7.5, 5, 2.5 or 1.
        /// </summary>
        public void DrawScale1(Graphics g, Color c)
        {
            double rulerLengthDefinedInPixels = 100;
            int rulerPositionX = 20; //pixels from left
            int rulerPositionY = (int)g.VisibleClipBounds.Height - 30;

            float rulerScaleInMicrons;
            if(staticImage)
            {
                if(imagescale == 0)
                    return;

                rulerScaleInMicrons = 1 / imagescale;
            }
            else
            {
                rulerScaleInMicrons = api.hardware.MicronToPixel(1);
            }
            
            //rulerScaleInMicrons is not the number we need,
            //mod it to rulerScaleInPrettyMicrons.
            double tensPowerOfRulerLength = 0.0;
            for( ; tensPowerOfRulerLength < 4.0 ; tensPowerOfRulerLength = tensPowerOfRulerLength + 1)
            {
                // With 2.5 pixels per micron, powers 0, 1 and 2 give 2.5, 25 and 250 pixels, so
                // the power settles at 1; if none exceeds 100, the loop leaves it at 4.
                if( (rulerScaleInMicrons * Math.Pow(10, tensPowerOfRulerLength)) > rulerLengthDefinedInPixels)
                {
                    tensPowerOfRulerLength = (tensPowerOfRulerLength - 1);
                    break;
                }
            }

            // Continuing the example, 100 / (2.5 * 10) = 4, above 3.5, so 5 units: a 50-micron bar
            // 125 pixels long, from x 20 to 145.
            float tempScaleUnits = (float)rulerLengthDefinedInPixels / (rulerScaleInMicrons * (float)Math.Pow(10, tensPowerOfRulerLength));

            float newScaleUnits;
            if(tempScaleUnits > 8.5)
                newScaleUnits = 10;
            else if(tempScaleUnits > 6.3)
                newScaleUnits = 7.5f;
            else if(tempScaleUnits > 3.5)
                newScaleUnits = 5;
            else if(tempScaleUnits > 1.75)
                newScaleUnits = 2.5f;
            else
                newScaleUnits = 1;

            // Truncated to whole microns for both the bar length and the label.
            int rulerScaleInMicrons1 = (int)(newScaleUnits * Math.Pow(10, tensPowerOfRulerLength));

            Pen rulerPen = new Pen(c, 3);
            int numPixels1 = rulerPositionX + (int)(rulerScaleInMicrons * rulerScaleInMicrons1);
            g.DrawLine(rulerPen, rulerPositionX, rulerPositionY, numPixels1, rulerPositionY);

            Pen pmyPen = new Pen(c);
            //Format stuff...
			Font textFont = new Font("Arial", (float)8.0, FontStyle.Regular);
			SolidBrush solidBrush1 = new SolidBrush(c);

            string rulerScaleInMicrons11 = 
                String.Format("{0} microns", rulerScaleInMicrons1);

			g.DrawString(rulerScaleInMicrons11, textFont, solidBrush1, 
                rulerPositionX, rulerPositionY + 5);
            rulerPen.Dispose();
            pmyPen.Dispose();
            textFont.Dispose();
            solidBrush1.Dispose();
        }

        /// <summary>
        /// Draws the measuring line from lastPoint to (ex, ey), dividing mouse coordinates by
        /// zoomfactor, and on mouse up prints the length in microns beside the end. The length is
        /// taken from startPoint, not lastPoint, in zoom-divided pixels, then multiplied by
        /// imagescale on a still image or PixelToMicron(1) on the live view.
        /// </summary>
        public void DrawRuler(Graphics g, int ex, int ey, bool mouseup, bool erase, int picWidth, float zoomfactor)
        {
            //Variable de/increments for vertical positioning.
            //Used to point ruler beyond arrowhead.
            int variableMod = 0;

            //To increment/decrement so that ruler starts at proper location
            if (lastPoint.X == ex) variableMod = 2;

            Pen rulerPen = new Pen(Color.Yellow);
            Pen rulerPen2 = new Pen(Color.Black);

            //Second and third params vary based upon ruler start/end measurements
            g.DrawLine(rulerPen,lastPoint.X/zoomfactor,lastPoint.Y/zoomfactor,(ex + variableMod)/zoomfactor,ey/zoomfactor);
            // With the lines above and below, this forms a yellow-black-yellow band three pixels
            // tall.
            g.DrawLine(rulerPen2,lastPoint.X/zoomfactor,(lastPoint.Y + 1)/zoomfactor,(ex + variableMod)/zoomfactor,(ey + 1)/zoomfactor);
            g.DrawLine(rulerPen,lastPoint.X/zoomfactor,(lastPoint.Y + 2)/zoomfactor,(ex + variableMod)/zoomfactor,(ey + 2)/zoomfactor);
            rulerPen.Dispose();
            rulerPen2.Dispose();

            // Start (0,0) and end (30,40) at zoom 1 give 50 pixels, printed as 25 at 0.5 microns
            // per pixel.
            float deltax = (startPoint.X - ex)/zoomfactor;
            float deltay = (startPoint.Y - ey)/zoomfactor;
            float distance = (float)Math.Sqrt(deltax*deltax+deltay*deltay);

            if(!float.IsNaN(distance))
            {
                if(mouseup == true)
                {
                    //Calculate the distance in microns - based on zoom
                    float pixelToMicrons = (staticImage == true) ? imagescale : api.hardware.PixelToMicron(1);

                    float distanceInMicrons = pixelToMicrons * distance;

                    //Limit the ruler to the confines of the window
                    if(staticImage)
                    {
                        // Near the edges the label moves left and down: on a 640-pixel view below
                        // zoom 1.1 an end x of 600 becomes 560, putting the white box at 575, and
                        // an ey below 15 becomes 15 since the box starts 15 above ey.
                        if(ex > (int)(boxx - 80))
                            ex = (int)(boxx - 80);
                    }
                    else
                    {
                        if(ex > picWidth - 80 && zoomfactor < 1.1)
                            ex = picWidth - 80;
                    }
                    if(ey < 15 && zoomfactor < 1.1)
                        ey = 15;

                    //Highlight clicked area
                    SolidBrush whiteBrush = new SolidBrush( Color.White );
                    g.FillRectangle( whiteBrush , 15+ex/zoomfactor, ey/zoomfactor - 15, 80, 30);

                    //Print the result on edge of window
                    Font textFont = new Font("Arial",(float)10,FontStyle.Regular);
                    SolidBrush blueBrush = new SolidBrush(Color.Blue);
                    g.DrawString( distanceInMicrons.ToString(),textFont,blueBrush,25 + ex/zoomfactor,ey/zoomfactor - 15);
                    g.DrawString("microns",textFont,blueBrush,25 + ex/zoomfactor,ey/zoomfactor);    
                    whiteBrush.Dispose();
                    blueBrush.Dispose();
                    textFont.Dispose();
                }
            }
        }

        /// <summary>
        /// Full repaint of all four groups: unless o is -2 the picture is filled black, then every
        /// item in view, or every item under simulation, gets its laser spots, its cut path and
        /// optionally its ID, and the DrawScale1 bar follows when scaleEnabled is set. Scale and
        /// origin follow the same rules as UpdateItem, while the view rectangle for the visibility
        /// test comes from the still image's fields or from GetStageCenterParameters. Always
        /// returns false.
        /// </summary>
        public bool DrawItems(Graphics g, object o, float zoomfactor, int picWidth, int picHeight)
        {
            // o must box an int: -1 selects the hardware scale, -2 does the same without the black
            // fill, and other values index the objective table.
            int objective = (int)o;
            
            if(api == null)
                return false;

            if(objective != -2)
            {
                SolidBrush eraserBrush = new SolidBrush(Color.Black);
                g.FillRectangle(eraserBrush, 0, 0, picWidth, picHeight);
            }
            else
            {
                //Here is the trick, this MUST BE NEGATIVE
                objective = -1;
            }

            float pixelmicrons = 0;
            float scalefactor = 0;
            if(staticImage == true)
            {
                scalefactor = imagescale;
                pixelmicrons = 1 / scalefactor;
            }
            else
            {
                if(objective == -1)
                    pixelmicrons = ((float)api.hardware.MicronToPixel(1));
                else
                    pixelmicrons = ((float)-1.0 * pixelmicron[objective]);

                scalefactor = 1.0F / pixelmicrons;
            }

            float dashCutLength = api.captureGroup.cutCaptureSettings.DashedCutLength;
            float dashSkipLength = api.captureGroup.cutCaptureSettings.DashedSkipLength;
            

            string errorstr;
            Color SpotColor = Color.Red;
            //////////////////////////////////////
            // Use picWidth/2,picWidth2 if not zoomed. if zoomed additional calculation required.
             
            float x,y,xm,ym,wm,hm;
            if (staticImage == true)
            {
                x = -imagex;
                y = -imagey;

                //Need to calculate x and y for image stage pos
                wm = boxx * imagescale;
                hm = boxy * imagescale;
                // boxx 800 at 0.5 microns per pixel gives a width of 400 microns and a centre at
                // imagex + 200.
                xm = imagex + (0.5f * wm);
                ym = imagey + (0.5f * hm); 
            }
            else
            {
                float dummyx, dummyy;
                // GetOffsets reads the stage from memory, and the result is negated into the
                // origin passed to GetLaserSpots and GetCuttingPoints.
                GetOffsets(picWidth, picHeight, out x, out y, out dummyx, out dummyy, objective, false);
                x = 0 - x;
                y = 0 - y;
                GetStageCenterParameters(picWidth, picHeight, out xm, out ym, out wm, out hm);
            }

            int i;
            Color capturedclr = Color.Empty;
            Color spotFillColor = Color.Empty;
            materialType sType = GetActiveSlidesType();			

            if(overlaypoints != null)
                overlaypoints.Clear();

            int tempPrv = 0;

            for(i = 0 ; i < 4 ; ++i)
            {
                ///////////////////////////////////////////////
                //  Take the Boundary(x,y) parameters into account, 
                // and if the item is not in view (and the simulation mode is off) then don't draw it
                api.captureGroup.GetLineColors(i, ref SpotColor, ref capturedclr);
                int totalItemsInGroup = api.captureGroup.NumberItems(i);

                // The ID labels use the annotation font and a brush in the group's boundary
                // colour, disposed after each group.
                Font f = api.image.ImageAnnotationFont;
                SolidBrush solidbrushb = new SolidBrush(SpotColor);
                DrawingItem temptemp;
                for(int ii = 0; ii < totalItemsInGroup; ii++)
                {
                    temptemp = api.captureGroup.GetDrawingItem(i, ii);
                    if(temptemp != null)
                    {
                        //This value is used to display the item ID
                        tempPrv = temptemp.ID;
                        if(temptemp.ItemIsVisible(xm, ym, wm, hm) || api.Simulate())
                        {
                            bool spotColorFill;
                            if(api.captureGroup.GetLaserSpots(i, ii, out overlaypoints, out errorstr,
                                pixelmicrons,
                                x, y))
                            {
                                spotColorFill = api.captureGroup.GetIRSpotFillColor(i, out spotFillColor);
                                DrawLaserSpots(g, overlaypoints, capturedclr, spotColorFill);
                            }

                            if(overlaypoints != null)
                                overlaypoints.Clear();
                            if (sType == materialType.FEP || sType == materialType.Teflon) 
                            {
                                bool retVal = false;
                                // Caps decide dashing only here: with CapsEnabled false an FEP or
                                // Teflon slide still gets a solid path.
                                if (_CapsEnabled)
                                {
                                    retVal = api.captureGroup.GetCuttingPoints(i, ii, dashCutLength, dashSkipLength, out overlaypoints, out errorstr,
                                        pixelmicrons,
                                        x, y,
                                        false);
                                }
                                else
                                {
                                    retVal = api.captureGroup.GetCuttingPoints(i, ii, 0, 0, out overlaypoints, out errorstr,
                                        pixelmicrons,
                                        x, y,
                                        false);
                                }
                                if (retVal == true)
                                {
                                    if (temptemp.Primitive.Type == drawingPrimitiveTypes.IR ||
                                        temptemp.Primitive.Type == drawingPrimitiveTypes.FirmwareUV ||
                                        temptemp.LCMOnlyItem)
                                        DrawCuttingPoints(g, overlaypoints, capturedclr, temptemp.Status);
                                    else
                                        DrawCuttingPoints(g, overlaypoints, SpotColor, temptemp.Status);
                                    //Here we draw the object number.
                                    if (drawItemNumber)
                                    {
                                        MicronPoint firstPoint = (MicronPoint)overlaypoints[0];
                                        // The ID sits a third of the font height left of the first
                                        // point and a full font height above it, transformed like
                                        // the path.
                                        g.DrawString(Convert.ToString(tempPrv), f, solidbrushb, firstPoint.X * scalex + startx - f.Height / 3, firstPoint.Y * scaley + starty - f.Height);
                                    }

                                }
                            }
                            else
                            {
                                if (api.captureGroup.GetCuttingPoints(i, ii, 0, 0,
                                    out overlaypoints,
                                    out errorstr, 
                                    pixelmicrons,
                                    x, y, 
                                    false) == true)
                                {
                                    if (temptemp.Primitive.Type == drawingPrimitiveTypes.IR ||
                                        temptemp.Primitive.Type == drawingPrimitiveTypes.FirmwareUV ||
                                        temptemp.LCMOnlyItem)
                                        DrawCuttingPoints(g, overlaypoints, capturedclr, temptemp.Status);
                                    else
                                        DrawCuttingPoints(g, overlaypoints, SpotColor, temptemp.Status);
                                    //Here we draw the object number.
                                    if (drawItemNumber)
                                    {
                                        MicronPoint firstPoint = (MicronPoint)overlaypoints[0];
                                        g.DrawString(Convert.ToString(tempPrv), f, solidbrushb, firstPoint.X * scalex + startx - f.Height / 3, firstPoint.Y * scaley + starty - f.Height);
                                    }
                                }
                            }
                            overlaypoints.Clear();
                        }
                    }
                }
                solidbrushb.Dispose();
            }

            if(scaleEnabled == true)
                DrawScale1(g, System.Drawing.Color.Red);

            return false;
        }

        /// <summary>
        /// Draws all four groups onto a still image without filling the background: scalefactor is
        /// microns per pixel, siX/siY the micron origin, and an item is drawn when ItemIsInArea
        /// accepts the four si values or under simulation. Dashing follows the material without the
        /// CapsEnabled check, and the scale bar needs both api.GetDrawScale() and drawScaleBar.
        /// Always returns false.
        /// </summary>
        public bool DrawItemsOnStatic(Graphics g, float scalefactor, float siX, float siY, float siW, float siH)
        {
            if(api == null)
                return false;

            string errorstr;

            // Pixels per micron for the spot and path queries, with the origin negated as in
            // DrawItems.
            float pixelmicrons = 1 / scalefactor;
            float x = -siX;
            float y = -siY;

            
            materialType sType = GetActiveSlidesType();

            float dashCutLength = api.captureGroup.cutCaptureSettings.DashedCutLength;
            float dashSkipLength = api.captureGroup.cutCaptureSettings.DashedSkipLength;

            if(overlaypoints != null)
                overlaypoints.Clear();

            Color SpotColor = Color.Red;
            Color capturedclr = Color.Empty;

            int i, j;
            int totalItemsInGroup;
            bool spotColorFill;
            Color spotFillColor = Color.Empty;
            Font f;
            SolidBrush solidbrushb;
            int index;
            DrawingItem ditem;
            int tempPrv;

            for(i = 0 ; i < 4 ; ++i)
            {
                api.captureGroup.GetLineColors(i, ref SpotColor, ref capturedclr);
                totalItemsInGroup = api.captureGroup.NumberItems(i);

                j = 0;
                f = api.image.ImageAnnotationFont;
                solidbrushb = new SolidBrush(SpotColor);
                // index advances over slots while j counts found items, so null slots are skipped
                // until totalItemsInGroup items are seen: two items at indices 1 and 2 with a null
                // at 0 make the loop read 0, 1 and 2.
                for(index = 0; j < totalItemsInGroup; index++)
                {
                    ditem = api.captureGroup.GetDrawingItem(i, index);
                    if(ditem != null)
                    {
                        j++;

                        //This value is used to display the item ID
                        tempPrv = ditem.ID;
                        if(ditem.ItemIsInArea(siX, siY, siW, siH) || api.Simulate())
                        {

                            if(api.captureGroup.GetLaserSpots( i, index, out overlaypoints, out errorstr,
                                pixelmicrons,
                                x, y))
                            {
                                spotColorFill = api.captureGroup.GetIRSpotFillColor(i, out spotFillColor);
                                DrawLaserSpots(g, overlaypoints, capturedclr, spotColorFill);
                            }

                            if(overlaypoints != null)
                                overlaypoints.Clear();
                            if (sType == materialType.FEP || sType == materialType.Teflon) 
                            {
                                if(api.captureGroup.GetCuttingPoints(i, index, dashCutLength, dashSkipLength, 
                                    out overlaypoints, out errorstr,
                                    pixelmicrons,
                                    x, y, 
                                    false) == true)
                                {
                                    if( ditem.Primitive.Type == drawingPrimitiveTypes.IR ||
                                        ditem.Primitive.Type == drawingPrimitiveTypes.FirmwareUV ||
                                        ditem.LCMOnlyItem)
                                        DrawCuttingPoints(g,overlaypoints,capturedclr,ditem.Status);
                                    else
                                        DrawCuttingPoints(g,overlaypoints,SpotColor,ditem.Status);

                                    //Here we draw the object number.
                                    if(drawItemNumber)
                                    {
                                        MicronPoint firstPoint = (MicronPoint)overlaypoints[0];
                                        g.DrawString(Convert.ToString(tempPrv),f, 
                                            solidbrushb, firstPoint.X * scalex + startx - f.Height/3, 
                                            firstPoint.Y * scaley + starty - f.Height);
                                    }
                                }
                            }
                            else
                            {
                                if(api.captureGroup.GetCuttingPoints(i, index, 0, 0,
                                    out overlaypoints, 
                                    out errorstr,
                                    pixelmicrons,
                                    x, y, 
                                    false) == true)
                                {
                                    if( ditem.Primitive.Type == drawingPrimitiveTypes.IR ||
                                        ditem.Primitive.Type == drawingPrimitiveTypes.FirmwareUV ||
                                        ditem.LCMOnlyItem)
                                        DrawCuttingPoints(g,overlaypoints,capturedclr,ditem.Status);
                                    else
                                        DrawCuttingPoints(g,overlaypoints,SpotColor,ditem.Status);

                                    //Here we draw the object number.
                                    if(drawItemNumber)
                                    {
                                        MicronPoint firstPoint = (MicronPoint)overlaypoints[0];
                                        g.DrawString(Convert.ToString(tempPrv),f,solidbrushb,firstPoint.X*scalex + startx - f.Height/3, firstPoint.Y*scaley + starty - f.Height);
                                    }
                                }
                            }
                            overlaypoints.Clear();
                        }
                    }

                }
                solidbrushb.Dispose();
            }


            if(api.GetDrawScale() && _drawScaleBar)
                DrawScale1(g, System.Drawing.Color.Red);

            return false;
        }

        /// <summary>
        /// Redraws every visible item in all four groups without spots, fetching the origin only
        /// for the first drawn item. Always returns true.
        /// </summary>
        public bool UpdateHighlightedItem(Graphics g, int captureGroupIndex, int itemIndex, float zoomfactor, 
            int picWidth, int picHeight)
        {
            float curx,cury,picWidthM,picHeightM;
            GetStageCenterParameters(picWidth, picHeight, out curx, out cury, out picWidthM, out picHeightM);

            di = null;
            bool getOffsets = true;
            for(int i = 0 ; i < 4 ; ++i)
            {
                for(int j = 0 ; j < api.captureGroup.NumberItems(i) ; j++)
                {
                    di = api.captureGroup.GetDrawingItem(i, j);
                    if(di != null)
                    {
                        if(di.ItemIsVisible(curx, cury, picWidthM, picHeightM) || api.Simulate())
                        {
                            UpdateItem(g,-1,di,j, i, false, zoomfactor, 
                                picWidth, picHeight, getOffsets);
                            getOffsets = false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Redraws only the items GetSelectedDrawingItemIndexes lists in each of the four groups,
        /// when visible or simulating; the origin is fetched for the first drawn item only. Always
        /// returns true.
        /// </summary>
        public bool UpdateSelectedItems(Graphics g, bool drawSpots, float zoomfactor, int picWidth, int picHeight)
        {
            int activeGroup;
            int totalItems;

            di = null;
            int[] items = null;
            float curx,cury,picWidthM,picHeightM;
            GetStageCenterParameters(picWidth, picHeight, out curx, out cury, out picWidthM, out picHeightM);

            bool getOffsets = true;
            for(activeGroup = 0 ; activeGroup < 4 ;activeGroup++)
            {
                totalItems = api.captureGroup.GetSelectedDrawingItemIndexes(activeGroup, out items);
                for(int i = 0 ; i < totalItems ; ++i)
                {
                    di = api.captureGroup.GetDrawingItem(activeGroup,items[i]);
                    if(di != null)
                    {
                        if(di.ItemIsVisible(curx, cury, picWidthM, picHeightM) || api.Simulate())
                        {
                            UpdateItem(g,-1,di,items[i], activeGroup, drawSpots, zoomfactor, 
                                picWidth, picHeight, getOffsets);
                            getOffsets = false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Handles a click selection. Without Ctrl, a click on an already selected item returns at
        /// once, leaving the selection as it is; otherwise every item in all four groups is
        /// recoloured with its group's boundary colour and redrawn. Then, when both indices are
        /// non-negative, the item is selected, or toggled with Ctrl, and DrawItems repaints
        /// everything; with a negative index only the recolouring pass runs.
        /// </summary>
        public void DeselectAndSelectItems(Graphics g, int activeGroup, int itemIndex, float zoomfactor, int picWidth, int picHeight, bool ctrlKeyDown)
        {
            di = null;

            Color SpotColor;
            Color capturedclr;
            SpotColor  = Color.Empty;
            capturedclr = Color.Empty;
            int totalItemsInGroup;

            if(ctrlKeyDown == false)
            {
                di = api.captureGroup.GetDrawingItem(activeGroup, itemIndex);
                if( di != null && di.Status == drawingItemStatus.selected )
                    return;

                //Deselects all items
                bool getOffsets = true;
                for(int i = 0 ; i < 4 ; ++i)
                {
                    // SpotColor receives the boundary colour that DeselectAndUpdateItem applies to
                    // the group's items.
                    api.captureGroup.GetLineColors(i, ref SpotColor, ref capturedclr);
                    totalItemsInGroup = api.captureGroup.NumberItems(i);
                    for(int j = 0 ; j< totalItemsInGroup; j++)	
                    {
                        // After the first call returning true, later items reuse the cached
                        // origin.
                        bool retval = DeselectAndUpdateItem(g,i,j,SpotColor, zoomfactor, picWidth, picHeight, getOffsets);
                        if(retval)
                            if(getOffsets)
                                getOffsets = false;
                    }
                }
            }		 

            if(activeGroup >= 0 && itemIndex >= 0)
            {
                if(ctrlKeyDown)
                {   
                    //Find the item and toggle its selection.
                    di = null;
                    di = api.captureGroup.GetDrawingItem(activeGroup, itemIndex);
                    if(di != null)
                    {
                        api.captureGroup.GetLineColors(activeGroup, ref SpotColor, ref capturedclr);
                        if(di.Status == drawingItemStatus.selected)
                            DeselectAndUpdateItem(g, activeGroup, itemIndex,SpotColor, zoomfactor, picWidth, picHeight, true);
                        else
                            api.SelectItemsInGroup(activeGroup, itemIndex);
                    }
                }
                else
                    api.SelectItemsInGroup(activeGroup, itemIndex);
                DrawItems(g, -1, zoomfactor, picWidth, picHeight); // -1 uses micronpixel for objective
            }
        }

        /// <summary>
        /// Starts a gesture: converts the click to microns, opens a new item for the contour and
        /// cutting-point tools or prepares the eraser, then records startPoint, lastPoint and
        /// lastButton and sets drawingInProcess and moveObjMouseDown. offsetx/offsety keep the
        /// origin used here, and ProcessMouseMove relies on it without recomputing.
        /// </summary>
        public void ProcessMouseDown(Graphics g, int px, int py, int pbutton, drawingTool _drawTool, float zoomfactor, 
            int picWidth, int picHeight)
        {

            // Cached for ProcessMouseMove's colour choice.
            currentSlideType = GetActiveSlidesType();

            float pixelmicrons;
            float scalefactor;
            float uoffx, uoffy;
            if(staticImage)
            {
                scalefactor  = imagescale;
                // An imagescale of 0 falls back to 1 pixel per micron instead of a division by
                // zero.
                pixelmicrons = ( scalefactor == 0 ? 1 : 1 / scalefactor );

                offsetx = imagex;
                offsety = imagey;
            }
            else
            {
                pixelmicrons = ( (float)api.hardware.MicronToPixel(1) * zoomfactor );
                scalefactor  = ( pixelmicrons == 0 ? 1 : 1 / pixelmicrons );

                // The live view reads the real stage position; a click 100 pixels right at 2
                // pixels per micron with origin 840 maps to 890 microns.
                GetOffsets(picWidth, picHeight, out offsetx, out offsety, out uoffx, out uoffy, -1, true);
            }

            float x = px * scalefactor + offsetx;
            float y = py * scalefactor + offsety;
            PointF apx = new PointF(x, y);

            di = null;

            lastPoint.X = px;
            lastPoint.Y = py;
            if(_drawTool != drawingTool.dtNone && api != null)
            {
                if( _drawTool == drawingTool.dtContour ) 
                {
                    try
                    {
                        // The item starts as a single point, apx as both corners, and its index is
                        // kept for the move and up handlers; a failure is shown in a message box
                        // and leaves drawingItemIndex at its previous value.
                        drawingItemIndex = api.captureGroup.AddDrawingItem(drawingPrimitiveTypes.Polygon, apx, apx, scalefactor, api.LcmOnly);
                    }
                    catch( Exception exc )
                    {					
                        string errorstr = api.GetMessage(msgID.MSG_RUNTIME_ERROR);
                        MessageBox.Show(string.Format(errorstr,"DrawingItemGraphics[PMD]",exc.Message));
                    }
                }
                else if( _drawTool == drawingTool.dtCuttingPoints ) 
                {
                    try
                    {
                        // Cutting-point strokes create a FirmwareUV item with the last argument
                        // true, where contours pass api.LcmOnly.
                        drawingItemIndex = api.captureGroup.AddDrawingItem(drawingPrimitiveTypes.FirmwareUV, apx, apx, scalefactor,true);
                    }
                    catch( Exception exc )
                    {
                        string errorstr = api.GetMessage(msgID.MSG_RUNTIME_ERROR);
                        MessageBox.Show(string.Format(errorstr,"DrawingItemGraphics[PMD]",exc.Message));
                    }
                }
                else if( _drawTool == drawingTool.dtEraser )
                {
                    GetEraserParameters(picWidth, picHeight, zoomfactor);
                    // The first mark draws the cursor and records hits under it; lastPoint is then
                    // reset to startPoint below.
                    ErasePoints(g,px,py,zoomfactor,true);
                }
            }   

            //Beginning of every command. Getting ready
            drawingInProcess = true;
            startPoint.X      = px;
            startPoint.Y      = py;
            lastButton        = pbutton;
            // lastPoint restarts at the click for every tool.
            lastPoint         = startPoint;
            moveObjMouseDown  = true;
        }

        /// <summary>
        /// Continues a gesture while drawingInProcess is true. Contour and cutting-point tools draw
        /// the new segment and append the point in microns; ellipse and rectangle tools repaint the
        /// rubber band, the previous shape in black and the new one in white; the eraser marks
        /// under the cursor; the cursor tool previews dragged selected items at most every 0.2
        /// seconds. Micron positions use offsetx/offsety as last set, normally by ProcessMouseDown.
        /// </summary>
        public void ProcessMouseMove(Graphics g, int px, int py, int pbutton, 
            bool ctrlKeyDown, drawingTool _drawTool, float zoomfactor, int picWidth, int picHeight)
        {
            float pixelmicrons;
            float scalefactor;
            if(staticImage)
            {
                scalefactor  = imagescale;
                pixelmicrons = ( scalefactor == 0 ? 1 : 1 / scalefactor );
            }
            else
            {
                pixelmicrons = ( (float)api.hardware.MicronToPixel(1) * zoomfactor );
                scalefactor  = ( pixelmicrons == 0 ? 1 : 1 / pixelmicrons );
            }

            Point  endpt = new Point(px, py);
            // Uses the origin left in the fields with a scale recomputed here.
            PointF epx   = new PointF(endpt.X*scalefactor   +offsetx  , endpt.Y*scalefactor   +offsety  );

            // These describe the previous rubber band, from startPoint to lastPoint, before endpt
            // replaces lastPoint.
            int deltax = lastPoint.X - startPoint.X;      // diff les deux les point pour recrer un rectangle
            int deltay  = lastPoint.Y - startPoint.Y;
            int activeGroup = api.captureGroup.GetActiveCaptureGroup();

            ///////////////////////////////////////////
            if( _drawTool == drawingTool.dtContour || _drawTool == drawingTool.dtCuttingPoints )
            {
                if(drawingInProcess)
                {
                    Color boundaryColor = Color.Red; 
                    Color borderColor   = Color.Red;

                    if( api != null )
                    {
                        // The stroke takes the border colour for cutting points, LCM-only mode or
                        // an LCM slide, and the boundary colour otherwise.
                        api.captureGroup.GetLineColors(activeGroup, ref boundaryColor, ref borderColor);

                        // Do not need to foresee cutting points, we assume that they are there as normal items
                        if(_drawTool == drawingTool.dtCuttingPoints || api.LcmOnly || currentSlideType == materialType.LCM)
                            boundaryColor = borderColor;


                        Pen pmyPen = new Pen(boundaryColor);
                        ////////////////////Draw ///////////
                        g.DrawLine(pmyPen,(int)(lastPoint.X/zoomfactor),
                            (int)(lastPoint.Y/zoomfactor),
                            (int)(endpt.X/zoomfactor),
                            (int)(endpt.Y/zoomfactor));
                    }

                    lastPoint = endpt;

                    if(api == null)
                        return;

                    // One point is added per move event, so a stroke's point count follows mouse
                    // events rather than distance; ProcessMouseUp deletes strokes with fewer than
                    // 5 points.
                    api.captureGroup.AddDrawingPoint(drawingItemIndex, epx);
                }
            }
            ////////////////////////////////////////////////////////////////////////////
            if ( _drawTool == drawingTool.dtEllipse || _drawTool == drawingTool.dtRectangle )
            {
                if (drawingInProcess)
                {
                    Rectangle rect = new Rectangle(startPoint.X, startPoint.Y, deltax, deltay);
                    if (_drawTool == drawingTool.dtRectangle)
                    {
                        DrawDottedRectangle(g, Color.Black, (int)(startPoint.X / zoomfactor), (int)(startPoint.Y / zoomfactor), (int)((startPoint.X + deltax) / zoomfactor), (int)((startPoint.Y + deltay) / zoomfactor));
                    }

                    //Draw a black item behind where we've drawn white
                    Pen pmyPenb = new Pen(Color.Black);
                    if (_drawTool == drawingTool.dtEllipse)
                    {
                        // Keeps the ellipse circular: the smaller delta takes the larger's
                        // magnitude with its own sign, 0 counting as negative, so deltax 30 with
                        // deltay -10 or 0 gives deltay -30.
                        if (Math.Abs(deltax) > Math.Abs(deltay))
                            deltay = (deltay > 0 ? 1 : -1) * Math.Abs(deltax);

                        else
                            deltax = (deltax > 0 ? 1 : -1) * Math.Abs(deltay);

                        g.DrawEllipse(pmyPenb, (int)(startPoint.X / zoomfactor), (int)(startPoint.Y / zoomfactor), (int)(deltax / zoomfactor), (int)(deltay / zoomfactor));
                    }

                    //Draw a white item, in general
                    deltax = endpt.X - startPoint.X;
                    deltay = endpt.Y - startPoint.Y;

                    Color penColorA = Color.White;


                    Pen pmyPen = new Pen(penColorA);
                    if (_drawTool == drawingTool.dtEllipse)
                    {
                        if (Math.Abs(deltax) > Math.Abs(deltay))
                            deltay = (deltay > 0 ? 1 : -1) * Math.Abs(deltax);

                        else
                            deltax = (deltax > 0 ? 1 : -1) * Math.Abs(deltay);

                        g.DrawEllipse(pmyPen, (int)(startPoint.X / zoomfactor), (int)(startPoint.Y / zoomfactor), (int)(deltax / zoomfactor), (int)(deltay / zoomfactor));

                    }
                    else
                    {
                        DrawDottedRectangle(g, Color.White, (int)(startPoint.X / zoomfactor), (int)(startPoint.Y / zoomfactor), (int)((startPoint.X + deltax) / zoomfactor), (int)((startPoint.Y + deltay) / zoomfactor));
                    }

                    lastPoint = endpt;
                }
            }

            ////////////////////////////////////////////////////////////////////////////
            else if( _drawTool == drawingTool.dtEraser )
            {
                if(drawingInProcess)
                {
                    ErasePoints(g,px,py,zoomfactor,false);
                }
            }
            else if(_drawTool == drawingTool.dtCursor)
            {
                if(drawingInProcess)
                {
                    if(ctrlKeyDown)
                        return;

                    // Only the left button drags; the timer limits DrawMoveObjects calls, and the
                    // last offsets are passed back as the old ones to black out the previous
                    // preview.
                    if(pbutton == ((int)System.Windows.Forms.MouseButtons.Left))
                    {
                        if(moveTimerStarted == false)
                        {
                            moveTimerStarted = true;
                            moveTimer.Start();
                        }

                        double elapsed = moveTimer.GetElapsedTime();
                        if(elapsed > 0.2) //200 ms
                        {
                            // Offsets are the drag distance divided by zoom and truncated: 45
                            // pixels at zoom 2 gives 22.
                            DrawMoveObjects(g, Color.White, 
                                (int)((px - startPoint.X) / zoomfactor),
                                (int)((py - startPoint.Y) / zoomfactor),
                                (int)lastMoveOffsetx, 
                                (int)lastMoveOffsety,
                                zoomfactor, 
                                picWidth, picHeight);

                            moveTimer.Start();
                        }
                        lastPoint.X = px;
                        lastPoint.Y = py;		
                    }
                }
            }
        }

        /// <summary>
        /// Commits the gesture for the active tool: the ellipse creates a UV item with spots, the
        /// rectangle selects enclosed items, contour and cutting-point strokes are finished or
        /// discarded, the laser adds a spot, the eraser applies its hits, the ruler prints its
        /// length and the cursor tool shifts selected items. It refreshes the static-image overlay
        /// when something changed, then clears di and drawingInProcess.
        /// </summary>
        public void ProcessMouseUp(Graphics g, int px, int py, bool ctrlKeyDown, drawingTool _drawTool, float zoomfactor, 
            int picWidth, int picHeight)
        {
            moveObjMouseDown = false;

            int objective;
            int deltax;
            int deltay;
            string errorstr;

            ArrayList pointcodes;
            bool needsUpdate = false;
            
            // objective is reused to hold the finished stroke's item ID for the label drawn at the
            // end.
            objective = 0;
            bool snapped = false;
            bool ctrlClick = false;

            float pixelmicrons;
            float scalefactor;
            float uoffx, uoffy;
            if(staticImage)
            {
                scalefactor  = imagescale;
                pixelmicrons = ( scalefactor == 0 ? 1 : 1 / scalefactor );
                offsetx = imagex;
                offsety = imagey;
            }
            else
            {
                pixelmicrons = ( (float)api.hardware.MicronToPixel(1) * zoomfactor );
                scalefactor  = ( pixelmicrons == 0 ? 1 : 1 / pixelmicrons );
                // The origin here comes from the memory copy of the stage position, not the real
                // read used at mouse down.
                GetOffsets(picWidth, picHeight, out offsetx, out offsety, out uoffx, out uoffy, -1, false);
            }	

            // The uncorrected origin is kept for pixel-to-micron conversion, while offsetx/offsety
            // become its negation for the spot and path queries below.
            float xoffCorrect = offsetx;
            float yoffCorrect = offsety;

            offsetx = 0 - offsetx;
            offsety = 0 - offsety;

            Point endpt = new Point(px, py);
            PointF spx   = new PointF(startPoint.X*scalefactor+xoffCorrect, startPoint.Y*scalefactor+yoffCorrect);
            PointF epx   = new PointF(endpt.X  *scalefactor+xoffCorrect, endpt.Y  *scalefactor+yoffCorrect);

            materialType sType = GetActiveSlidesType();

            int activeGroup = api.captureGroup.GetActiveCaptureGroup();
            // diff les deux les point pour recrer un rectangle
            deltax = endpt.X - startPoint.X;
            deltay = endpt.Y - startPoint.Y;

            if(_drawTool == drawingTool.dtEllipse && drawingInProcess)
            {
                // Squares the drag like ProcessMouseMove and moves the end point with it: start
                // (100,100) and end (130,110) give an end of (130,130).
                if( Math.Abs(deltax) < Math.Abs(deltay) )
                {
                    deltax = ( deltax > 0 ? 1 : -1 ) * Math.Abs(deltay);
                    endpt.X = startPoint.X + deltax;
                }
                else
                {				 
                    deltay = ( deltay > 0 ? 1 : -1 ) * Math.Abs(deltax);
                    endpt.Y = startPoint.Y + deltay;
                }
                epx.X = endpt.X  *scalefactor+xoffCorrect;
                epx.Y = endpt.Y  *scalefactor+yoffCorrect;

                // A custom circle is centred on the mouse-down point with diameter
                // customCircleDiam microns: 20 microns at 2 mouse pixels per micron gives deltas
                // of 40 and moves startPoint back 20 pixels on each axis.
                if(useCustomCircle == true)
                {
                    spx.X = spx.X - (0.5f * customCircleDiam);
                    spx.Y = spx.Y - (0.5f * customCircleDiam);

                    epx.X = spx.X + customCircleDiam;
                    epx.Y = spx.Y + customCircleDiam;

                    deltax = deltay = (int)(customCircleDiam * pixelmicrons);
            
                    startPoint.X = startPoint.X - (int)(0.5f * deltax);
                    startPoint.Y = startPoint.Y - (int)(0.5f * deltay);

                    endpt.X = startPoint.X + deltax;
                    endpt.Y = startPoint.Y + deltay;

                }

                Color penColor          = Color.Red;
                Color boundaryColor     = Color.Red; 
                Color borderColor     = Color.Red;

                api.captureGroup.GetLineColors(activeGroup, ref boundaryColor, ref borderColor);

                Pen pmyPen = new Pen(boundaryColor);

                if(api != null)
                {
                    try
                    {					
                        // A drag of 5 pixels or less in y creates nothing, though DrawItems still
                        // repaints below.
                        if(deltay > 5 || deltay < -5)
                        {
                            // The outline is drawn at once only on an LCM slide; DrawItems
                            // repaints everything afterwards in any case.
                            if(sType == materialType.LCM)
                                g.DrawEllipse(pmyPen,
                                    (int)(startPoint.X/zoomfactor),
                                    (int)(startPoint.Y/zoomfactor),
                                    (int)(deltax/zoomfactor),
                                    (int)(deltay/zoomfactor));

                            // The LCM-only flag is set by api.LcmOnly or an LCM slide.
                            int index = api.captureGroup.AddDrawingItem(drawingPrimitiveTypes.UVItem, spx, epx, scalefactor, api.LcmOnly || sType == materialType.LCM);

                            // FEP or Teflon without LCM-only gets tacking spots with 1.0 passed;
                            // anything else is filled with laser spots at the current scale.
                            if((sType == materialType.FEP || sType == materialType.Teflon) && api.LcmOnly == false)
                            {
                                api.captureGroup.AddTackingSpots(index, 1.0f);
                            }
                            else
                            {
                                api.captureGroup.FillLaserSpotsInItem(index, scalefactor); 
                            }

                            api.captureGroup.CalcCaptureArea(activeGroup, index);
                            api.captureGroup.CalcCutArea(activeGroup, index);
                        }
                        DrawItems(g, -1, zoomfactor, picWidth, picHeight);
                        api.Update();
                    }
                    catch( Exception exc )
                    {
                        string errorstring = api.GetMessage(msgID.MSG_RUNTIME_ERROR);
                        MessageBox.Show(string.Format(errorstring,"DrawingItemGraphics[PMU]",exc.Message));
                    }
                    needsUpdate = true;					
                }
            }
            else if(_drawTool == drawingTool.dtRectangle && drawingInProcess)
            {
                //Selects the items inside the rectangle
                Color c     = Color.Red; 
                int rectleftxpos;
                int recttopypos;
                if(startPoint.X < endpt.X)
                    rectleftxpos = startPoint.X;
                else
                    rectleftxpos = endpt.X;

                int rectwidth;
                int rectheight;
                if(startPoint.Y < endpt.Y)
                    recttopypos = startPoint.Y;
                else
                    recttopypos = endpt.Y;

                // rectwidth and rectheight receive the right and bottom edges, not sizes: start
                // (50,80) and end (10,20) give corners (10,20) and (50,80).
                if(startPoint.X < endpt.X)
                    rectwidth = endpt.X;
                else
                    rectwidth = startPoint.X;

                if(startPoint.Y < endpt.Y)
                    rectheight = endpt.Y;
                else
                    rectheight = startPoint.Y;

                startSelectionPoint.X = rectleftxpos;
                startSelectionPoint.Y = recttopypos;
                endSelectionPoint.X = rectwidth;
                endSelectionPoint.Y = rectheight;

                int[] items = null;
                // Corners are converted to microns with the same scale and origin as the item
                // points.
                float tempospx = startSelectionPoint.X * scalefactor + xoffCorrect;
                float tempospy = startSelectionPoint.Y * scalefactor + yoffCorrect;
                float tempoepx = endSelectionPoint.X * scalefactor + xoffCorrect;
                float tempoepy = endSelectionPoint.Y * scalefactor + yoffCorrect;
                int totalselected = 0;

                for(int i = 0 ; i < 4 ; ++i)		
                {
                    // Items inside are selected in addition to any current selection; nothing is
                    // deselected here.
                    totalselected = api.captureGroup.GetDrawingItemIndexesInRectangle(i, tempospx, tempospy, tempoepx, tempoepy, out items);
                    for(int j = 0 ; j < totalselected ; j++)
                        api.captureGroup.SelectItemsInGroup(i, items[j]);
                }

                DrawItems(g, -1, zoomfactor, picWidth, picHeight);
                api.UpdateSelectControl();
            }
            else if(_drawTool == drawingTool.dtContour && drawingInProcess)
            {
                if(api != null)
                {
                    // The release point becomes the stroke's last point before its length is
                    // judged.
                    api.captureGroup.AddDrawingPoint(drawingItemIndex, epx);

                    di = api.captureGroup.GetDrawingItem(drawingItemIndex);
                    float dashCutLength  = api.captureGroup.cutCaptureSettings.DashedCutLength;
                    float dashSkipLength = api.captureGroup.cutCaptureSettings.DashedSkipLength;

                    // Fewer than 5 points counts as no stroke: on the live view its path is
                    // overdrawn in black, then the item is deleted.
                    if(di.Primitive.NumberPoints < 5)
                    {
                        if(overlaypoints != null)
                            overlaypoints.Clear();
                        if(!staticImage)
                            if(api.captureGroup.GetCuttingPoints(activeGroup, drawingItemIndex, dashCutLength, dashSkipLength,
                                out overlaypoints, 
                                out errorstr,
                                pixelmicrons / zoomfactor,
                                offsetx, offsety,
                                false) == true)
                                DrawCuttingPoints(g,overlaypoints,Color.Black,di.Status);

                        api.captureGroup.DeleteItemsInGroup(activeGroup, drawingItemIndex);
                        api.UpdateSelectControl();
                    }
                    else
                    {
                        ctrlClick = true;
                        objective = (int)di.ID;

                        Color Color_SpotColor;
                        Color Color_CapturedColor;
                        Color_SpotColor = Color.Red;
                        Color_CapturedColor = Color.Red;
                        api.captureGroup.GetLineColors(activeGroup, ref Color_SpotColor, ref Color_CapturedColor);

                        int lastselectedindex = drawingItemIndex;
                        // SnapNearestDrawingItem may change drawingItemIndex; when it does, the
                        // item now indexed takes the LCM-only flag from api.LcmOnly or an LCM
                        // slide, and snapped later chooses between UpdateOverlay and drawing the
                        // ID.
                        snapped = api.captureGroup.SnapNearestDrawingItem(ref drawingItemIndex, scalefactor);
                        if(lastselectedindex != drawingItemIndex)
                        {
                            DrawingItem snappedItem = api.captureGroup.GetDrawingItem(drawingItemIndex);
                            snappedItem.LCMOnlyItem = api.LcmOnly || sType == materialType.LCM;
                        }
                        
                        // pixelmicrons includes zoom, so dividing by zoomfactor passes plain
                        // pixels per micron: 3 at zoom 1.5 gives 2.
                        api.captureGroup.ClosePrimitive(drawingItemIndex, pixelmicrons / zoomfactor);

                        Color spotFillColor;
                        // FEP or Teflon without LCM-only: a closed item gets tacking spots and its
                        // capture area, then the dashed path is drawn in the boundary colour and
                        // the cut area computed.
                        if ((sType == materialType.FEP || sType == materialType.Teflon) && api.LcmOnly == false) 
                        {
                            if(overlaypoints != null)
                                overlaypoints.Clear();

                            if(api.captureGroup.IsDrawingItemClosed(drawingItemIndex))
                            {
                                if(api.captureGroup.AddTackingSpots(drawingItemIndex, 1.0f))
                                {
                                    if(overlaypoints != null)
                                        overlaypoints.Clear();
                                    if(api.captureGroup.GetLaserSpots(drawingItemIndex,
                                        out overlaypoints, out errorstr,
                                        pixelmicrons / zoomfactor,
                                        offsetx, offsety))
                                    {
                                        bool ret = api.captureGroup.GetIRSpotFillColor(activeGroup, out spotFillColor);
                                        DrawLaserSpots(g, overlaypoints, Color_CapturedColor, ret);									
                                    }
                                }
                                api.captureGroup.CalcCaptureArea(activeGroup, drawingItemIndex);
                            }
                            
                            if(api.captureGroup.GetCuttingPoints(activeGroup, drawingItemIndex, dashCutLength, dashSkipLength,
                                out overlaypoints, 
                                out errorstr,
                                pixelmicrons / zoomfactor,
                                offsetx, offsety,
                                false) == true)
                            {
                                DrawCuttingPoints(g,overlaypoints,Color_SpotColor,di.Status);
                            }

                            api.captureGroup.CalcCutArea(activeGroup, drawingItemIndex);
                        }
                        else
                        {
                            // Otherwise the item held in di, fetched before snapping, is flagged
                            // LCM-only, filled with spots if closed, redrawn with spots, and its
                            // areas computed.
                            di.LCMOnlyItem = true;

                            if(api.captureGroup.IsDrawingItemClosed(drawingItemIndex))
                            {
                                if(api.captureGroup.FillLaserSpotsInItem(drawingItemIndex, scalefactor)) 
                                {
                                    if(overlaypoints != null)
                                        overlaypoints.Clear();
                                    if(api.captureGroup.GetLaserSpots(drawingItemIndex,
                                        out overlaypoints, 
                                        out errorstr,
                                        pixelmicrons / zoomfactor,
                                        offsetx, offsety))
                                    {
                                        bool ret = api.captureGroup.GetIRSpotFillColor(activeGroup, out spotFillColor);
                                        DrawLaserSpots(g, overlaypoints, Color_CapturedColor, ret);
                                    }
                                }
                                UpdateItem(g, -1, di, drawingItemIndex, activeGroup, true, zoomfactor, 
                                    picWidth, picHeight, true);
                                api.captureGroup.CalcCaptureArea(activeGroup, drawingItemIndex);
                            }

                            api.captureGroup.CalcCutArea(activeGroup, drawingItemIndex);
                        }

                        api.Update();
                        api.RefreshForm1Propertygrid(null);
                    }
                }
            }
            else if(_drawTool == drawingTool.dtCuttingPoints && drawingInProcess)
            {
                if(api != null)
                {
                    api.captureGroup.AddDrawingPoint(drawingItemIndex, epx);
                    di = api.captureGroup.GetDrawingItem(drawingItemIndex);
                    float dashCutLength = api.captureGroup.cutCaptureSettings.DashedCutLength;
                    float dashSkipLength = api.captureGroup.cutCaptureSettings.DashedSkipLength;

                    // Same 5-point rule as contours, though here the black overdraw also runs on a
                    // still image.
                    if(di.Primitive.NumberPoints < 5)
                    {
                        if(overlaypoints != null)
                            overlaypoints.Clear();
                        if(api.captureGroup.GetCuttingPoints(activeGroup, drawingItemIndex, dashCutLength, dashSkipLength,
                            out overlaypoints, 
                            out errorstr,
                            pixelmicrons / zoomfactor,
                            offsetx, offsety, false) == true)
                            DrawCuttingPoints(g,overlaypoints,Color.Black,di.Status);
                        api.captureGroup.DeleteItemsInGroup(activeGroup, drawingItemIndex);
                        api.UpdateSelectControl();
                    }
                    else
                    {
                        ctrlClick = true;
                        objective = di.ID;

                        Color Color_SpotColor;
                        Color Color_CapturedColor;
                        Color_SpotColor = Color.Red;
                        Color_CapturedColor = Color.Red;
                        api.captureGroup.GetLineColors(activeGroup, ref Color_SpotColor, ref Color_CapturedColor);
                        // Cutting-point strokes are filled with spots without snapping, closing or
                        // a closure test.
                        if(api.captureGroup.FillLaserSpotsInItem(drawingItemIndex, scalefactor)) 
                        {
                                if(overlaypoints != null)
                                    overlaypoints.Clear();
                                if(api.captureGroup.GetLaserSpots(drawingItemIndex,
                                    out overlaypoints,
                                    out errorstr,
                                    pixelmicrons / zoomfactor,
                                    offsetx, offsety))
                                {
                                    Color spotFillColor;
                                    bool ret = api.captureGroup.GetIRSpotFillColor(activeGroup, out spotFillColor);
                                    DrawLaserSpots(g, overlaypoints, Color_CapturedColor, ret);
                                    
                                }
                         
                        }
                        UpdateItem(g, -1, di, drawingItemIndex, activeGroup, true, zoomfactor, 
                            picWidth, picHeight, true);
                        api.captureGroup.CalcCaptureArea(activeGroup, drawingItemIndex);
                        api.Update();
                    }

                }	
            }
            else if(_drawTool == drawingTool.dtLaser && drawingInProcess)
            {
                float sizeoflaserspot = 0;
                bool ret = false;
                Color boundaryColor32 = Color.Red;
                Color borderColor32 = Color.Red;
                Color spotFill32 = Color.Red;
                bool spotFillColor1 = api.captureGroup.GetIRSpotFillColor(activeGroup, out spotFill32);
                api.captureGroup.GetLineColors(activeGroup, ref boundaryColor32, ref borderColor32);

                bool found = false;
                int foundid    = -1;
                int foundindex = 0;

                di              = null;
                DrawingItem di2 = null;
                int i,j = 0;
                // Finds the first group with an item near the release point and recovers its index
                // j by reference; when no group has one, i ends at 4 and di stays null.
                for(i = 0 ; i < 4 ; ++i)
                {
                    di = api.captureGroup.FindDrawingItemNearPoint(i, epx);
                    if(di != null)
                    {
                        j = 0;
                        while(j < api.captureGroup.NumberItems(i))
                        {
                            di2 = api.captureGroup.GetDrawingItem(i, j);
                            if(di2 == di)
                                break;
                            j++;
                        }
                        break;
                    }
                }

                try
                {
                    // A closed item found there receives the spot with that group's spot size and
                    // colours, and both capture areas are recomputed.
                    if(di != null && api.captureGroup.IsDrawingItemClosed(i, j))
                    {
                        api.captureGroup.GetLineColors(i, ref boundaryColor32, ref borderColor32);
                        api.captureGroup.GetLaserSpotInfo(i, ref sizeoflaserspot, ref boundaryColor32, ref spotFill32, scalefactor);

                        spotFillColor1 = api.captureGroup.GetIRSpotFillColor(i, out spotFill32);
                        ret = di.AddLaserSpot(epx.X, epx.Y, sizeoflaserspot, sizeoflaserspot,
                            borderColor32, spotFill32,
                            api.captureGroup.cutCaptureSettings.IRPower, api.captureGroup.cutCaptureSettings.IRDuration,
                            api.captureGroup.cutCaptureSettings.FirmwareUVPowerScale, false);

                        di.CalcCaptureArea();
                        api.captureGroup.CalcCaptureArea(i);
                    }
                    else
                    {
                        // Otherwise a new IR item is created in the active group as a square of
                        // IRSpotRadius around the point, e.g. radius 5 at (100,100) spans (95,95)
                        // to (105,105), holding one spot; its ID and index are kept for the label.
                        sizeoflaserspot = api.captureGroup.cutCaptureSettings.IRSpotRadius;
                        PointF tspxW = new PointF(epx.X - sizeoflaserspot, epx.Y - sizeoflaserspot);
                        PointF tepxW = new PointF(epx.X + sizeoflaserspot, epx.Y + sizeoflaserspot);
                        int tidx = api.captureGroup.AddDrawingItem(drawingPrimitiveTypes.IR, tspxW, tepxW, scalefactor,true);
                        di2 = api.captureGroup.GetDrawingItem(activeGroup, tidx);

                        ret = di2.AddLaserSpot(epx.X, epx.Y, sizeoflaserspot, sizeoflaserspot,
                            borderColor32, spotFill32,
                            api.captureGroup.cutCaptureSettings.IRPower, api.captureGroup.cutCaptureSettings.IRDuration,
                            api.captureGroup.cutCaptureSettings.FirmwareUVPowerScale, false);
                        
                        found = true;

                        //To be able to click it later...
                        foundid = di2.ID;
                        foundindex = tidx;

                        di2.CalcCaptureArea();
                        api.captureGroup.CalcCaptureArea(activeGroup);
                    }
                }
                catch(Exception exc)
                {
                    string errorstr1 = api.GetMessage(msgID.MSG_RUNTIME_ERROR);
                    MessageBox.Show(string.Format(errorstr1, "DrawingItemGraphics[PMD]", exc.Message));
                }

                if(ret == true)
                {
                    // Converted to mouse pixels here and to drawing pixels by the zoom division in
                    // the arguments below.
                    sizeoflaserspot = sizeoflaserspot * pixelmicrons;
                    DrawLaserSpot(g, (int)((px - sizeoflaserspot) / zoomfactor),
                        (int)((py - sizeoflaserspot) / zoomfactor),
                        (int)((2 * sizeoflaserspot) / zoomfactor),
                        (int)((2 * sizeoflaserspot) / zoomfactor), borderColor32, spotFillColor1);

                    if(drawItemNumber)
                    {
                        if(found)
                        {
                            //find the coordinates of its first point.
                            if(api.captureGroup.GetFirstCuttingPoint(activeGroup, foundindex, out pointcodes, out errorstr, pixelmicrons, offsetx, offsety) == true)
                            {
                                Font f = api.image.ImageAnnotationFont;
                                SolidBrush solidbrusha = new SolidBrush(boundaryColor32);
                                MicronPoint temp1 = (MicronPoint)pointcodes[0];
                                g.DrawString(Convert.ToString(foundid)
                                    , f, solidbrusha, (temp1.X * scalex + startx) / zoomfactor - f.Height / 3,
                                    (temp1.Y * scaley + starty) / zoomfactor - f.Height);
                            }
                            if(pointcodes != null)
                                pointcodes.Clear();
                        }
                    }

                    api.UpdateSelectControl();
                    needsUpdate = true;
                }
            }
            else if(_drawTool == drawingTool.dtEraser && drawingInProcess)
            {
                MarkErasedPoint(g, px, py, zoomfactor, Color.Black, true); 
                // Spots are erased before cutting points; both lists were built by MarkErasedPoint
                // during the drag.
                api.captureGroup.EraseLaserSpots(erasedSpots);
                api.captureGroup.EraseCuttingPoints(erasedPoints);

                //Set this to null so all points in the view become candidates
                //  for deletion again.
                objectInView = null;
                needsUpdate = true;
            }
            else if(_drawTool == drawingTool.dtRuler && drawingInProcess)
            {
                DrawRuler(g, px, py, true, false, picWidth, zoomfactor);
            }
            else if(_drawTool == drawingTool.dtCursor && drawingInProcess)
            {
                moveTimerStarted = false;
                if(ctrlKeyDown == false)
                {
                    int[] items = null;
                    int totalItems;
                    // The drag converts to microns with the scale: 40 pixels at 0.5 microns per
                    // pixel moves each selected item by 20.
                    float offx = (int)px - (int)startPoint.X;
                    float offy = (int)py - (int)startPoint.Y;

                    offx = (float)scalefactor * offx;
                    offy = (float)scalefactor * offy;
                    di = null;

                    bool needsPan = false;
                    for(int i = 0 ; i < 4 ; ++i)
                    {
                        totalItems = api.captureGroup.GetSelectedDrawingItemIndexes(i, out items); 
                        if(totalItems > 0)
                        {
                            for(int j = 0 ; j < totalItems ; j++)
                            {
                                di = api.captureGroup.GetDrawingItem(i, items[j]);
                                if(di != null)
                                {
                                    // A zero drag leaves items untouched and skips the repaint.
                                    if(offx != 0 || offy != 0)
                                    {
                                        di.AdjustPointsAndSpots(offx, offy);
                                        needsPan = true;
                                    }
                                }
                            }
                        }
                    }
                    if(needsPan == true)
                    {
                        DrawItems(g, -1, zoomfactor, picWidth, picHeight);
                    }
                }
            }

            if(ctrlClick == true)
            {
                // A snapped stroke gets a full overlay update; otherwise its ID is drawn at the
                // stroke's start point in the group's boundary colour.
                if(snapped)
                    api.UpdateOverlay();
                else
                {
                    Color pBoundaryColor = Color.Red; 
                    Color pBorderColor = Color.Red;
                    api.captureGroup.GetLineColors(activeGroup, ref pBoundaryColor, ref pBorderColor);
                    Font f = api.image.ImageAnnotationFont;
                    SolidBrush solidbrusha = new SolidBrush(pBoundaryColor);
                    g.DrawString(Convert.ToString(objective), f, solidbrusha, (int)startPoint.X/zoomfactor - f.Height/3, (int)startPoint.Y/zoomfactor - f.Height);
                }
            }
            // Finishing a contour or cutting-point stroke also counts as a change.
            needsUpdate |= ctrlClick;
            
            //Once something has been drawn, update the view
            if(needsUpdate)
            {
                api.UpdateOverlayOnStaticImages();
            }
            
            di = null;

            drawingInProcess = false;
        }

        /// <summary>
        /// Runs a context-menu operation at a pixel position, converted to microns with the still
        /// image's scale and origin, or with the zoom and origin from api.GetZoomFactor. Groups 0
        /// to 3 are tried in order; a group qualifies when it has an item near the point or any
        /// selection, and the first operation that sets retval ends the search. The lastPoint
        /// parameter hides the field of that name, and api.UpdateOverview runs whenever api is set.
        /// </summary>
        public void FindDrawingItemNearLastPoint(contextOperation op, Point lastPoint, drawingTool _drawTool)
        {
            float pixelmicrons;
            float scalefactor;
            float uoffx, uoffy;
            string errorstr;
            if(api != null)
            {
                if(staticImage)
                {
                    scalefactor  = imagescale;
                    pixelmicrons = 1 / scalefactor;
                    offsetx = imagex;
                    offsety = imagey;
                }
                else
                {
                    float czx;
                    float czw;
                    float czh;
                    // czx is the zoom; offsetx/offsety receive the origin directly and the last
                    // two outputs are discarded.
                    api.GetZoomFactor(out czx, out offsetx, out offsety, out czw, out czh);
                    pixelmicrons = ( (float)api.hardware.MicronToPixel(1) * czx );
                    scalefactor  = 1 / pixelmicrons;
                }

                float x = lastPoint.X * scalefactor + offsetx;
                float y = lastPoint.Y * scalefactor + offsety;
                PointF apx = new PointF(x, y);

                di    = null;
                DrawingItem temp = null;
                int ii = 0;
                bool retval = false;

                for(int i = 0 ; i < 4 ; ++i)
                {
                    di = api.captureGroup.FindDrawingItemNearPoint(i, apx);
                    int totalItemsSelected = api.captureGroup.TotalItemsSelected(i);

                    // With no item found, ii is -1: the group's selected items.
                    if(di != null || totalItemsSelected > 0)
                    {
                        temp = null;
                        ii = -1;
                        if(di != null)
                        {
                            // ii becomes the found item's index by reference comparison.
                            for(ii = 0; ii < api.captureGroup.NumberItems(i); ++ii)
                            {
                                temp = api.captureGroup.GetDrawingItem(i, ii);
                                if(temp == di)
                                    break;
                            }
                        }

                        switch(op)
                        {
                            case contextOperation.deleteLaserSpots:
                                // An IR item is deleted whole; other items lose all their spots.
                                if(di != null)
                                {
                                    if(di.Primitive.Type == drawingPrimitiveTypes.IR)
                                        api.DeleteItemsInGroup(i, ii);
                                    else
                                        di.RemoveAllLaserSpots();
                                    api.captureGroup.CalcCaptureArea(i);
                                    api.UpdateOverlay();
                                    api.RefreshForm1Propertygrid(null);
                                    retval = true;
                                }
                                break;
                            case contextOperation.deleteLaserSpot:
                                // The spot index comes from a search across the group; with an IR
                                // item the whole item is deleted instead.
                                int spotind = api.captureGroup.FindLaserSpotIndexNearPoint(i, apx);
                                if(spotind != -1 && di != null)
                                {
                                    if(di.Primitive.Type == drawingPrimitiveTypes.IR)
                                        api.DeleteItemsInGroup(i, ii);
                                    else
                                        di.RemoveLaserSpot(spotind);

                                    api.UpdateOverlay();
                                    api.RefreshForm1Propertygrid(null);
                                    retval = true;
                                }
                                break;
                            case contextOperation.togglelcmonly:
                                if(di != null)
                                {
                                    di.LCMOnlyItem = !di.LCMOnlyItem;
                                    if(di.LCMOnlyItem)
                                    {
                                        //Without laser spots (or only tacking spots), fill them in.
                                        if(di.TackingPoints || di.LaserSpots.Count == 0)
                                        {
                                            // Tacking spots are removed before the fill, and the
                                            // border colour serves as both colours.
                                            if(di.LaserSpots.Count > 0)
                                                di.RemoveAllLaserSpots();
                                            Color boundaryColor = Color.Empty;
                                            Color borderColor = Color.Empty;

                                            api.captureGroup.GetLineColors(i, ref boundaryColor, ref borderColor);
                                            di.FillInLaserSpots(api.captureGroup.cutCaptureSettings.IRSpotRadius,
                                                (float)api.captureGroup.cutCaptureSettings.IRSpotOuterRadius, borderColor,
                                                borderColor, api.captureGroup.cutCaptureSettings.IRPower,
                                                api.captureGroup.cutCaptureSettings.IRDuration,
                                                api.captureGroup.cutCaptureSettings.FirmwareUVPowerScale);

                                            di.CalcCaptureArea();
                                            api.captureGroup.CalcCaptureArea(i);
                                        }
                                    }

                                    api.UpdateOverlay();
                                    retval = true;
                                }
                                break;
                            case contextOperation.toggleitems:
                                api.UnselectItemsInGroup(i, ii);
                                retval = true;
                                break;

                            case contextOperation.selectitems:
                                api.SelectItemsInGroup(i, ii);
                                retval = true;
                                break;

                            case contextOperation.cutword:
                                api.SelectItemsInGroup(i, ii);// this ii could be -1;
                                if(di != null)
                                {
                                    // Bounds are widened to whole pixels before cutting, as
                                    // GetUpperAndLowerBounds computes them.
                                    GetUpperAndLowerBounds(di, 
                                        scalefactor, out x, out y, out uoffx, out uoffy);
                                    float spd = 0;
                                    spd = (float) api.captureGroup.cutCaptureSettings.UVCuttingSpeed;

                                    materialType sType = GetActiveSlidesType();
                                    // Without cap locations the cut is solid, as on an LCM slide.
                                    if(api.container.GetTotalCapLocations() == 0)
                                        sType = materialType.LCM;

                                    float dashCutLength = 
                                        sType == materialType.LCM ? 0 : api.captureGroup.cutCaptureSettings.DashedCutLength;
                                    float dashSkipLength = 
                                        sType == materialType.LCM ? 0 : api.captureGroup.cutCaptureSettings.DashedSkipLength;

                                    int pCount32 = 0;
                                    // A failed cut shows errorstr only when it is non-empty, and
                                    // retval is set either way.
                                    if(api.CutItems(i, x, y, uoffx, uoffy, 
                                        dashCutLength, 
                                        dashSkipLength, 
                                        (int)spd, api.captureGroup.cutCaptureSettings.FirmwareUVPowerScale, 
                                        pixelmicrons, offsetx, offsety,
                                        false, out pCount32, out errorstr) == false)
                                    {
                                        if(errorstr != "")
                                            MessageBox.Show(errorstr);
                                    }
                                    retval = true;
                                }
                                break;
                            case contextOperation.captureItems:
                                api.SelectItemsInGroup(i, ii); // this ii could be -1;
                                if(di != null)
                                {
                                    GetUpperAndLowerBounds(di, 
                                        scalefactor, out x, out y, out uoffx, out uoffy);
                                    int pCount32 = 0;
                                    if(api.CaptureItems(i, false, x, y, uoffx, uoffy, false, out pCount32, out errorstr) == false)
                                    {
                                        if(errorstr != "")
                                            MessageBox.Show(errorstr);
                                    }
                                    retval = true;
                                }
                                break;
                            case contextOperation.repositionnow:
                                // Repositioning acts only with the rectangle tool; otherwise
                                // retval stays false and the next group is tried.
                                if(_drawTool == drawingTool.dtRectangle)
                                {
                                    api.RelocateItemsInGroup(-1, -1);
                                    retval = true;
                                }
                                break;
                            case contextOperation.deleteitems:
                                api.SelectItemsInGroup(i, ii); // this ii could be -1;
                                // The count was read before SelectItemsInGroup: one selected item
                                // deletes (i, ii), several delete with -1, -1, and none deletes
                                // nothing, though the property grid is still refreshed.
                                if(totalItemsSelected > 0)
                                {
                                    if(totalItemsSelected == 1)
                                        api.DeleteItemsInGroup(i, ii);
                                    else if(totalItemsSelected > 1)
                                        api.DeleteItemsInGroup(-1, -1);
                                }

                                api.RefreshForm1Propertygrid(null);
                                retval = true;
                                break;


                            case contextOperation.pasteItems:
                                api.PasteItemsToGroup(-1, -1);

                                // SetCutCapturedStatusAllGrpsItems(-1, false) follows every paste.
                                api.captureGroup.SetCutCapturedStatusAllGrpsItems(-1, false);

                                retval = true;
                                break;



                        }
                        // Stops at the first group whose operation set retval.
                        if(retval)
                            break;
                    }

                }

                api.UpdateOverview();
            }
        }

        private void GetUpperAndLowerBounds(DrawingItem di, float scalefactor, out float upperx, out float uppery, out float lowerx, out float lowery)
        {
            float pixelmicrons = 1 / scalefactor;
            // Transpose the coordinates of the item so that it lines up on the mouse
            //  coordinate system, rounding the lower bounds down and the upper bounds up
            //  so the bounds are never set wrongly.
            // Then bring them back into the PictureBox coordinate system and set them for the caller.

            double num = di.Primitive.StartBoundary.X * pixelmicrons;
            // Relies on offsetx/offsety as set by FindDrawingItemNearLastPoint. With scalefactor
            // 0.5 and offsetx 100, a start of 110.3 gives 220.6 - 200 truncated to 20, back to
            // 110; an end of 120.2 gives 240.4, ceiling 241, then 41, back to 120.5. upperx/uppery
            // receive the start corner and lowerx/lowery the end corner.
            int ix1 = (int)(num - offsetx * pixelmicrons);

            num = di.Primitive.StartBoundary.Y * pixelmicrons;
            int iy1 = (int)(num - offsety * pixelmicrons);

            num = di.Primitive.EndBoundary.X * pixelmicrons;
            num = Math.Ceiling(num);
            int ix2 = (int)(num - offsetx * pixelmicrons);

            num = di.Primitive.EndBoundary.Y * pixelmicrons;
            num = Math.Ceiling(num);
            int iy2 = (int)(num - offsety * pixelmicrons);

            upperx = ix1 * scalefactor + offsetx;
            uppery = iy1 * scalefactor + offsety;

            lowerx = ix2 * scalefactor + offsetx;
            lowery = iy2 * scalefactor + offsety;
        }


        /// <summary>
        /// Keeps the host's api and loads the per-objective table from its stage settings file.
        /// </summary>
        public void SetAPI(P3api newapi)
        {
            // LoadPixelToMicronRatios needs api stored first, since it takes the settings file
            // name from it.
            api = newapi;
            LoadPixelToMicronRatios();
        }

        /// <summary>
        /// Lets the host set the point that MoveObjectToCaptureGroup converts and DrawRuler starts
        /// from.
        /// </summary>
        public void SetLastPoint(Point newpoint)
        {
            lastPoint = newpoint;
        }

    }

}
