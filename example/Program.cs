// An example of FenneTro used as a plug-in would use it. The host's part, a fresh drawing, is
// played by the AutoCAD stand-in in stubs/. It places numbered markers along a route, at the
// spacing typed at the command line, and writes every block's data to the CSV file named by the
// first argument.
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace FenneTro
{
    public class Program
    {
        public static void Main(string[] args)
        {
            Database db = HostApplicationServices.WorkingDatabase = new Database(true, true);

            var route = new Polyline();
            route.AddVertexAt(0, new Point2d(0, 0), 0, 0, 0);
            route.AddVertexAt(1, new Point2d(1000, 0), 0, 0, 0);
            route.AddVertexAt(2, new Point2d(1000, 500), 0, 0, 0);
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                ms.AppendEntity(route);
                tr.AddNewlyCreatedDBObject(route, true);
                tr.Commit();
            }
            var mark = new Line { StartPoint = new Point3d(0, -10, 0), EndPoint = new Point3d(0, 10, 0) };
            ObjectId marker = Block_Handler.CreateBlockTableRecord("MARKER", new Entity[] { mark }, new[] { "NO" });

            double? spacing;
            if (!User_Handler.TryGetDouble("Marker spacing", out spacing))
            {
                Console.WriteLine("No spacing given.");
                return;
            }

            var points = new Path_Handler().calcululate_route_points(Entity_Handler.GetPolyline(route.ObjectId), spacing.Value, 0);
            var markers = Block_Handler.Insert_MS_Blk_Instances(points, marker);
            for (int i = 0; i < markers.Count; i++)
            {
                Attribute_Handler.set_attribute(markers[i], "NO", (i + 1).ToString());
                Console.WriteLine("{0} {1} at {2}", i + 1, Block_Handler.GetBlockName(markers[i]), Block_Handler.GetBlockPositionQuotedString(markers[i]));
            }

            Serialization_Handler.scan_database_for_block_info(db).write_csv(args[0]);
            foreach (var row in Csv_Handler.build_dictionary_on_header(args[0]))
            {
                Console.WriteLine(string.Join(", ", row.Select(kv => kv.Key + "=" + kv.Value)));
            }
        }
    }
}
