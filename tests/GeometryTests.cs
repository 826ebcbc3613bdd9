/*
 * Checks the spacing of route points along polylines, unit conversions against the drawing's
 * units, and the building, extruding and inserting of solids, including inputs that must give no
 * solid. A local comparer lets whole sequences of doubles be compared within 1e-9.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace FenneTro.Tests
{
    public class GeometryTests : Drawing
    {
        [Fact]
        public void Route_points_split_each_segment_along_its_direction()
        {
            var route = NewPolyline(false, 0, 0, 30, 0, 30, 20);
            route.Elevation = 2;

            // Points fall inside each segment, not on its vertices: the 30-long first segment gets
            // 10 and 20, and the 20-long second gets its midpoint at y 10. All lie at elevation 2,
            // and each is paired with its segment's unit direction.
            var pts = new Path_Handler().calcululate_route_points(route, 10, 1);

            Assert.Equal(new[] { new Point3d(10, 0, 2), new Point3d(20, 0, 2), new Point3d(30, 10, 2) }, pts.Select(p => p.Item1));
            Assert.Equal(new[] { new Vector3d(1, 0, 0), new Vector3d(1, 0, 0), new Vector3d(0, 1, 0) }, pts.Select(p => p.Item2));
        }

        [Fact]
        public void Short_segments_give_no_point_and_long_ones_are_split_evenly()
        {
            var route = NewPolyline(false, 0, 0, 0.5, 0, 0.5, 2.5, 1.3, 2.5);

            // The 0.5 segment is under 0.6 and gets no point; the 2.5 segment gets two points
            // 2.5/3 apart, evening out the spacing of 1; the 0.8 segment gets its midpoint at x
            // 0.9.
            var pts = new Path_Handler().calcululate_route_points(route, 1, 0.6);

            Assert.Equal(new[] { 0.5, 0.5, 0.9 }, pts.Select(p => p.Item1.X), new Tolerance());
            Assert.Equal(new[] { 2.5 / 3, 5.0 / 3, 2.5 }, pts.Select(p => p.Item1.Y), new Tolerance());
            Assert.Null(new Path_Handler().calcululate_route_points(null, 1, 0));
        }

        [Fact]
        public void Units_are_converted_to_and_from_the_drawing()
        {
            // With metres as the drawing unit, 2000 mm is 2 units and one inch is 0.0254.
            db.Insunits = UnitsValue.Meters;
            var em = new English_Metric();

            Assert.Equal(1, em.mm_to_inch(25.4), 9);
            Assert.Equal(25.4, em.inch_to_mm(1), 9);
            Assert.Equal(2, em.mm_to_local_unit(2000), 9);
            Assert.Equal(0.0254, em.inch_to_local_unit(1), 9);
            Assert.Equal(2000, em.local_unit_to_mm(2), 9);
            Assert.Equal(1, em.local_unit_to_inch(0.0254), 9);
            Assert.Equal(0.5, new Point3d(500, 0, 0).TransformBy(em.mm_to_local_matrix()).X, 9);
            Assert.Equal(1, Unit_Handler.mm_to_foot(304.8), 9);
            Assert.Equal(Math.PI / 2, Unit_Handler.deg_to_rad(90), 9);
        }

        [Fact]
        public void Solids_are_made_from_points_and_polylines_and_inserted()
        {
            var square = new List<Tuple<Point2d, double>>
            {
                Tuple.Create(new Point2d(0, 0), 0.0), Tuple.Create(new Point2d(1, 0), 0.5), Tuple.Create(new Point2d(1, 1), 0.0),
            };
            Solid3d solid = Solid_Handler.CreateSolidFromPoints(2, square);
            Assert.NotNull(solid);
            // Any three points lie in one plane, so differing z values still form a flat outline.
            Assert.NotNull(Solid_Handler.CreateSolidFromPoints(2, new[] { new Point3d(0, 0, 1), new Point3d(1, 0, 2), new Point3d(1, 1, 3) }));
            Solid3d extruded;
            Assert.True(Solid_Handler.TryCreateExtrude(NewPolyline(true, 0, 0, 2, 0, 2, 2), 3, 0, out extruded));

            Assert.True(Solid_Handler.SolidInsert(solid, Matrix3d.Displacement(new Vector3d(5, 0, 0))));
            // The passed solid stays outside the database, yet model space is expected to hold
            // exactly one Solid3d, which Single enforces.
            Assert.Null(solid.Database);
            ObjectId ms = Open<BlockTable>(db.BlockTableId)[BlockTableRecord.ModelSpace];
            Assert.IsType<Solid3d>(Open<Entity>(Open<BlockTableRecord>(ms).Cast<ObjectId>().Single()));
        }

        [Fact]
        public void A_solid_needs_a_closed_flat_outline_and_a_height()
        {
            var two = new List<Tuple<Point2d, double>> { Tuple.Create(new Point2d(0, 0), 0.0), Tuple.Create(new Point2d(1, 0), 0.0) };
            Assert.Null(Solid_Handler.CreateSolidFromPoints(2, two));
            // These four points do not lie in one plane, so no solid is expected.
            Assert.Null(Solid_Handler.CreateSolidFromPoints(2, new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(1, 1, 0), new Point3d(0, 1, 1) }));
            Assert.Null(Solid_Handler.CreateSolidFromPoints(0, new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(1, 1, 0) }));

            Solid3d solid;
            Assert.False(Solid_Handler.TryCreateExtrude(NewPolyline(false, 0, 0, 2, 0, 2, 2), 3, 0, out solid));
            // The polyline is closed, but all three vertices sit on the x axis, so the outline
            // encloses no area.
            Assert.False(Solid_Handler.TryCreateExtrude(NewPolyline(true, 0, 0, 2, 0, 4, 0), 3, 0, out solid));
            Assert.False(Solid_Handler.TryCreateExtrude(NewPolyline(true, 0, 0, 2, 0, 2, 2), 0, 0, out solid));
        }

        /// <summary>
        /// GetHashCode returns 0 for every value because values within tolerance must hash alike;
        /// one shared hash keeps the comparer consistent with Equals.
        /// </summary>
        private class Tolerance : IEqualityComparer<double>
        {
            public bool Equals(double x, double y)
            {
                return Math.Abs(x - y) < 1e-9;
            }

            public int GetHashCode(double obj)
            {
                return 0;
            }
        }
    }
}
