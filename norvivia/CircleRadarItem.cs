using System;
using System.Drawing;

namespace norvivia
{
    /// <summary>
    /// A filled circle with a text label, drawn on a radar map at a position derived from signal
    /// strength and elevation.
    /// </summary>
    public class CircleRadarItem : IRadarItem
    {
        /// <summary>
        /// Gets or sets Id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets SignalColor.
        /// </summary>
        public Color SignalColor { get; set; }

        /// <summary>
        /// Gets or sets SignalStrength.
        /// </summary>
        public int SignalStrength { get; set; }

        /// <summary>
        /// Gets or sets Elevation.
        /// </summary>
        public int Elevation { get; set; }

        /// <summary>
        /// Gets or sets Height.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Gets or sets Width.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets Text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets fontSize.
        /// </summary>
        public int fontSize { get; set; }

        /// <summary>
        /// Gets or sets FontStyle.
        /// </summary>
        public Font FontStyle { get; set; }

        /// <summary>
        /// CircleRadarItem Parameterized Constuctor.
        /// </summary>
        public CircleRadarItem(int id, int size, int signalStrength, int elevation, string text, Color color)
        {
            // Size sets both Width and Height, so the item is always drawn as a circle.
            this.Id = id;
            this.Width = size;
            this.Height = size;
            this.SignalStrength = signalStrength;
            this.Elevation = elevation;
            this.Text = text;
            this.SignalColor = color;
        }

        /// <summary>
        /// Draw Item to map  with radar
        /// </summary>
        /// <param name="radar"></param>
        /// <param name="g"></param>
        /// <param name="i"></param>
        public void DrawItem(Radar radar, Graphics g, int i)
        {
            PointF pointOnPath = radar.GetRadarPoints(this.SignalStrength, this.Elevation, i);
            // The font size follows the item's Width, so larger dots get larger labels.
            Font drawFont = new Font("Regular", this.Width);
            var drawBrush = new SolidBrush(this.SignalColor);
            // The radar point is the rectangle's top-left corner, so the circle lies below and to
            // the right of that point rather than centred on it.
            var rectangle = new RectangleF(pointOnPath, new SizeF(this.Width, this.Height));

            g.FillEllipse(drawBrush, rectangle);
            // The point is rounded to integers, and the label length is passed so the radar can
            // place the text. A null Text throws here.
            var txtPosPoint = radar.GetTextPosition(this.Elevation,  new Point(Convert.ToInt32(pointOnPath.X), Convert.ToInt32(pointOnPath.Y)), this.Text.Length, i);
            g.DrawString(this.Text, drawFont, drawBrush, txtPosPoint.X, txtPosPoint.Y);
            drawFont.Dispose();
            drawBrush.Dispose();
        }

        /// <summary>
        /// CompareTo method implementation; all items compare as equal.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public int CompareTo(IRadarItem item)
        {
            // Every item compares equal, so sorting by this comparison leaves no defined order
            // among items.
            return 0;
        }

    }
}
