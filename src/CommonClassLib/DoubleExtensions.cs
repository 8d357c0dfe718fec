using System;

namespace CommonClassLib.Tools
{
    public static class DoubleExtensions
    {
        /// <summary>
        /// The number of decimal places a value such as a price tick carries: 0.01 gives 2, 0.5
        /// gives 1, 1 gives 0.
        /// </summary>
        public static int Follow(this double value)
        {
            int places = 0;
            while (places < 15 && Math.Round(value, places) != value) places++;
            return places;
        }
    }
}
