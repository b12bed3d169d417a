/*
 * Gives colors with full alpha and each channel 0 to 254 from three fixed-seed generators, so each
 * instance repeats the same sequence.
 */
using System;
using System.Windows.Media;

namespace mn2
{
    public class RandomColor
    {
        private Random rand1     = new Random(321);
        private Random rand2     = new Random(32654);
        private Random rand3     = new Random(1223);

        public Color NextColor()
        {
            return Color.FromArgb(
                255,
                (byte)rand1.Next(0, 255),
                (byte)rand2.Next(0, 255),
                (byte)rand3.Next(0, 255));
        }
    }
}
