/*
 * Gives each test class a fresh drawing and the helpers to fill and inspect it. Entities go into a
 * named block table record through a committed transaction and are read back by id, while lines,
 * polylines, blocks and block references are built from plain coordinates. Typing swaps the
 * console streams around one action, so scripted answers feed the prompts and their output comes
 * back as a string.
 */
using System;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

// The tests share AutoCAD's working database and the console, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenneTro.Tests
{
    /// <summary>
    /// Each test starts on a fresh drawing. Typed answers reach the command line through
    /// Console.In, and what it writes is read from Console.Out.
    /// </summary>
    public abstract class Drawing
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so this initializer gives each test its own
        /// default drawing and makes it the working database that the handlers under test use.
        /// </summary>
        protected readonly Database db = HostApplicationServices.WorkingDatabase = new Database(true, true);

        /// <summary>
        /// Registering the entity with the transaction and committing makes it resident, so the
        /// returned id can later be opened with Open.
        /// </summary>
        protected ObjectId AddTo(string blockName, Entity entity)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                var btr = (BlockTableRecord)tr.GetObject(bt[blockName], OpenMode.ForWrite);
                ObjectId id = btr.AppendEntity(entity);
                tr.AddNewlyCreatedDBObject(entity, true);
                tr.Commit();
                return id;
            }
        }

        protected ObjectId AddToModelSpace(Entity entity)
        {
            return AddTo(BlockTableRecord.ModelSpace, entity);
        }

        protected static T Open<T>(ObjectId id) where T : DBObject
        {
            return (T)id.GetObject(OpenMode.ForRead);
        }

        protected static Line NewLine(double x1, double y1, double x2, double y2)
        {
            return new Line { StartPoint = new Point3d(x1, y1, 0), EndPoint = new Point3d(x2, y2, 0) };
        }

        /// <summary>
        /// Reads xy as x,y pairs with zero bulge and width, so (0,0,5,0) gives two vertices; a
        /// trailing odd value is dropped by the halving.
        /// </summary>
        protected static Polyline NewPolyline(bool closed, params double[] xy)
        {
            var pl = new Polyline();
            for (int i = 0; i < xy.Length / 2; i++)
            {
                pl.AddVertexAt(i, new Point2d(xy[2 * i], xy[2 * i + 1]), 0, 0, 0);
            }
            pl.Closed = closed;
            return pl;
        }

        /// <summary>
        /// A block "name" of one line, with the given attribute tags.
        /// </summary>
        protected static ObjectId NewBlock(string name, params string[] tags)
        {
            return Block_Handler.CreateBlockTableRecord(name, new Entity[] { NewLine(0, 0, 1, 0) }, tags);
        }

        protected static ObjectId Insert(ObjectId block, double x, double y)
        {
            return Block_Handler.InsertBlockReference(block, Matrix3d.Displacement(new Vector3d(x, y, 0)));
        }

        protected static void AssertNear(Point3d expected, Point3d actual)
        {
            Assert.True(expected.GetDistanceTo(actual) < 1e-9, $"expected ({expected.X}, {expected.Y}, {expected.Z}), was ({actual.X}, {actual.Y}, {actual.Z})");
        }

        /// <summary>
        /// The finally block puts both streams back even when the action throws, so a failed
        /// assertion does not leave later tests reading this script; the output is returned only
        /// when the action completes.
        /// </summary>
        protected static string Typing(string answers, Action action)
        {
            TextReader input = Console.In;
            TextWriter output = Console.Out;
            var written = new StringWriter();
            Console.SetIn(new StringReader(answers));
            Console.SetOut(written);
            try
            {
                action();
            }
            finally
            {
                Console.SetIn(input);
                Console.SetOut(output);
            }
            return written.ToString();
        }
    }
}
