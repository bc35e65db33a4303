/*
 * Pairs a model polyline with a list of Point3d vertices.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System.Collections.Generic;

namespace syvavel.Entity
{
    internal class PolylinesAndVertices
    {
        public Polyline polylineModel { get; set; }
        public List<Point3d> vertices { get; set; }
    }
}
