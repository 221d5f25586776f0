using System;
using System.Drawing;
using System.Windows.Forms;
using CommonTypesParms;
using DrawingItemGraphics;
using P3API;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrawingItemGraphics.Tests
{
    /// <summary>
    /// Plays the host: a DIGraphics handed a stand-in P3api, with the picture geometry the
    /// example sets, drawing on a Bitmap. The stage sits at the picture's centre at 1 pixel a
    /// micron unless a test says otherwise, so microns equal pixels.
    /// </summary>
    class Host
    {
        public const int Width = 640;
        public const int Height = 480;
        public P3api api = new P3api();
        public DIGraphics control = new DIGraphics();
        public Bitmap picture = new Bitmap(Width, Height);
        public Graphics g;

        public Host()
        {
            g = Graphics.FromImage(picture);
            api.hardware.StageX = Width / 2;
            api.hardware.StageY = Height / 2;
            api.PictureWidth = Width;
            api.PictureHeight = Height;
            control.SetAPI(api);
            control.scalex = 1;
            control.scaley = 1;
            control.startx = 0;
            control.starty = 0;
            control.boxx = Width;
            control.boxy = Height;
        }

        // Mouse down at the first point, moves through the others, up at the last.
        public void Stroke(drawingTool tool, params Point[] points)
        {
            int left = (int)MouseButtons.Left;
            control.ProcessMouseDown(g, points[0].X, points[0].Y, left, tool, 1, Width, Height);
            for(int i = 1; i < points.Length - 1; i++)
                control.ProcessMouseMove(g, points[i].X, points[i].Y, left, false, tool, 1, Width, Height);
            Point end = points[points.Length - 1];
            control.ProcessMouseUp(g, end.X, end.Y, false, tool, 1, Width, Height);
        }

        public void Draw()
        {
            control.DrawItems(g, -1, 1, Width, Height);
        }

        public Color At(int x, int y)
        {
            return picture.GetPixel(x, y);
        }

        // How many pixels of the area have colour c.
        public int Count(Color c, int left, int top, int width, int height)
        {
            int n = 0;
            for(int x = left; x < left + width; x++)
                for(int y = top; y < top + height; y++)
                    if(picture.GetPixel(x, y).ToArgb() == c.ToArgb())
                        n++;
            return n;
        }

        // Whether the area looks as what draw draws on a picture of the same colour c.
        public bool Shows(Color c, Rectangle area, Action<Graphics> draw)
        {
            Bitmap expected = new Bitmap(Width, Height);
            Graphics e = Graphics.FromImage(expected);
            e.Clear(c);
            draw(e);
            for(int x = area.Left; x < area.Right; x++)
                for(int y = area.Top; y < area.Bottom; y++)
                    if(picture.GetPixel(x, y) != expected.GetPixel(x, y))
                        return false;
            return true;
        }

        public static Point[] Square(int left, int top, int side)
        {
            return new Point[] { new Point(left, top), new Point(left + side, top), new Point(left + side, top + side),
                new Point(left, top + side), new Point(left, top + 10), new Point(left + 2, top + 5) };
        }
    }
}
