/*
 * Hosts a DIGraphics control in a form, passes paint and mouse events to its drawing methods, and
 * keeps the api's picture size equal to the control's size in pixels. The fields tool and
 * downPoint are shared by all handlers. The Tool menu changes tool, and every press, move, release
 * and context operation uses it. OnMouseDown records downPoint for any button. A right press stops
 * there, so the context menu works at that point. A left press, drag and release go to the view's
 * Process calls. A cursor click that does not move finds the item under the pointer with
 * FindItemAt and selects it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using CommonTypesParms;
using DrawingItemGraphics;
using DrawingItems;
using P3API;

namespace Example
{
    /// <summary>
    /// The shortest host of DIGraphics: one Form holding the control, which it hands the
    /// stand-in P3api, and to which it forwards paint, the mouse and a context menu.
    /// </summary>
    public class ExampleForm : Form
    {
        /// <summary>
        /// The same api is given to the view through SetAPI and is also read here by the menus and
        /// by FindItemAt.
        /// </summary>
        P3api api = new P3api();
        DIGraphics view = new DIGraphics();
        /// <summary>
        /// The current drawing tool, starting as contour. It is passed to every mouse call and
        /// context operation, and the Tool menu replaces it.
        /// </summary>
        drawingTool tool = drawingTool.dtContour;
        /// <summary>
        /// The location of the last press of any button. Context operations use it, and OnMouseUp
        /// compares against it to tell a click from a drag.
        /// </summary>
        Point downPoint;

        [STAThread]
        static void Main()
        {
            Application.Run(new ExampleForm());
        }

        public ExampleForm()
        {
            Text = "DrawingItemGraphics example";
            ClientSize = new Size(800, 600);

            view.Dock = DockStyle.Fill;
            view.SetAPI(api);
            view.scalex = 1;
            view.scaley = 1;
            view.startx = 0;
            view.starty = 0;
            view.CapsEnabled = true;
            view.drawItemNumber = true;
            view.scaleEnabled = true;
            // Keeps boxx, boxy and the api's picture size equal to the control's size whenever the
            // control resizes.
            view.Resize += delegate { SetPictureSize(); };
            view.Paint += delegate(object s, PaintEventArgs e)
            {
                // The crosshairs are drawn after the items, so they appear on top, centred in the
                // control.
                view.DrawItems(e.Graphics, -1, 1, view.Width, view.Height);
                view.DrawCrossHairs(e.Graphics, view.Width / 2, view.Height / 2, Color.White, view.Height);
            };
            view.MouseDown += OnMouseDown;
            view.MouseMove += OnMouseMove;
            view.MouseUp += OnMouseUp;
            view.ContextMenuStrip = ContextOperations();
            Controls.Add(view);

            MenuStrip menu = new MenuStrip();
            // The clicked position is cast back to the enum, which matches only while the enum's
            // values run 0, 1, 2 and so on in declaration order.
            menu.Items.Add(Choices("Tool", Enum.GetNames(typeof(drawingTool)), (int)tool, delegate(int i) { tool = (drawingTool)i; }));
            menu.Items.Add(Choices("Slide", Enum.GetNames(typeof(materialType)), 0, delegate(int i)
            {
                // The material is set on the container of whichever group is active at the time of
                // the click.
                api.container.GetLCMContainer(api.captureGroup.GetActiveCaptureGroup()).MaterialType = (materialType)i;
            }));
            menu.Items.Add(Choices("Group", new string[] { "0", "1", "2", "3" }, 0, delegate(int i) { api.captureGroup.ActiveGroup = i; }));
            Controls.Add(menu);
            // Called once here so the api has a picture size before any Resize event fires.
            SetPictureSize();
        }

        void SetPictureSize()
        {
            view.boxx = view.Width;
            view.boxy = view.Height;
            api.PictureWidth = view.Width;
            api.PictureHeight = view.Height;
        }

        // A menu of checked choices; picking one calls chosen with its position.
        ToolStripMenuItem Choices(string title, string[] names, int selected, Action<int> chosen)
        {
            ToolStripMenuItem menu = new ToolStripMenuItem(title);
            for(int i = 0; i < names.Length; i++)
            {
                // A for loop has one shared variable, so each handler needs its own copy; without
                // it every click would pass names.Length.
                int index = i;
                ToolStripMenuItem item = new ToolStripMenuItem(names[i]);
                item.Checked = i == selected;
                item.Click += delegate
                {
                    // Unchecks every other entry, so exactly one choice stays checked.
                    foreach(ToolStripMenuItem other in menu.DropDownItems)
                        other.Checked = other == item;
                    chosen(index);
                    view.Invalidate();
                };
                menu.DropDownItems.Add(item);
            }
            return menu;
        }

        ContextMenuStrip ContextOperations()
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            foreach(contextOperation op in Enum.GetValues(typeof(contextOperation)))
            {
                contextOperation chosen = op;
                menu.Items.Add(op.ToString(), null, delegate
                {
                    // downPoint here comes from the right press that opened the menu.
                    view.FindDrawingItemNearLastPoint(chosen, downPoint, tool);
                    view.Invalidate();
                });
            }
            for(int group = 0; group < 4; group++)
            {
                // Copied for the same reason as index in Choices, so each entry moves items to its
                // own group.
                int newgroup = group;
                menu.Items.Add("move to group " + group, null, delegate
                {
                    // CreateGraphics gives a temporary surface, which the using statement
                    // disposes; Invalidate then repaints everything.
                    using(Graphics g = view.CreateGraphics())
                        view.MoveObjectToCaptureGroup(g, newgroup, 1, view.Width, view.Height);
                    view.Invalidate();
                });
            }
            return menu;
        }

        void OnMouseDown(object sender, MouseEventArgs e)
        {
            downPoint = e.Location;
            // A right press only records the point for the context menu and never reaches
            // ProcessMouseDown.
            if(e.Button == MouseButtons.Right)
            {
                view.SetLastPoint(e.Location);
                return;
            }
            using(Graphics g = view.CreateGraphics())
                view.ProcessMouseDown(g, e.X, e.Y, (int)e.Button, tool, 1, view.Width, view.Height);
        }

        void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Moves with no button or another button held are ignored.
            if(e.Button != MouseButtons.Left)
                return;
            using(Graphics g = view.CreateGraphics())
                view.ProcessMouseMove(g, e.X, e.Y, (int)e.Button, ModifierKeys == Keys.Control, tool, 1, view.Width, view.Height);
        }

        void OnMouseUp(object sender, MouseEventArgs e)
        {
            if(e.Button != MouseButtons.Left)
                return;
            bool ctrl = ModifierKeys == Keys.Control;
            using(Graphics g = view.CreateGraphics())
            {
                view.ProcessMouseUp(g, e.X, e.Y, ctrl, tool, 1, view.Width, view.Height);
                // A click counts only when the release lands on exactly the pixel of the press.
                if(tool == drawingTool.dtCursor && e.Location == downPoint)
                {
                    int group, index;
                    FindItemAt(e.Location, out group, out index);
                    view.DeselectAndSelectItems(g, group, index, 1, view.Width, view.Height, ctrl);
                }
            }
            // The ruler's line and distance stay drawn until the next repaint.
            if(tool != drawingTool.dtRuler)
                view.Invalidate();
        }

        // The group and index of the item under a picture point; the active group and -1 when none.
        void FindItemAt(Point p, out int group, out int index)
        {
            // The pixel is turned into microns as pixel / MicronToPixel(zoom) plus the view
            // origin; with a factor of 2 and x = 100, pixel 50 gives 125.
            float zoom, x, y, w, h;
            api.GetZoomFactor(out zoom, out x, out y, out w, out h);
            PointF micron = new PointF(p.X / api.hardware.MicronToPixel(zoom) + x, p.Y / api.hardware.MicronToPixel(zoom) + y);
            // Groups are searched from 0 to 3, and the first group with an item near the point
            // wins.
            for(group = 0; group < 4; group++)
            {
                DrawingItem di = api.captureGroup.FindDrawingItemNearPoint(group, micron);
                // FindDrawingItemNearPoint returns the item, so its index is found by comparing
                // references. A null result skips the loop and moves on to the next group.
                for(index = 0; di != null && index < api.captureGroup.NumberItems(group); index++)
                {
                    if(api.captureGroup.GetDrawingItem(group, index) == di)
                        return;
                }
            }
            // Reached when nothing matched. This overwrites the 4 left in group by the loop.
            group = api.captureGroup.GetActiveCaptureGroup();
            index = -1;
        }
    }
}
