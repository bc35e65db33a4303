/*
 * Plain data holder with no behaviour of its own: a block reference with its circle, an
 * intersection point, optional length bounds, scale, and segment and loop numbers.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace syvavel.Entity
{
    class BlockIntersectionPoint
    {
        public BlockReference BlockRef { get; set; }

        public Circle CircleBlock { get; set; }

        public Point3d IntersectionPoint { get; set; }

        public double? LengthMax { get; set; }

        public double? LengthMin { get; set; }

        public double BlockScale { get; set; }

        public int SegmentNumber { get; set; }

        public int LoopNumber { get; set; }
    }
}
