/*
 * Builds extruded 3D solids from closed outlines and places transformed copies in the working
 * drawing's model space. Outlines come as 2D points with bulges, as 3D points, or as an existing
 * closed Polyline. Each outline is turned into a Region and extruded by a height. Failures come
 * back as null or false instead of exceptions. The created solids belong to no database until
 * SolidInsert appends a transformed clone, leaving the argument as it was.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using static Autodesk.AutoCAD.DatabaseServices.HostApplicationServices;

namespace FenneTro
{
    public class Solid_Handler
    {
        public static Solid3d CreateSolidFromPoints(double height, List<Tuple<Point2d,double>> points_and_bulges)
        {
            // Fewer than three vertices cannot enclose an area, so null is returned before
            // anything is allocated.
            if(points_and_bulges.Count < 3)
            {
                return null;
            }

            var poly = new Polyline();
            try
            {
                for(int i=0; i< points_and_bulges.Count; i++)
                {
                    // Each tuple gives a vertex and its bulge, where 0 means a straight segment;
                    // start and end widths are 0.
                    poly.AddVertexAt(i,
                    points_and_bulges[i].Item1,
                    points_and_bulges[i].Item2,
                    0,
                    0);
                }

                poly.Closed = true;

                var dbobjects = new DBObjectCollection();
                dbobjects.Add(poly);

                // Only the first region is used; if none is formed, the indexer throws and the
                // catch returns null.
                var reg = Region.CreateFromCurves(dbobjects)[0] as Region;

                var solid = new Solid3d();
                // A taper angle of 0 gives vertical side walls.
                solid.Extrude(reg, height, 0);
                reg.Dispose();

                return solid;
            }
            catch
            {
                return null;
            }
            finally
            {
                // The temporary polyline is disposed whether extrusion succeeded or failed.
                poly.Dispose();
            }

            
        }

        public static bool SolidInsert(Solid3d solid, Matrix3d transMatrix)
        {
            // The transaction is disposed in finally and committed only when every step succeeded,
            // so a failure leaves model space unchanged.
            var trans = WorkingDatabase.TransactionManager.StartTransaction();

            try
            {
                var bt = trans.GetObject(WorkingDatabase.BlockTableId, OpenMode.ForRead) as BlockTable;
                var btr = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                // The clone is what enters the database, so the caller still owns the original
                // solid.
                var new_solid = solid.Clone() as Solid3d;
                new_solid.TransformBy(transMatrix);
                // Model space is read first and upgraded to write only for the append.
                btr.UpgradeOpen();
                btr.AppendEntity(new_solid);
                // Registering the new entity lets the commit make it part of the drawing.
                trans.AddNewlyCreatedDBObject(new_solid, true);
                trans.Commit();
            }
            catch
            {
                return false;
            }
            finally
            {
                // Disposing a transaction that was not committed aborts its changes.
                trans.Dispose();
            }
            return true;
            
        }

        public static Solid3d CreateSolidFromPoints(double height, Point3d[] pts)
        {
            var pt3dcol = new Point3dCollection();
            // A null array throws here, outside the try, instead of returning null.
            for(int i = 0; i < pts.Length; i++)
            {
                pt3dcol.Add(pts[i]);
            }

            try
            {
                // The final true closes the polyline through the given points in order.
                var poly = new Polyline3d(Poly3dType.SimplePoly, pt3dcol, true);
                var dbobjects = new DBObjectCollection();
                dbobjects.Add(poly);

                var reg = Region.CreateFromCurves(dbobjects)[0] as Region;

                var solid = new Solid3d();
                solid.Extrude(reg, height, 0);

                return solid;

            }
            catch
            {
                return null;
            }

        }

        public static bool TryCreateExtrude(Polyline pPoly, double height, double taperAngle, out Solid3d solid)
        {
            solid = null;
            if (pPoly == null)
                return false;

            if (!pPoly.Closed)
                return false;

            DBObjectCollection objColl = new DBObjectCollection();
            // The polyline is exploded into its individual curves, which are then handed to region
            // creation.
            pPoly.Explode(objColl);

            DBObjectCollection objRegions = Autodesk.AutoCAD.DatabaseServices.Region.CreateFromCurves(objColl);
            // The exploded curves are only needed to build the region and are disposed straight
            // away.
            foreach (DBObject obj in objColl) obj.Dispose();

            // When no region forms, false is returned and solid stays null.
            if (objRegions.Count == 0)
            {
                return false;
            }

            var objRegion = (Region)objRegions[0];
            solid = new Solid3d();
            // RecordHistory keeps the solid's creation history.
            solid.RecordHistory = true;

            try
            {
                // AutoCAD takes the taper angle in radians; Unit_Handler.deg_to_rad converts from
                // degrees.
                solid.Extrude(objRegion, height, taperAngle);
                return true;
            }
            catch
            {
                // On failure, solid still holds the new empty Solid3d rather than null.
                return false;
            }
            finally
            {
                // Every region, including the one extruded, is disposed on both paths.
                foreach (DBObject obj in objRegions) obj.Dispose();
            }
        }
    }
}
