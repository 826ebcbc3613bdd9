// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.Geometry): plain in-memory arithmetic with
// only the members FenneTro calls. It is not AutoCAD.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    /// <summary>
    /// Points, vectors and 4x4 row-major matrices are computed with plain doubles, and a point is
    /// transformed as a column vector with w = 1, so a matrix's translation sits in its last
    /// column.
    /// </summary>
    public struct Point2d
    {
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }

        public double GetDistanceTo(Point2d point)
        {
            return Math.Sqrt((point.X - X) * (point.X - X) + (point.Y - Y) * (point.Y - Y));
        }
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Point3d Origin => new Point3d();
        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public Point3d TransformBy(Matrix3d leftSide)
        {
            return leftSide.Apply(X, Y, Z, 1);
        }

        public Vector3d GetVectorTo(Point3d point)
        {
            return new Vector3d(point.X - X, point.Y - Y, point.Z - Z);
        }

        public Point3d Add(Vector3d vector)
        {
            return new Point3d(X + vector.X, Y + vector.Y, Z + vector.Z);
        }

        public double GetDistanceTo(Point3d point)
        {
            return GetVectorTo(point).Length;
        }
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        /// <summary>
        /// Length is internal in this stub, while AutoCAD's Vector3d.Length is public.
        /// </summary>
        internal double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public Vector3d CrossProduct(Vector3d v)
        {
            return new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        }

        public Vector3d GetNormal()
        {
            return MultiplyBy(1 / Length);
        }

        public Vector3d MultiplyBy(double value)
        {
            return new Vector3d(X * value, Y * value, Z * value);
        }
    }

    public struct Scale3d
    {
        public Scale3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public class Point3dCollection : System.Collections.Generic.List<Point3d>
    {
    }

    /// <summary>
    /// A 4x4 matrix, rows first, that maps column vectors: the product a * b applies b first.
    /// </summary>
    public struct Matrix3d
    {
        private readonly double[] m;

        public Matrix3d(double[] data)
        {
            if (data.Length != 16) throw new Runtime.Exception("Matrix3d needs 16 values.");
            m = (double[])data.Clone();
        }

        public static Matrix3d Identity => new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

        public static Matrix3d Displacement(Vector3d vector)
        {
            return new Matrix3d(new double[] { 1, 0, 0, vector.X, 0, 1, 0, vector.Y, 0, 0, 1, vector.Z, 0, 0, 0, 1 });
        }

        public static Matrix3d Scaling(double scaleAll, Point3d center)
        {
            return new Matrix3d(new double[] {
                scaleAll, 0, 0, center.X * (1 - scaleAll),
                0, scaleAll, 0, center.Y * (1 - scaleAll),
                0, 0, scaleAll, center.Z * (1 - scaleAll),
                0, 0, 0, 1 });
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            var r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += a.m[i * 4 + k] * b.m[k * 4 + j];
            return new Matrix3d(r);
        }

        internal Point3d Apply(double x, double y, double z, double w)
        {
            return new Point3d(
                m[0] * x + m[1] * y + m[2] * z + m[3] * w,
                m[4] * x + m[5] * y + m[6] * z + m[7] * w,
                m[8] * x + m[9] * y + m[10] * z + m[11] * w);
        }
    }
}
