// Working replacement of the host program's drawing-item model: an item of a capture group,
// its outline and its laser spots, kept in stage microns. Written from the calls that
// DIGraphics makes; not the host program's code.
using System;
using System.Collections;
using System.Drawing;

namespace DrawingItems
{
    public enum drawingItemStatus
    {
        normal,
        selected,
        highlighted
    }

    public enum drawingPrimitiveTypes
    {
        Polygon,
        FirmwareUV,
        IR,
        UVItem
    }

    /// <summary>
    /// A point of a cut path in pixels, with the laser state and its index in the outline.
    /// </summary>
    public class MicronPoint
    {
        public float X;
        public float Y;
        public bool LaserOn;
        public int pointsIndex;
    }

    public struct erasedPoint
    {
        public int group;
        public int item;
        public int id;
    }

    /// <summary>
    /// An outline (Points, in microns) with its bounds, or a laser spot (CenterPoint, Radius).
    /// </summary>
    public class DrawingPrimitive
    {
        public drawingPrimitiveTypes Type;
        public Color LineColor;
        public PointF StartBoundary;
        public PointF EndBoundary;
        public PointF CenterPoint;
        public float Radius;
        public int LaserSpotIndex;
        public ArrayList Points = new ArrayList();
        public bool Closed;

        public int NumberPoints
        {
            get
            {
                return Points.Count;
            }
        }

        public void AddPoint(PointF p)
        {
            Points.Add(p);
            StartBoundary = new PointF(Math.Min(StartBoundary.X, p.X), Math.Min(StartBoundary.Y, p.Y));
            EndBoundary = new PointF(Math.Max(EndBoundary.X, p.X), Math.Max(EndBoundary.Y, p.Y));
        }
    }

    public class DrawingItem
    {
        public int ID;
        public DrawingPrimitive Primitive = new DrawingPrimitive();
        public ArrayList LaserSpots = new ArrayList();
        public bool LCMOnlyItem;
        public drawingItemStatus Status;
        public bool TackingPoints;
        public bool Cut;
        public bool Captured;
        public float CaptureArea;
        public float CutArea;

        /// <summary>
        /// Whether the bounds meet the view of width by height centred at (centerx, centery).
        /// </summary>
        public bool ItemIsVisible(float centerx, float centery, float width, float height)
        {
            return ItemIsInArea(centerx - width / 2, centery - height / 2, width, height);
        }

        public bool ItemIsInArea(float x, float y, float width, float height)
        {
            return Primitive.StartBoundary.X <= x + width && Primitive.EndBoundary.X >= x &&
                Primitive.StartBoundary.Y <= y + height && Primitive.EndBoundary.Y >= y;
        }

        public void AdjustPointsAndSpots(float dx, float dy)
        {
            for(int i = 0; i < Primitive.Points.Count; i++)
            {
                PointF p = (PointF)Primitive.Points[i];
                Primitive.Points[i] = new PointF(p.X + dx, p.Y + dy);
            }
            Primitive.StartBoundary = new PointF(Primitive.StartBoundary.X + dx, Primitive.StartBoundary.Y + dy);
            Primitive.EndBoundary = new PointF(Primitive.EndBoundary.X + dx, Primitive.EndBoundary.Y + dy);
            foreach(DrawingPrimitive spot in LaserSpots)
                spot.CenterPoint = new PointF(spot.CenterPoint.X + dx, spot.CenterPoint.Y + dy);
        }

        public void RemoveAllLaserSpots()
        {
            LaserSpots.Clear();
            TackingPoints = false;
        }

        public void RemoveLaserSpot(int index)
        {
            if(index >= 0 && index < LaserSpots.Count)
                LaserSpots.RemoveAt(index);
        }

        public bool AddLaserSpot(float x, float y, float radius, float outerRadius, Color boundary, Color fill,
            float power, float duration, float scale, bool unused)
        {
            DrawingPrimitive spot = new DrawingPrimitive();
            spot.Type = drawingPrimitiveTypes.IR;
            spot.LineColor = boundary;
            spot.CenterPoint = new PointF(x, y);
            spot.Radius = radius;
            LaserSpots.Add(spot);
            return true;
        }

        /// <summary>
        /// Places spots on a square grid of step 2 × radius over the bounds, where the centre
        /// lies inside the outline. True when any spot was placed.
        /// </summary>
        public bool FillInLaserSpots(float radius, float outerRadius, Color boundary, Color fill,
            float power, float duration, float scale)
        {
            if(radius <= 0)
                return false;

            int before = LaserSpots.Count;
            for(float y = Primitive.StartBoundary.Y + radius; y < Primitive.EndBoundary.Y; y += 2 * radius)
            {
                for(float x = Primitive.StartBoundary.X + radius; x < Primitive.EndBoundary.X; x += 2 * radius)
                {
                    if(OutlineHolds(x, y))
                        AddLaserSpot(x, y, radius, outerRadius, boundary, fill, power, duration, scale, false);
                }
            }
            return LaserSpots.Count > before;
        }

        public void CalcCaptureArea()
        {
            CaptureArea = 0;
            foreach(DrawingPrimitive spot in LaserSpots)
                CaptureArea += (float)(Math.PI * spot.Radius * spot.Radius);
        }

        // Even-odd rule over the outline, taken as closed.
        bool OutlineHolds(float x, float y)
        {
            bool inside = false;
            ArrayList points = Primitive.Points;
            for(int i = 0, j = points.Count - 1; i < points.Count; j = i++)
            {
                PointF a = (PointF)points[i];
                PointF b = (PointF)points[j];
                if((a.Y > y) != (b.Y > y) && x < (b.X - a.X) * (y - a.Y) / (b.Y - a.Y) + a.X)
                    inside = !inside;
            }
            return inside;
        }
    }
}
