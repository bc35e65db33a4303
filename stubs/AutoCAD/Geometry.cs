// Stand-in for AutoCAD's geometry library, written from this project's calls. Not AutoCAD.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public double GetDistanceTo(Point2d p) { return Math.Sqrt((p.X - X) * (p.X - X) + (p.Y - Y) * (p.Y - Y)); }
        public override string ToString() { return "(" + X + "," + Y + ")"; }
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double DistanceTo(Point3d p) { return Math.Sqrt((p.X - X) * (p.X - X) + (p.Y - Y) * (p.Y - Y) + (p.Z - Z) * (p.Z - Z)); }
        public Point3d TransformBy(Matrix3d m) { return m.Apply(this); }
        /// <summary>
        /// Compares within a fixed distance of 1e-9, whereas AutoCAD's IsEqualTo without a
        /// tolerance argument compares with its global tolerance.
        /// </summary>
        public bool IsEqualTo(Point3d p) { return DistanceTo(p) < 1e-9; }
        public static Point3d operator +(Point3d p, Vector3d v) { return new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z); }
        public static Vector3d operator -(Point3d a, Point3d b) { return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public override string ToString() { return "(" + X + "," + Y + "," + Z + ")"; }
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public struct Scale3d
    {
        public Scale3d(double factor) : this(factor, factor, factor) { }
        public Scale3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    /// <summary>An affine transform: rotation and scale in the plane, then a displacement.</summary>
    public struct Matrix3d
    {
        private readonly double[] m; // row-major 3x4

        private Matrix3d(double[] values) { m = values; }

        private double[] M => m ?? new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0 };

        public static Matrix3d Identity => new Matrix3d(null);

        public static Matrix3d Displacement(Vector3d v)
        {
            return new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z });
        }

        public static Matrix3d Scaling(double factor, Point3d center)
        {
            return new Matrix3d(new double[]
            {
                factor, 0, 0, center.X * (1 - factor), 0, factor, 0, center.Y * (1 - factor), 0, 0, factor, center.Z * (1 - factor)
            });
        }

        /// <summary>
        /// The axis is ignored and the rotation is always about Z, through the centre's X and Y,
        /// whereas AutoCAD rotates about the axis it is given.
        /// </summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            return new Matrix3d(new double[]
            {
                c, -s, 0, center.X - c * center.X + s * center.Y, s, c, 0, center.Y - s * center.X - c * center.Y, 0, 0, 1, 0
            });
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            var x = a.M; var y = b.M; var r = new double[12];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    r[i * 4 + j] = x[i * 4] * y[j] + x[i * 4 + 1] * y[4 + j] + x[i * 4 + 2] * y[8 + j] + (j == 3 ? x[i * 4 + 3] : 0);
                }
            }
            return new Matrix3d(r);
        }

        internal Point3d Apply(Point3d p)
        {
            var a = M;
            return new Point3d(a[0] * p.X + a[1] * p.Y + a[2] * p.Z + a[3],
                               a[4] * p.X + a[5] * p.Y + a[6] * p.Z + a[7],
                               a[8] * p.X + a[9] * p.Y + a[10] * p.Z + a[11]);
        }

        internal double ScaleFactor => Math.Sqrt(M[0] * M[0] + M[4] * M[4]);
    }

    public class Point3dCollection : List<Point3d>
    {
        public Point3dCollection() { }
    }

    public class LineSegment3d
    {
        public LineSegment3d(Point3d start, Point3d end) { StartPoint = start; EndPoint = end; }
        public Point3d StartPoint { get; }
        public Point3d EndPoint { get; }
    }

    /// <summary>
    /// A circular arc in the plane. The parameter is the angle from the positive X axis, running
    /// counter-clockwise; a clockwise arc runs its parameter backwards. Radius 0 is a degenerate
    /// arc: a point.
    /// </summary>
    public class CircularArc2d
    {
        /// <summary>
        /// Takes no reference vector, so angles are always measured from the positive X axis;
        /// AutoCAD's matching constructor also takes a reference vector.
        /// </summary>
        public CircularArc2d(Point2d center, double radius, double startAngle, double endAngle, bool isClockWise)
        {
            Center = center; Radius = radius; StartAngle = startAngle; EndAngle = endAngle; IsClockWise = isClockWise;
        }

        public Point2d Center { get; }
        public double Radius { get; }
        public double StartAngle { get; }
        public double EndAngle { get; }
        public bool IsClockWise { get; }
        public Point2d StartPoint => PointAt(StartAngle);
        public Point2d EndPoint => PointAt(EndAngle);

        private Point2d PointAt(double angle)
        {
            return new Point2d(Center.X + Radius * Math.Cos(angle), Center.Y + Radius * Math.Sin(angle));
        }

        public double GetParameterOf(Point2d point)
        {
            return Math.Atan2(point.Y - Center.Y, point.X - Center.X);
        }

        /// <summary>Length of the arc between two parameters, taken along the arc's direction.</summary>
        public double GetLength(double fromParameter, double toParameter)
        {
            double sweep = IsClockWise ? fromParameter - toParameter : toParameter - fromParameter;
            while (sweep < 0) sweep += 2 * Math.PI;
            while (sweep > 2 * Math.PI) sweep -= 2 * Math.PI;
            return Radius * sweep;
        }
    }
}
