/*
 * Plain data holder for a panel block reference. It keeps the block name, visibility name, number
 * and scale, and two cable loops, each paired with its own length value.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace syvavel.Entity
{
    public class ControlPanel
    {
        public string BlockName { get; set; }
        public string VisibilityName { get; set; }
        public string NumberPanel { get; set; }
        public BlockReference BlockRefPanel { get; set; }
        public CableLoop Loop_1 { get; set; }
        public double LoopLength_1 { get; set; }
        public CableLoop Loop_2 { get; set; }
        public double LoopLength_2 { get; set; }
        public double BlockScale { get; set; }
    }
}
