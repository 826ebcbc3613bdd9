/*
 * Samples points along a polyline, pairing each with the unit direction of its segment. Each pair
 * of consecutive vertices is treated as a straight segment at the polyline's elevation, so bulges
 * are ignored. A closed polyline's last-to-first segment is not visited. Segments shorter than the
 * minimum are skipped. Longer ones yield interior points no more than the maximum apart.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneTro
{
    public class Path_Handler {
       
        public Tuple<Point3d,Vector3d>[] calcululate_route_points(Polyline poly,
            double maximum_distance,
            double minimum_distance)
        {
            var ls= new List<Tuple<Point3d, Vector3d>>();
            // A null polyline returns null rather than an empty array.
            if (poly == null) return null;
            var elev = poly.Elevation;
          
            var l = poly.NumberOfVertices;
            var dir = new Vector3d();
            for(int i=1; i< l; i++)
            {
                var pt1 = poly.GetPoint2dAt(i - 1);
                var pt2 = poly.GetPoint2dAt(i);
                var dist = pt1.GetDistanceTo(pt2);
                if(dist< minimum_distance)
                {
                    continue;
                }

                var pt3d_1 = new Point3d(pt1.X, pt1.Y, elev);
                var pt3d_2 = new Point3d(pt2.X, pt2.Y, elev);

                dir = pt3d_1.GetVectorTo(pt3d_2).GetNormal();

                // Example: dist 10 and maximum 3 give ceil(3.33) = 4 pieces, so step is 2.5 and
                // the points sit at 2.5, 5 and 7.5, excluding both ends.
                int subd =(int)Math.Ceiling(dist / maximum_distance);

                // Zero happens only for a zero-length segment that passed the minimum check. One
                // means the segment fits within the maximum; either way the single point is the
                // midpoint, e.g. dist 2 gives a point at 1.
                if(subd == 0 || subd==1)
                {
                    ls.Add(new Tuple<Point3d, Vector3d>(pt3d_1.Add(dir.MultiplyBy(dist/2)), dir));
                }
                
                else
                {
                    var step = dist / subd;
                    for(var j=1; j< subd; j++)
                    {
                        var tmp = pt3d_1.Add(dir.MultiplyBy(j * step));
                        ls.Add(new Tuple<Point3d, Vector3d>(tmp, dir));
                    }
                }
            }
            return ls.ToArray();
        }

    }
}
