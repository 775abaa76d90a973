using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace norvivia
{
    /// <summary>
    /// A radar scope: the items on it, placed by signal strength and angle, and the sweep that
    /// Shared.RadarTypes names (0 None, 1 Radar: a turning beam, 2 Sonar: a widening ring). A timer
    /// of its own moves the sweep and draws a frame, which ImageUpdate hands on as a new Bitmap.
    /// </summary>
    public class Radar
    {
        private const int Margin = 10;
        private const int SweepStep = 6;
        private const int CharWidth = 7;

        private readonly int size;
        private readonly List<IRadarItem> items = new List<IRadarItem>();
        private readonly System.Timers.Timer timer = new System.Timers.Timer(100);
        private int sweep = 0;

        public event EventHandler<ImageUpdateEventArgs> ImageUpdate;

        public Radar(int size)
        {
            this.size = size;
            this.timer.Elapsed += (sender, e) => this.Draw();
        }

        private float Radius
        {
            get { return this.size / 2f - Margin; }
        }

        public void Start()
        {
            this.timer.Start();
        }

        /// <summary>
        /// Replaces the items drawn from the next frame on.
        /// </summary>
        public void UpdateItems(IEnumerable<IRadarItem> newItems)
        {
            lock (this.items)
            {
                this.items.Clear();
                this.items.AddRange(newItems);
            }
        }

        /// <summary>
        /// The point for a signal strength in percent (100 at the centre, 0 on the rim) at an
        /// elevation in degrees, clockwise from the top.
        /// </summary>
        public PointF GetRadarPoints(int signalStrength, int elevation, int i)
        {
            double distance = this.Radius * (100 - Math.Max(0, Math.Min(100, signalStrength))) / 100.0;
            double angle = elevation * Math.PI / 180;
            return new PointF((float)(this.size / 2.0 + distance * Math.Sin(angle)), (float)(this.size / 2.0 - distance * Math.Cos(angle)));
        }

        /// <summary>
        /// Where a label starts: right of an item on the right half, and ending left of it on the
        /// left half, so that labels point away from the middle.
        /// </summary>
        public Point GetTextPosition(int elevation, Point point, int textLength, int i)
        {
            if (elevation % 360 > 180)
            {
                return new Point(point.X - textLength * CharWidth, point.Y);
            }
            return new Point(point.X + Margin, point.Y);
        }

        /// <summary>
        /// Draws one frame: the scope, the sweep and the items; then moves the sweep on and raises
        /// ImageUpdate with the frame.
        /// </summary>
        public void Draw()
        {
            var frame = new Bitmap(this.size, this.size);
            float centre = this.size / 2f;
            float radius = this.Radius;
            using (Graphics g = Graphics.FromImage(frame))
            using (var scopePen = new Pen(Color.DarkGreen))
            using (var sweepBrush = new SolidBrush(Color.FromArgb(128, Color.Lime)))
            using (var sweepPen = new Pen(Color.Lime, 2))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.Clear(Color.Black);
                for (int ring = 1; ring <= 4; ring++)
                {
                    float r = radius * ring / 4;
                    g.DrawEllipse(scopePen, centre - r, centre - r, 2 * r, 2 * r);
                }
                g.DrawLine(scopePen, centre - radius, centre, centre + radius, centre);
                g.DrawLine(scopePen, centre, centre - radius, centre, centre + radius);

                if (Shared.RadarTypes == 1)
                {
                    // The beam's leading edge is at the sweep angle, clockwise from the top.
                    g.FillPie(sweepBrush, centre - radius, centre - radius, 2 * radius, 2 * radius, this.sweep - 90 - 30, 30);
                }
                else if (Shared.RadarTypes == 2)
                {
                    float r = Math.Max(1, radius * this.sweep / 360);
                    g.DrawEllipse(sweepPen, centre - r, centre - r, 2 * r, 2 * r);
                }

                lock (this.items)
                {
                    for (int i = 0; i < this.items.Count; i++)
                    {
                        this.items[i].DrawItem(this, g, i);
                    }
                }
            }
            this.sweep = (this.sweep + SweepStep) % 360;

            EventHandler<ImageUpdateEventArgs> handler = this.ImageUpdate;
            if (handler != null)
            {
                handler(this, new ImageUpdateEventArgs(frame));
            }
        }
    }
}
