// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.DatabaseServices entities): plain geometry in
// memory, with only the members FenneTro calls. It draws nothing and models no solids: a solid
// keeps the region and height it was extruded from. It is not AutoCAD.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using AcadException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum Poly3dType
    {
        SimplePoly = 0,
    }

    public abstract class Entity : DBObject
    {
        public string Layer { get; set; } = "0";

        public abstract void TransformBy(Matrix3d transform);

        public void Highlight()
        {
        }

        public void Unhighlight()
        {
        }
    }

    /// <summary>
    /// Abstract in this stub, so it cannot be created, unlike AutoCAD, where DBText is a concrete
    /// text entity.
    /// </summary>
    public abstract class DBText : Entity
    {
        public Point3d Position { get; set; }
        public string TextString { get; set; } = "";

        public override void TransformBy(Matrix3d transform)
        {
            Position = Position.TransformBy(transform);
        }
    }

    public class AttributeDefinition : DBText
    {
        public string Tag { get; set; }
        public bool Constant { get; set; }
    }

    public class AttributeReference : DBText
    {
        public string Tag { get; set; }

        public void SetAttributeFromBlock(AttributeDefinition attributeDefinition, Matrix3d transform)
        {
            // Only the tag, text, layer and transformed position are copied; AutoCAD also carries
            // over the definition's height, style, rotation and other text properties.
            Tag = attributeDefinition.Tag;
            TextString = attributeDefinition.TextString;
            Layer = attributeDefinition.Layer;
            Position = attributeDefinition.Position.TransformBy(transform);
        }
    }

    public class AttributeCollection : IEnumerable<ObjectId>
    {
        private readonly BlockReference owner;
        private readonly List<AttributeReference> attributes = new List<AttributeReference>();

        internal AttributeCollection(BlockReference owner)
        {
            this.owner = owner;
        }

        public ObjectId AppendAttribute(AttributeReference attribute)
        {
            if (!owner.IsWriteEnabled) throw new AcadException("eNotOpenForWrite");
            var id = owner.Own(attribute);
            attributes.Add(attribute);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator()
        {
            return DBObject.Live(attributes);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The stand-in's caller adds properties here in place of AutoCAD's block editor.
    /// </summary>
    public class DynamicBlockReferenceProperty
    {
        public DynamicBlockReferenceProperty(string propertyName, object value)
        {
            PropertyName = propertyName;
            Value = value;
        }

        public string PropertyName { get; }
        public object Value { get; }
    }

    public class DynamicBlockReferencePropertyCollection : List<DynamicBlockReferenceProperty>
    {
    }

    public class BlockReference : Entity
    {
        private Matrix3d transform;
        private ObjectId dynamicRecord;

        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            transform = Matrix3d.Displacement(Point3d.Origin.GetVectorTo(position));
            BlockTableRecord = blockTableRecord;
            AttributeCollection = new AttributeCollection(this);
        }

        public ObjectId BlockTableRecord { get; }
        public string Name => ((DatabaseServices.BlockTableRecord)BlockTableRecord.Open()).Name;
        public Point3d Position => Point3d.Origin.TransformBy(transform);
        public Matrix3d BlockTransform => transform;
        public AttributeCollection AttributeCollection { get; private set; }
        public DynamicBlockReferencePropertyCollection DynamicBlockReferencePropertyCollection { get; private set; } = new DynamicBlockReferencePropertyCollection();
        /// <summary>
        /// True only once a caller has added properties to the collection, whereas AutoCAD decides
        /// this from the block definition itself.
        /// </summary>
        public bool IsDynamicBlock => DynamicBlockReferencePropertyCollection.Count > 0;

        public ObjectId DynamicBlockTableRecord
        {
            get { return dynamicRecord == ObjectId.Null ? BlockTableRecord : dynamicRecord; }
            set { dynamicRecord = value; }
        }

        /// <summary>
        /// The lengths of the transform's axes; setting them rescales the axes.
        /// </summary>
        public Scale3d ScaleFactors
        {
            get { return new Scale3d(AxisLength(1, 0, 0), AxisLength(0, 1, 0), AxisLength(0, 0, 1)); }
            set
            {
                var old = ScaleFactors;
                transform = transform * new Matrix3d(new double[] {
                    value.X / old.X, 0, 0, 0, 0, value.Y / old.Y, 0, 0, 0, 0, value.Z / old.Z, 0, 0, 0, 0, 1 });
            }
        }

        private double AxisLength(double x, double y, double z)
        {
            return Point3d.Origin.GetDistanceTo(transform.Apply(x, y, z, 0));
        }

        public override void TransformBy(Matrix3d transform)
        {
            this.transform = transform * this.transform;
            foreach (ObjectId id in AttributeCollection)
            {
                ((Entity)id.Open()).TransformBy(transform);
            }
        }

        /// <summary>
        /// Copies of the record's entities, attribute definitions included, placed by
        /// BlockTransform; a nested reference stays a reference.
        /// </summary>
        public void Explode(DBObjectCollection entitySet)
        {
            foreach (ObjectId id in (DatabaseServices.BlockTableRecord)BlockTableRecord.Open())
            {
                var copy = (Entity)id.Open().Clone();
                copy.TransformBy(transform);
                entitySet.Add(copy);
            }
        }

        public override object Clone()
        {
            var copy = (BlockReference)base.Clone();
            copy.AttributeCollection = new AttributeCollection(copy);
            copy.DynamicBlockReferencePropertyCollection = new DynamicBlockReferencePropertyCollection();
            return copy;
        }
    }

    public class Line : Entity
    {
        public Point3d StartPoint { get; set; }
        public Point3d EndPoint { get; set; }

        public override void TransformBy(Matrix3d transform)
        {
            StartPoint = StartPoint.TransformBy(transform);
            EndPoint = EndPoint.TransformBy(transform);
        }
    }

    /// <summary>
    /// Keeps each vertex's bulge but draws no arcs: its segments are straight.
    /// </summary>
    public class Polyline : Entity
    {
        private List<Tuple<Point2d, double>> vertices = new List<Tuple<Point2d, double>>();

        public bool Closed { get; set; }
        public double Elevation { get; set; }
        public int NumberOfVertices => vertices.Count;
        internal List<Point3d> Points => vertices.Select(v => new Point3d(v.Item1.X, v.Item1.Y, Elevation)).ToList();

        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            // The start and end widths are dropped, unlike AutoCAD, which stores them with the
            // vertex.
            vertices.Insert(index, Tuple.Create(pt, bulge));
        }

        public Point2d GetPoint2dAt(int index)
        {
            return vertices[index].Item1;
        }

        public void Explode(DBObjectCollection entitySet)
        {
            var points = Points;
            int segments = Closed ? points.Count : points.Count - 1;
            for (int i = 0; i < segments; i++)
            {
                entitySet.Add(new Line { StartPoint = points[i], EndPoint = points[(i + 1) % points.Count], Layer = Layer });
            }
        }

        public override void TransformBy(Matrix3d transform)
        {
            vertices = vertices.Select(v =>
            {
                var p = new Point3d(v.Item1.X, v.Item1.Y, Elevation).TransformBy(transform);
                return Tuple.Create(new Point2d(p.X, p.Y), v.Item2);
            }).ToList();
            Elevation = new Point3d(0, 0, Elevation).TransformBy(transform).Z;
        }

        public override object Clone()
        {
            var copy = (Polyline)base.Clone();
            copy.vertices = new List<Tuple<Point2d, double>>(vertices);
            return copy;
        }
    }

    public class Polyline3d : Entity
    {
        private List<Point3d> points;

        public Polyline3d(Poly3dType polyType, Point3dCollection vertices, bool closed)
        {
            points = new List<Point3d>(vertices);
            Closed = closed;
        }

        internal bool Closed { get; }
        internal List<Point3d> Points => points;

        public override void TransformBy(Matrix3d transform)
        {
            points = points.Select(p => p.TransformBy(transform)).ToList();
        }
    }

    public class Region : Entity
    {
        private List<Point3d> loop;

        private Region(List<Point3d> loop)
        {
            this.loop = loop;
        }

        public override void TransformBy(Matrix3d transform)
        {
            loop = loop.Select(p => p.TransformBy(transform)).ToList();
        }

        /// <summary>
        /// One region for each closed planar loop: a closed polyline, a closed 3D polyline, or
        /// lines that chain end to start back to the first. Other curves make nothing.
        /// </summary>
        public static DBObjectCollection CreateFromCurves(DBObjectCollection curveSegments)
        {
            var loops = new List<List<Point3d>>();
            var lines = new List<Line>();
            foreach (var curve in curveSegments)
            {
                if (curve is Polyline && ((Polyline)curve).Closed) loops.Add(((Polyline)curve).Points);
                if (curve is Polyline3d && ((Polyline3d)curve).Closed) loops.Add(((Polyline3d)curve).Points);
                if (curve is Line) lines.Add((Line)curve);
            }
            while (lines.Count > 0)
            {
                var loop = new List<Point3d> { lines[0].StartPoint };
                var end = lines[0].EndPoint;
                lines.RemoveAt(0);
                Line next;
                // A line is joined only if its start point meets the chain's current end, so a
                // line drawn in the reverse direction breaks the loop here, whereas AutoCAD joins
                // curves regardless of direction.
                while (!Same(end, loop[0]) && (next = lines.Find(l => Same(l.StartPoint, end))) != null)
                {
                    loop.Add(next.StartPoint);
                    end = next.EndPoint;
                    lines.Remove(next);
                }
                if (Same(end, loop[0])) loops.Add(loop);
            }
            var regions = new DBObjectCollection();
            regions.AddRange(loops.Where(IsPlanarLoop).Select(l => new Region(l)));
            return regions;
        }

        private static bool Same(Point3d a, Point3d b)
        {
            return a.GetDistanceTo(b) < 1e-9;
        }

        /// <summary>
        /// True when the points enclose an area and all lie in its plane.
        /// </summary>
        private static bool IsPlanarLoop(List<Point3d> points)
        {
            double x = 0, y = 0, z = 0;
            for (int i = 1; i + 1 < points.Count; i++)
            {
                var n = points[0].GetVectorTo(points[i]).CrossProduct(points[0].GetVectorTo(points[i + 1]));
                x += n.X;
                y += n.Y;
                z += n.Z;
            }
            var normal = new Vector3d(x, y, z);
            if (normal.Length < 1e-9) return false;
            normal = normal.GetNormal();
            return points.All(p =>
            {
                var v = points[0].GetVectorTo(p);
                return Math.Abs(v.X * normal.X + v.Y * normal.Y + v.Z * normal.Z) < 1e-9;
            });
        }
    }

    /// <summary>
    /// Keeps the region, height and taper it was extruded from, and where it was moved.
    /// </summary>
    public class Solid3d : Entity
    {
        internal Region Profile;
        internal double Height;
        internal double TaperAngle;
        internal Matrix3d Placement = Matrix3d.Identity;

        public bool RecordHistory { get; set; }

        public void Extrude(Region region, double height, double taperAngle)
        {
            if (region == null || height == 0) throw new AcadException("eInvalidInput");
            Profile = region;
            Height = height;
            TaperAngle = taperAngle;
        }

        public override void TransformBy(Matrix3d transform)
        {
            Placement = transform * Placement;
        }
    }
}
