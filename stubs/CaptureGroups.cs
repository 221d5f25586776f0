// Working replacement of the host program's capture groups: four groups of drawing items in
// stage microns, their colours and laser settings, and the computations DIGraphics draws from
// (cut paths and spots in pixels, hits, selection, snapping, erasing, areas). Written from the
// calls that DIGraphics makes; not the host program's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using CommonTypesParms;

namespace DrawingItems
{
    public class CaptureGroups
    {
        public CutCaptureSettings cutCaptureSettings = new CutCaptureSettings();
        public Color HighlightColor = Color.Yellow;
        public float EraserSize = 20;
        public int ActiveGroup;
        public Color[] BoundaryColors = { Color.Red, Color.Lime, Color.Blue, Color.Magenta };
        public Color[] BorderColors = { Color.Orange, Color.Cyan, Color.Purple, Color.Pink };
        public bool[] FillSpots = { true, true, true, true };

        internal ArrayList[] groups = { new ArrayList(), new ArrayList(), new ArrayList(), new ArrayList() };
        int lastID;

        public int GetActiveCaptureGroup()
        {
            return ActiveGroup;
        }

        public void GetLineColors(int group, ref Color boundary, ref Color border)
        {
            boundary = BoundaryColors[group];
            border = BorderColors[group];
        }

        public bool GetIRSpotFillColor(int group, out Color fill)
        {
            fill = BorderColors[group];
            return FillSpots[group];
        }

        public int NumberItems(int group)
        {
            return groups[group].Count;
        }

        public DrawingItem GetDrawingItem(int group, int index)
        {
            if(group < 0 || group >= groups.Length || index < 0 || index >= groups[group].Count)
                return null;
            return (DrawingItem)groups[group][index];
        }

        public DrawingItem GetDrawingItem(int index)
        {
            return GetDrawingItem(ActiveGroup, index);
        }

        /// <summary>
        /// Adds an item to the end of the active group and returns its index. A UVItem gets the
        /// closed ellipse inscribed in the box of start and end; other items start with start.
        /// </summary>
        public int AddDrawingItem(drawingPrimitiveTypes type, PointF start, PointF end, float scalefactor, bool lcmOnly)
        {
            DrawingItem item = new DrawingItem();
            item.ID = ++lastID;
            item.LCMOnlyItem = lcmOnly;
            DrawingPrimitive p = item.Primitive;
            p.Type = type;
            p.LineColor = BoundaryColors[ActiveGroup];
            p.StartBoundary = new PointF(Math.Min(start.X, end.X), Math.Min(start.Y, end.Y));
            p.EndBoundary = new PointF(Math.Max(start.X, end.X), Math.Max(start.Y, end.Y));
            if(type == drawingPrimitiveTypes.UVItem)
            {
                float rx = (p.EndBoundary.X - p.StartBoundary.X) / 2;
                float ry = (p.EndBoundary.Y - p.StartBoundary.Y) / 2;
                for(int angle = 0; angle < 360; angle += 10)
                {
                    double a = angle * Math.PI / 180;
                    p.Points.Add(new PointF(p.StartBoundary.X + rx + rx * (float)Math.Cos(a),
                        p.StartBoundary.Y + ry + ry * (float)Math.Sin(a)));
                }
                p.Closed = true;
            }
            else
                p.Points.Add(start);

            groups[ActiveGroup].Add(item);
            return groups[ActiveGroup].Count - 1;
        }

        public void AddDrawingPoint(int index, PointF point)
        {
            GetDrawingItem(index).Primitive.AddPoint(point);
        }

        public void ClosePrimitive(int index, float pixelmicrons)
        {
            DrawingPrimitive p = GetDrawingItem(index).Primitive;
            if(p.NumberPoints >= 3)
                p.Closed = true;
        }

        public bool IsDrawingItemClosed(int index)
        {
            return IsDrawingItemClosed(ActiveGroup, index);
        }

        public bool IsDrawingItemClosed(int group, int index)
        {
            DrawingItem item = GetDrawingItem(group, index);
            return item != null && item.Primitive.Closed;
        }

        /// <summary>
        /// Joins stroke index onto the first open item of the active group whose last point lies
        /// within 10 pixels (10 × scalefactor microns) of the stroke's first point.
        /// </summary>
        public bool SnapNearestDrawingItem(ref int index, float scalefactor)
        {
            ArrayList group = groups[ActiveGroup];
            DrawingItem stroke = GetDrawingItem(index);
            PointF first = (PointF)stroke.Primitive.Points[0];
            for(int i = 0; i < group.Count; i++)
            {
                DrawingItem target = (DrawingItem)group[i];
                DrawingPrimitive p = target.Primitive;
                if(i == index || p.Closed || p.NumberPoints == 0)
                    continue;
                if(Distance(first, (PointF)p.Points[p.NumberPoints - 1]) <= 10 * scalefactor)
                {
                    foreach(PointF point in stroke.Primitive.Points)
                        p.AddPoint(point);
                    group.Remove(stroke);
                    index = group.IndexOf(target);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The outline in pixels, a closed one ending with its first point again. With a cut and a
        /// skip length (microns), a point is on where the length walked up to it, modulo their
        /// sum, is under the cut length.
        /// </summary>
        public bool GetCuttingPoints(int group, int index, float dashCutLength, float dashSkipLength,
            out ArrayList points, out string error, float pixelmicrons, float offx, float offy, bool unused)
        {
            points = new ArrayList();
            DrawingItem item = GetDrawingItem(group, index);
            if(item == null || item.Primitive.NumberPoints == 0)
            {
                error = item == null ? "no item " + index + " in group " + group : "the item has no points";
                return false;
            }
            error = "";

            ArrayList outline = new ArrayList(item.Primitive.Points);
            if(item.Primitive.Closed)
                outline.Add(outline[0]);
            float walked = 0;
            for(int i = 0; i < outline.Count; i++)
            {
                PointF p = (PointF)outline[i];
                if(i > 0)
                    walked += Distance((PointF)outline[i - 1], p);
                MicronPoint mp = new MicronPoint();
                mp.X = (p.X + offx) * pixelmicrons;
                mp.Y = (p.Y + offy) * pixelmicrons;
                mp.pointsIndex = i % item.Primitive.NumberPoints;
                mp.LaserOn = (dashCutLength == 0 && dashSkipLength == 0) ||
                    walked % (dashCutLength + dashSkipLength) < dashCutLength;
                points.Add(mp);
            }
            return true;
        }

        public bool GetFirstCuttingPoint(int group, int index, out ArrayList points, out string error,
            float pixelmicrons, float offx, float offy)
        {
            bool ok = GetCuttingPoints(group, index, 0, 0, out points, out error, pixelmicrons, offx, offy, false);
            if(ok)
                points.RemoveRange(1, points.Count - 1);
            return ok;
        }

        public bool GetLaserSpots(int group, int index, out ArrayList spots, out string error,
            float pixelmicrons, float offx, float offy)
        {
            spots = new ArrayList();
            DrawingItem item = GetDrawingItem(group, index);
            if(item == null)
            {
                error = "no item " + index + " in group " + group;
                return false;
            }
            error = "";
            for(int i = 0; i < item.LaserSpots.Count; i++)
            {
                DrawingPrimitive spot = (DrawingPrimitive)item.LaserSpots[i];
                DrawingPrimitive dp = new DrawingPrimitive();
                dp.Type = spot.Type;
                dp.LineColor = spot.LineColor;
                dp.CenterPoint = new PointF((spot.CenterPoint.X + offx) * pixelmicrons, (spot.CenterPoint.Y + offy) * pixelmicrons);
                dp.Radius = spot.Radius * pixelmicrons;
                dp.LaserSpotIndex = i;
                spots.Add(dp);
            }
            return true;
        }

        public bool GetLaserSpots(int index, out ArrayList spots, out string error,
            float pixelmicrons, float offx, float offy)
        {
            return GetLaserSpots(ActiveGroup, index, out spots, out error, pixelmicrons, offx, offy);
        }

        public bool FillLaserSpotsInItem(int index, float scalefactor)
        {
            CutCaptureSettings s = cutCaptureSettings;
            Color border = BorderColors[ActiveGroup];
            return GetDrawingItem(index).FillInLaserSpots(s.IRSpotRadius, (float)s.IRSpotOuterRadius,
                border, border, s.IRPower, s.IRDuration, s.FirmwareUVPowerScale);
        }

        /// <summary>
        /// On a closed item of the active group, a spot at the outline point that starts each
        /// quarter of the outline.
        /// </summary>
        public bool AddTackingSpots(int index, float factor)
        {
            DrawingItem item = GetDrawingItem(index);
            if(item == null || !item.Primitive.Closed)
                return false;

            CutCaptureSettings s = cutCaptureSettings;
            Color border = BorderColors[ActiveGroup];
            int n = item.Primitive.NumberPoints;
            for(int quarter = 0; quarter < 4; quarter++)
            {
                PointF p = (PointF)item.Primitive.Points[quarter * n / 4];
                item.AddLaserSpot(p.X, p.Y, s.IRSpotRadius * factor, (float)s.IRSpotOuterRadius * factor,
                    border, border, s.IRPower, s.IRDuration, s.FirmwareUVPowerScale, false);
            }
            item.TackingPoints = true;
            return true;
        }

        public void GetLaserSpotInfo(int group, ref float radius, ref Color boundary, ref Color fill, float scalefactor)
        {
            radius = cutCaptureSettings.IRSpotRadius;
            GetLineColors(group, ref boundary, ref fill);
        }

        /// <summary>
        /// The first item of the group whose bounds, widened by the IR spot radius, hold the point.
        /// </summary>
        public DrawingItem FindDrawingItemNearPoint(int group, PointF point)
        {
            float r = cutCaptureSettings.IRSpotRadius;
            foreach(DrawingItem item in groups[group])
            {
                if(item.ItemIsInArea(point.X - r, point.Y - r, 2 * r, 2 * r))
                    return item;
            }
            return null;
        }

        public int FindLaserSpotIndexNearPoint(int group, PointF point)
        {
            DrawingItem item = FindDrawingItemNearPoint(group, point);
            if(item == null)
                return -1;
            for(int i = 0; i < item.LaserSpots.Count; i++)
            {
                DrawingPrimitive spot = (DrawingPrimitive)item.LaserSpots[i];
                if(Distance(spot.CenterPoint, point) <= spot.Radius)
                    return i;
            }
            return -1;
        }

        public int GetDrawingItemIndexesInRectangle(int group, float x1, float y1, float x2, float y2, out int[] items)
        {
            ArrayList found = new ArrayList();
            for(int i = 0; i < groups[group].Count; i++)
            {
                DrawingPrimitive p = ((DrawingItem)groups[group][i]).Primitive;
                if(p.StartBoundary.X >= x1 && p.StartBoundary.Y >= y1 && p.EndBoundary.X <= x2 && p.EndBoundary.Y <= y2)
                    found.Add(i);
            }
            items = (int[])found.ToArray(typeof(int));
            return items.Length;
        }

        public int GetSelectedDrawingItemIndexes(int group, out int[] items)
        {
            ArrayList found = new ArrayList();
            for(int i = 0; i < groups[group].Count; i++)
            {
                if(((DrawingItem)groups[group][i]).Status == drawingItemStatus.selected)
                    found.Add(i);
            }
            items = (int[])found.ToArray(typeof(int));
            return items.Length;
        }

        public int TotalItemsSelected(int group)
        {
            int[] items;
            return GetSelectedDrawingItemIndexes(group, out items);
        }

        /// <summary>
        /// Item index of group; with index -1 the selected items of group, or of every group when
        /// group is -1.
        /// </summary>
        internal ArrayList ItemsOf(int group, int index)
        {
            ArrayList items = new ArrayList();
            if(index >= 0)
            {
                DrawingItem item = GetDrawingItem(group, index);
                if(item != null)
                    items.Add(item);
                return items;
            }
            for(int g = 0; g < groups.Length; g++)
            {
                if(group != -1 && group != g)
                    continue;
                foreach(DrawingItem item in groups[g])
                {
                    if(item.Status == drawingItemStatus.selected)
                        items.Add(item);
                }
            }
            return items;
        }

        public void SelectItemsInGroup(int group, int index)
        {
            foreach(DrawingItem item in ItemsOf(group, index))
                item.Status = drawingItemStatus.selected;
        }

        public void DeleteItemsInGroup(int group, int index)
        {
            foreach(DrawingItem item in ItemsOf(group, index))
            {
                foreach(ArrayList items in groups)
                    items.Remove(item);
            }
        }

        public void SetDrawingItemColor(int group, int index, Color line, Color spot)
        {
            DrawingItem item = GetDrawingItem(group, index);
            item.Primitive.LineColor = line;
            item.Status = drawingItemStatus.normal;
        }

        public void EraseCuttingPoints(ArrayList erased)
        {
            foreach(erasedPoint ep in HighestFirst(erased))
            {
                DrawingItem item = GetDrawingItem(ep.group, ep.item);
                if(item != null && ep.id < item.Primitive.NumberPoints)
                    item.Primitive.Points.RemoveAt(ep.id);
            }
        }

        public void EraseLaserSpots(ArrayList erased)
        {
            foreach(erasedPoint ep in HighestFirst(erased))
            {
                DrawingItem item = GetDrawingItem(ep.group, ep.item);
                if(item != null)
                    item.RemoveLaserSpot(ep.id);
            }
        }

        public void CalcCaptureArea(int group)
        {
            foreach(DrawingItem item in groups[group])
                item.CalcCaptureArea();
        }

        public void CalcCaptureArea(int group, int index)
        {
            GetDrawingItem(group, index).CalcCaptureArea();
        }

        /// <summary>
        /// The area the outline encloses, by the shoelace formula.
        /// </summary>
        public void CalcCutArea(int group, int index)
        {
            DrawingItem item = GetDrawingItem(group, index);
            ArrayList points = item.Primitive.Points;
            double twice = 0;
            for(int i = 0, j = points.Count - 1; i < points.Count; j = i++)
            {
                PointF a = (PointF)points[j];
                PointF b = (PointF)points[i];
                twice += a.X * b.Y - b.X * a.Y;
            }
            item.CutArea = (float)Math.Abs(twice / 2);
        }

        public void SetCutCapturedStatusAllGrpsItems(int group, bool value)
        {
            for(int g = 0; g < groups.Length; g++)
            {
                if(group != -1 && group != g)
                    continue;
                foreach(DrawingItem item in groups[g])
                {
                    item.Cut = value;
                    item.Captured = value;
                }
            }
        }

        static List<erasedPoint> HighestFirst(ArrayList erased)
        {
            List<erasedPoint> sorted = new List<erasedPoint>();
            foreach(erasedPoint ep in erased)
                sorted.Add(ep);
            sorted.Sort((a, b) => b.id.CompareTo(a.id));
            return sorted;
        }

        static float Distance(PointF a, PointF b)
        {
            return (float)Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        }
    }
}
