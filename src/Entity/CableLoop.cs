/*
 * Plain data holders for a cable loop and its parts: the loop's model polyline, cable brand and
 * connection count, plus line or polyline segments that each carry a SegmentType and a number.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System.Collections.Generic;

namespace syvavel.Entity
{
    public class CableLoop
    {
        public Polyline PolylineModel {  get; set; }
        public string CableBrand { get; set; }
        public int ConnectionPoints { get; set; }
        public List<LineSegment> LinesSegmentLoop { get; set; }

    }
    public class LineSegment
    {
        public Line line {  get; set; }
        public Polyline polyline { get; set; }
        public SegmentType segmentType { get; set; }
        public int segmentNumber { get; set; }

    }
}
