using System.Drawing;
using Xunit;

namespace norvivia.Tests
{
    public class RadarTests
    {
        // A 220 pixel radar has its centre at 110 and a radius of 100.
        private readonly Radar radar = new Radar(220);

        [Theory]
        [InlineData(50, 90, 160, 110)]
        [InlineData(0, 180, 110, 210)]
        [InlineData(150, 45, 110, 110)]
        public void PlacesAStrongerSignalNearerTheCentre(int strength, int elevation, float x, float y)
        {
            PointF point = this.radar.GetRadarPoints(strength, elevation, 0);
            Assert.Equal(x, point.X, 3);
            Assert.Equal(y, point.Y, 3);
        }

        [Fact]
        public void LabelsPointAwayFromTheMiddle()
        {
            Assert.Equal(new Point(60, 50), this.radar.GetTextPosition(90, new Point(50, 50), 4, 0));
            Assert.Equal(new Point(22, 50), this.radar.GetTextPosition(270, new Point(50, 50), 4, 0));
        }

        /// <summary>
        /// Draws 25 frames and returns the last: by then the sweep has turned by 24 steps of 6
        /// degrees, so the beam's leading edge is at 144 degrees and the sonar ring's radius is 40.
        /// </summary>
        private static Bitmap LastOf25Frames(int radarType)
        {
            Shared.RadarTypes = radarType;
            var radar = new Radar(220);
            Bitmap frame = null;
            radar.ImageUpdate += (sender, e) => frame = (Bitmap)e.Image;
            radar.UpdateItems(new IRadarItem[] { new CircleRadarItem(0, 8, 50, 90, "Home", Color.Red) });
            for (int i = 0; i < 25; i++)
            {
                radar.Draw();
            }
            Assert.Equal(new Size(220, 220), frame.Size);
            return frame;
        }

        [Fact]
        public void RaisesEachFrameWithTheSweepAndTheItems()
        {
            Bitmap none = LastOf25Frames(0);
            Bitmap beam = LastOf25Frames(1);
            Bitmap sonar = LastOf25Frames(2);

            // Inside the beam, at 129 degrees and 60 pixels from the centre.
            Assert.True(beam.GetPixel(156, 147).G > 100, beam.GetPixel(156, 147).ToString());
            Assert.Equal(Color.Black.ToArgb(), none.GetPixel(156, 147).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), sonar.GetPixel(156, 147).ToArgb());

            // On the sonar ring, up and left of the centre.
            Assert.True(sonar.GetPixel(81, 81).G > 100, sonar.GetPixel(81, 81).ToString());
            Assert.Equal(Color.Black.ToArgb(), none.GetPixel(81, 81).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), beam.GetPixel(81, 81).ToArgb());

            // The item at 50 % and 90 degrees has its top-left corner at (160, 110).
            foreach (Bitmap frame in new[] { none, beam, sonar })
            {
                Assert.Equal(Color.Red.ToArgb(), frame.GetPixel(164, 114).ToArgb());
            }
        }
    }
}
