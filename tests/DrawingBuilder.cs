/*
 * Creates test content directly in a Database: block definitions that carry the V, M and L dynamic
 * properties and a UGOREDUCTION attribute, references to those blocks in model space, and
 * polylines for cables. Each method opens its own transaction, commits it and returns the new
 * object's ObjectId. Calls can come in any order, provided a block is created before it is
 * inserted.
 */
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace syvavel.Tests
{
    /// <summary>Builds test drawings through the stand-in's API, as a designer would draw them.</summary>
    internal class DrawingBuilder
    {
        /// <summary>
        /// The database every method writes to; the builder keeps no other state.
        /// </summary>
        private readonly Database db;

        public DrawingBuilder(Database db) { this.db = db; }

        /// <summary>A dynamic device or panel block: V, M and L, the UGOREDUCTION attribute and its xdata.</summary>
        public ObjectId Block(string name, string[] visibilities, string reduction = null, string mark = null)
        {
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
                var btr = new BlockTableRecord { Name = name };
                // The first visibility name becomes the default state and every name becomes an
                // allowed value, so the array needs at least one entry.
                btr.DynamicProperties.Add(new DynamicPropertyDefinition("V", visibilities[0], false, visibilities.Cast<object>().ToArray()));
                // M defaults to 1:100 and allows 1:50, 1:100 and 1:200; L is a numeric factor that
                // starts at 1.0 and has no list of allowed values.
                btr.DynamicProperties.Add(new DynamicPropertyDefinition("M", "1:100", false, "1:50", "1:100", "1:200"));
                btr.DynamicProperties.Add(new DynamicPropertyDefinition("L", 1.0, false));
                bt.Add(btr);
                btr.AppendEntity(new Circle(Point3d.Origin, Vector3d.ZAxis, 2));
                btr.AppendEntity(new AttributeDefinition(new Point3d(0, 3, 0), "", "UGOREDUCTION", "Обозначение", ObjectId.Null));
                // Xdata uses group code 1001 for the registered application name and 1000 for the
                // string value. The definition carries the reduction under ITVreduction and the
                // mark under ITVmark.
                if (reduction != null) btr.XData = new ResultBuffer(new TypedValue(1001, "ITVreduction"), new TypedValue(1000, reduction));
                if (mark != null) btr.XData = new ResultBuffer(new TypedValue(1001, "ITVmark"), new TypedValue(1000, mark));
                tr.Commit();
                return btr.ObjectId;
            }
        }

        /// <summary>A reference in model space with its visibility, scale factor L and attribute text.</summary>
        public ObjectId Insert(ObjectId block, double x, double y, string visibility, string attribute = "", double scale = 1.0)
        {
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                var br = new BlockReference(new Point3d(x, y, 0), block);
                ms.AppendEntity(br);
                // V and L are set from the arguments; M keeps the definition's default.
                foreach (var p in br.DynamicBlockReferencePropertyCollection)
                {
                    if (p.PropertyName == "V") p.Value = visibility;
                    if (p.PropertyName == "L") p.Value = scale;
                }
                var def = (BlockTableRecord)tr.GetObject(block, OpenMode.ForRead);
                // Every attribute definition in the block gets a reference placed through the
                // block transform, and each of them receives the same attribute text.
                foreach (ObjectId id in def)
                {
                    if (tr.GetObject(id, OpenMode.ForRead) is AttributeDefinition ad)
                    {
                        var att = new AttributeReference();
                        att.SetAttributeFromBlock(ad, br.BlockTransform);
                        att.TextString = attribute;
                        br.AttributeCollection.AppendAttribute(att);
                    }
                }
                tr.Commit();
                return br.ObjectId;
            }
        }

        /// <summary>A polyline through the points; bulges[i] bends the segment that starts at point i.</summary>
        public ObjectId Cable(string layer, double[] xy, double[] bulges = null)
        {
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                var pl = new Polyline { Layer = layer };
                // xy holds flattened x,y pairs, so {5, 0, 20005, 0} gives two vertices and one
                // segment 20000 long. An odd trailing value is ignored, and missing bulges default
                // to 0, a straight segment.
                for (int i = 0; i < xy.Length / 2; i++)
                {
                    pl.AddVertexAt(i, new Point2d(xy[2 * i], xy[2 * i + 1]), bulges == null || i >= bulges.Length ? 0 : bulges[i], 0, 0);
                }
                ms.AppendEntity(pl);
                tr.Commit();
                return pl.ObjectId;
            }
        }
    }
}
