/*
 * Converts lengths between millimetres, inches and the working drawing's insertion units. The
 * constructor reads the two unit factors from the current working database once, and every later
 * call multiplies or divides by those cached values.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using static Autodesk.AutoCAD.DatabaseServices.HostApplicationServices;

namespace FenneTro
{
    public class English_Metric
    {
        private double mm_to_local_factor;
        private double inch_to_local_factor;

        /// <summary>
        /// The factors come from WorkingDatabase.Insunits at construction, so a later change to the
        /// drawing's units is only picked up by a new instance.
        /// </summary>
        public English_Metric()
        {
           mm_to_local_factor = UnitsConverter.GetConversionFactor(
                UnitsValue.Millimeters,
                WorkingDatabase.Insunits);

            inch_to_local_factor = UnitsConverter.GetConversionFactor(
                UnitsValue.Inches,
                WorkingDatabase.Insunits);
        }

        public double mm_to_inch(double value)
        {
           // For example, 50.8 mm / 25.4 gives 2 inches.
           return value / 25.4;
        }

        public double inch_to_mm(double value)
        {
            return value * 25.4;
        }

        public double mm_to_local_unit(double value)
        {
            return value * mm_to_local_factor;
        }

        public double inch_to_local_unit(double value)
        {
            return value * inch_to_local_factor;
        }


        public double local_unit_to_mm(double value)
        {
            // Dividing by the same cached factor makes this the inverse of mm_to_local_unit.
            return value / mm_to_local_factor;
        }

        public double local_unit_to_inch(double value)
        {
            return value / inch_to_local_factor;
        }

        public Matrix3d mm_to_local_matrix()
        {
            // Uniform scaling about the origin (a default Point3d is 0,0,0) by the millimetre
            // factor.
            return Matrix3d.Scaling(mm_to_local_factor, new Point3d());
        }


    }
}
