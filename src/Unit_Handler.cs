/*
 * Plain unit conversions: millimetres to feet through inches (304.8 mm gives 1 foot), and degrees
 * to radians (180 gives π).
 */
using System;

namespace FenneTro
{
    public class Unit_Handler
    {
        public static double mm_to_foot(double mm)
        {
            var inch = mm / 25.4;
            var foot = inch / 12;
            return foot;
        }

        public static double deg_to_rad(double degs)
        {

            var rads = degs / 180 * Math.PI;

            return rads;
        }
    }
}
