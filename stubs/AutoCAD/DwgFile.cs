// Stand-in for AutoCAD's drawing files, written from this project's calls. Not AutoCAD: the
// drawings are plain XML text of this stand-in's own, so that they can be written by hand:
//
// <drawing>
//   <layer name="Шлейф"/>                      layers ("0" is always there)
//   <regapp name="ITVmark"/>                    registered applications
//   <block name="A2DPI">                        block records, the spaces *Model_Space, *Paper_Space... too
//     <property name="V" value="…" type="string|double" readonly="false">   dynamic properties
//       <allowed>…</allowed> …
//     </property>
//     <xdata app="ITVmark"><value code="1000">А2ДПИ</value></xdata>   extended data, on any object
//     <line x1="" y1="" x2="" y2="" layer=""/>
//     <circle x="" y="" r=""/>
//     <polyline closed="false" layer=""><vertex x="" y="" bulge="0" sw="0" ew="0"/>…</polyline>
//     <text x="" y="" height="" text=""/>
//     <attdef tag="" prompt="" text="" x="" y="" height="" constant="false"/>
//     <insert block="" x="" y="" rotation="0" scale="1">
//       <value name="V">…</value>           the reference's own dynamic property values
//       <attrib tag="" text="" x="" y="" height=""/>
//     </insert>
//     <table style="DRAREREX" rows="" cols="" x="" y=""><cell row="" col="" text=""/>…</table>
//   </block>
//   <layout name="Model" tab="0" block="*Model_Space" setup="" media=""/>
//   <plotsettings name="" model="false" media=""/>
// </drawing>
//
// Coordinates default to 0 and z may be left out. Numbers use '.' as the decimal separator.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class Database
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public void ReadDwgFile(string fileName, FileShare fileSharing, bool allowCPConversion, string password)
        {
            // The sharing mode, code-page conversion flag and password are ignored in this stub,
            // and the file is read as this stub's XML text, unlike AutoCAD, which reads a binary
            // DWG file with those options.
            Read(fileName);
        }

        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password)
        {
            // The open mode, code-page conversion flag and password are ignored here too, and the
            // file is read as XML, unlike AutoCAD, which opens a binary DWG in the given mode.
            Read(fileName);
        }

        /// <summary>A missing file or one not in this format throws.</summary>
        private void Read(string fileName)
        {
            if (!File.Exists(fileName)) throw new Runtime.Exception(ErrorStatus.FileNotFound, fileName);
            XElement root;
            try
            {
                root = XDocument.Load(fileName).Root;
            }
            catch (System.Exception e)
            {
                throw new Runtime.Exception(ErrorStatus.BadDwgFile, fileName + ": " + e.Message);
            }
            if (root == null || root.Name != "drawing") throw new Runtime.Exception(ErrorStatus.BadDwgFile, fileName);
            Clear();
            BuildSkeleton();
            Load(root);
            Filename = fileName;
        }

        public void SaveAs(string fileName, DwgVersion version)
        {
            // The version argument is ignored in this stub, and the drawing is written as XML
            // text, unlike AutoCAD, which writes a binary DWG file in the requested DWG version.
            var root = new XElement("drawing");
            foreach (var id in (LayerTable)LayerTableId.Target) root.Add(new XElement("layer", new XAttribute("name", ((SymbolTableRecord)id.Target).Name)));
            foreach (var id in (RegAppTable)RegAppTableId.Target) root.Add(new XElement("regapp", new XAttribute("name", ((SymbolTableRecord)id.Target).Name)));
            foreach (var id in (BlockTable)BlockTableId.Target) root.Add(WriteBlock((BlockTableRecord)id.Target));
            foreach (var entry in (DBDictionary)LayoutDictionaryId.Target)
            {
                var layout = (Layout)entry.Value.Target;
                root.Add(new XElement("layout", new XAttribute("name", layout.LayoutName), new XAttribute("tab", layout.TabOrder),
                    new XAttribute("block", ((BlockTableRecord)layout.BlockTableRecordId.Target).Name),
                    new XAttribute("setup", layout.PlotSettingsName), new XAttribute("media", layout.CanonicalMediaName)));
            }
            foreach (var entry in (DBDictionary)PlotSettingsDictionaryId.Target)
            {
                var ps = (PlotSettings)entry.Value.Target;
                root.Add(new XElement("plotsettings", new XAttribute("name", ps.PlotSettingsName), new XAttribute("model", ps.ModelType),
                    new XAttribute("media", ps.CanonicalMediaName)));
            }
            new XDocument(root).Save(fileName);
            Filename = fileName;
        }

        private void Load(XElement root)
        {
            foreach (var e in root.Elements("layer")) EnsureLayer(Str(e, "name"));
            foreach (var e in root.Elements("regapp")) EnsureRegApp(Str(e, "name"));
            var bt = (BlockTable)BlockTableId.Target;
            var blocks = new List<Tuple<XElement, BlockTableRecord>>();
            foreach (var e in root.Elements("block"))
            {
                var btr = new BlockTableRecord { Name = Str(e, "name"), Origin = Pt(e, "x", "y", "z") };
                foreach (var p in e.Elements("property"))
                {
                    bool isDouble = Str(p, "type") == "double";
                    btr.DynamicProperties.Add(new DynamicPropertyDefinition(Str(p, "name"), Val(Str(p, "value"), isDouble),
                        Str(p, "readonly") == "true", p.Elements("allowed").Select(a => Val(a.Value, isDouble)).ToArray()));
                }
                bt.Add(btr);
                ReadXData(e, btr);
                blocks.Add(Tuple.Create(e, btr));
            }
            foreach (var b in blocks)
            {
                foreach (var e in b.Item1.Elements().Where(x => x.Name != "property" && x.Name != "xdata")) ReadEntity(e, b.Item2);
            }
            foreach (var e in root.Elements("layout"))
            {
                var layout = new Layout { LayoutName = Str(e, "name"), PlotSettingsName = Str(e, "setup"), CanonicalMediaName = Str(e, "media") };
                layout.ModelType = layout.LayoutName == "Model";
                var btrId = bt[Str(e, "block")];
                layout.AddToLayoutDictionary(this, btrId);
                layout.TabOrder = (int)Num(e, "tab");
            }
            if (!bt.Has(BlockTableRecord.ModelSpace)) bt.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            if (!((DBDictionary)LayoutDictionaryId.Target).Contains("Model"))
            {
                new Layout { LayoutName = "Model", ModelType = true }.AddToLayoutDictionary(this, bt[BlockTableRecord.ModelSpace]);
            }
            foreach (var e in root.Elements("plotsettings"))
            {
                var ps = new PlotSettings(Str(e, "model") == "true") { PlotSettingsName = Str(e, "name"), CanonicalMediaName = Str(e, "media") };
                ps.AddToPlotSettingsDictionary(this);
            }
        }

        private void ReadEntity(XElement e, BlockTableRecord owner)
        {
            Entity ent;
            switch (e.Name.LocalName)
            {
                case "line":
                    ent = new Line(Pt(e, "x1", "y1", "z1"), Pt(e, "x2", "y2", "z2"));
                    break;
                case "circle":
                    ent = new Circle(Pt(e, "x", "y", "z"), Vector3d.ZAxis, Num(e, "r"));
                    break;
                case "polyline":
                    var pl = new Polyline { Closed = Str(e, "closed") == "true" };
                    foreach (var v in e.Elements("vertex"))
                    {
                        pl.AddVertexAt(pl.NumberOfVertices, new Point2d(Num(v, "x"), Num(v, "y")), Num(v, "bulge"), Num(v, "sw"), Num(v, "ew"));
                    }
                    ent = pl;
                    break;
                case "text":
                    ent = new DBText { Position = Pt(e, "x", "y", "z"), TextString = Str(e, "text"), Height = Num(e, "height", 2.5) };
                    break;
                case "attdef":
                    ent = new AttributeDefinition
                    {
                        Position = Pt(e, "x", "y", "z"), Tag = Str(e, "tag"), Prompt = Str(e, "prompt"), TextString = Str(e, "text"),
                        Height = Num(e, "height", 2.5), Constant = Str(e, "constant") == "true"
                    };
                    break;
                case "table":
                    var table = new Table { TableStyleName = Str(e, "style"), Position = Pt(e, "x", "y", "z") };
                    table.SetSize((int)Num(e, "rows"), (int)Num(e, "cols"));
                    foreach (var c in e.Elements("cell")) table.Cells[(int)Num(c, "row"), (int)Num(c, "col")].TextString = Str(c, "text");
                    ent = table;
                    break;
                case "insert":
                    var def = (BlockTableRecord)((BlockTable)BlockTableId.Target)[Str(e, "block")].Target;
                    var br = new BlockReference(Pt(e, "x", "y", "z"), def.ObjectId) { Rotation = Num(e, "rotation"), ScaleFactors = new Scale3d(Num(e, "scale", 1)) };
                    foreach (var v in e.Elements("value"))
                    {
                        var pd = def.DynamicProperties.FirstOrDefault(d => d.Name == Str(v, "name"));
                        br.PropertyValues[Str(v, "name")] = Val(v.Value, pd != null && pd.Value is double);
                    }
                    ent = br;
                    break;
                default:
                    throw new Runtime.Exception(ErrorStatus.BadDwgFile, "unknown element " + e.Name);
            }
            if (e.Attribute("layer") != null) ent.Layer = Str(e, "layer");
            EnsureLayer(ent.Layer);
            owner.AppendEntity(ent);
            ReadXData(e, ent);
            if (ent is BlockReference r)
            {
                foreach (var a in e.Elements("attrib"))
                {
                    var att = new AttributeReference { Tag = Str(a, "tag"), TextString = Str(a, "text"), Position = Pt(a, "x", "y", "z"), Height = Num(a, "height", 2.5) };
                    r.AttributeCollection.AppendAttribute(att);
                    ReadXData(a, att);
                }
            }
        }

        private XElement WriteBlock(BlockTableRecord btr)
        {
            var e = new XElement("block", new XAttribute("name", btr.Name));
            if (!btr.Origin.IsEqualTo(Point3d.Origin)) e.Add(XY(btr.Origin, "x", "y", "z"));
            foreach (var p in btr.DynamicProperties)
            {
                bool isDouble = p.Value is double;
                e.Add(new XElement("property", new XAttribute("name", p.Name), new XAttribute("value", S(p.Value)),
                    new XAttribute("type", isDouble ? "double" : "string"), new XAttribute("readonly", p.ReadOnly ? "true" : "false"),
                    p.AllowedValues.Select(a => new XElement("allowed", S(a)))));
            }
            WriteXData(e, btr);
            foreach (var id in btr) e.Add(WriteEntity((Entity)id.Target));
            return e;
        }

        private XElement WriteEntity(Entity ent)
        {
            XElement e;
            switch (ent)
            {
                case Line l:
                    e = new XElement("line", XY(l.StartPoint, "x1", "y1", "z1"), XY(l.EndPoint, "x2", "y2", "z2"));
                    break;
                case Circle c:
                    e = new XElement("circle", XY(c.Center, "x", "y", "z"), new XAttribute("r", S(c.Radius)));
                    break;
                case Polyline pl:
                    e = new XElement("polyline", new XAttribute("closed", pl.Closed ? "true" : "false"));
                    for (int i = 0; i < pl.NumberOfVertices; i++)
                    {
                        var p = pl.GetPoint2dAt(i);
                        e.Add(new XElement("vertex", new XAttribute("x", S(p.X)), new XAttribute("y", S(p.Y)), new XAttribute("bulge", S(pl.GetBulgeAt(i))),
                            new XAttribute("sw", S(pl.GetStartWidthAt(i))), new XAttribute("ew", S(pl.GetEndWidthAt(i)))));
                    }
                    break;
                case AttributeDefinition ad:
                    e = new XElement("attdef", new XAttribute("tag", ad.Tag), new XAttribute("prompt", ad.Prompt), new XAttribute("text", ad.TextString),
                        XY(ad.Position, "x", "y", "z"), new XAttribute("height", S(ad.Height)), new XAttribute("constant", ad.Constant ? "true" : "false"));
                    break;
                case DBText t:
                    e = new XElement("text", XY(t.Position, "x", "y", "z"), new XAttribute("height", S(t.Height)), new XAttribute("text", t.TextString));
                    break;
                case Table t:
                    e = new XElement("table", new XAttribute("style", t.TableStyleName), new XAttribute("rows", t.Rows.Count), new XAttribute("cols", t.Columns.Count), XY(t.Position, "x", "y", "z"));
                    for (int r = 0; r < t.Rows.Count; r++)
                    {
                        for (int c = 0; c < t.Columns.Count; c++)
                        {
                            var cell = t.RowCells[r][c];
                            if (cell != null && cell.TextString != "") e.Add(new XElement("cell", new XAttribute("row", r), new XAttribute("col", c), new XAttribute("text", cell.TextString)));
                        }
                    }
                    break;
                case BlockReference br:
                    e = new XElement("insert", new XAttribute("block", br.Name), XY(br.Position, "x", "y", "z"),
                        new XAttribute("rotation", S(br.Rotation)), new XAttribute("scale", S(br.ScaleFactors.X)));
                    foreach (var v in br.PropertyValues) e.Add(new XElement("value", new XAttribute("name", v.Key), S(v.Value)));
                    foreach (var id in br.AttributeCollection)
                    {
                        var att = (AttributeReference)id.Target;
                        var a = new XElement("attrib", new XAttribute("tag", att.Tag), new XAttribute("text", att.TextString), XY(att.Position, "x", "y", "z"), new XAttribute("height", S(att.Height)));
                        WriteXData(a, att);
                        e.Add(a);
                    }
                    break;
                default:
                    throw new Runtime.Exception(ErrorStatus.NotApplicable, "cannot write " + ent.GetType().Name);
            }
            if (ent.Layer != "0") e.Add(new XAttribute("layer", ent.Layer));
            WriteXData(e, ent);
            return e;
        }

        private static void ReadXData(XElement e, DBObject obj)
        {
            foreach (var x in e.Elements("xdata"))
            {
                var rb = new ResultBuffer(new TypedValue(1001, Str(x, "app")));
                foreach (var v in x.Elements("value"))
                {
                    int code = (int)Num(v, "code");
                    object value = code == 1040 ? double.Parse(v.Value, Inv) : code >= 1070 && code <= 1071 ? (object)int.Parse(v.Value, Inv) : v.Value;
                    rb.Add(new TypedValue(code, value));
                }
                obj.XData = rb;
            }
        }

        private static void WriteXData(XElement e, DBObject obj)
        {
            foreach (var app in obj.XDataApps)
            {
                e.Add(new XElement("xdata", new XAttribute("app", app.Key),
                    app.Value.Select(v => new XElement("value", new XAttribute("code", v.TypeCode), S(v.Value)))));
            }
        }

        internal void EnsureLayer(string name)
        {
            var lt = (LayerTable)LayerTableId.Target;
            if (!lt.Has(name)) lt.Add(new LayerTableRecord { Name = name });
        }

        internal void EnsureRegApp(string name)
        {
            var rt = (RegAppTable)RegAppTableId.Target;
            if (!rt.Has(name)) rt.Add(new RegAppTableRecord { Name = name });
        }

        private static string Str(XElement e, string name) { return (string)e.Attribute(name) ?? ""; }

        private static double Num(XElement e, string name, double fallback = 0)
        {
            var a = e.Attribute(name);
            return a == null ? fallback : double.Parse(a.Value, Inv);
        }

        private static Point3d Pt(XElement e, string x, string y, string z) { return new Point3d(Num(e, x), Num(e, y), Num(e, z)); }

        private static object Val(string text, bool isDouble) { return isDouble ? (object)double.Parse(text, Inv) : text; }

        private static string S(object value) { return Convert.ToString(value, Inv); }

        private static IEnumerable<XAttribute> XY(Point3d p, string x, string y, string z)
        {
            yield return new XAttribute(x, S(p.X));
            yield return new XAttribute(y, S(p.Y));
            if (p.Z != 0) yield return new XAttribute(z, S(p.Z));
        }

        /// <summary>
        /// Copies block records (with their entities, attribute definitions, dynamic properties and
        /// extended data) into this drawing's block table, or entities (with the layers and blocks they
        /// use) into the block record that owns the copies, in the owner's drawing.
        /// </summary>
        public void WblockCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, DuplicateRecordCloning cloning, bool deferTranslation)
        {
            // deferTranslation is ignored in this stub, and the copies are made at once, unlike
            // AutoCAD, which can leave the translation of object references until later when this
            // flag is true.
            CloneInto(identifiers, id, mapping, cloning);
        }

        /// <summary>Copies entities inside this drawing into the given block record.</summary>
        public void DeepCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, bool deferTranslation)
        {
            // deferTranslation is ignored, and duplicate block records are always kept as they
            // are, the same as the Ignore mode.
            CloneInto(identifiers, id, mapping, DuplicateRecordCloning.Ignore);
        }

        private static void CloneInto(ObjectIdCollection identifiers, ObjectId ownerId, IdMapping mapping, DuplicateRecordCloning cloning)
        {
            var dest = ownerId.Database;
            var owner = ownerId.Target;
            foreach (var source in identifiers)
            {
                var obj = source.Target;
                ObjectId copy;
                if (obj is BlockTableRecord btr) copy = CloneBlock(btr, dest, mapping, cloning);
                else if (obj is Entity ent && owner is BlockTableRecord space) copy = CloneEntity(ent, space, mapping, cloning);
                else throw new Runtime.Exception(ErrorStatus.NotApplicable, "cannot clone " + obj?.GetType().Name);
                mapping.Map[source] = copy;
            }
        }

        private static ObjectId CloneBlock(BlockTableRecord source, Database dest, IdMapping mapping, DuplicateRecordCloning cloning)
        {
            var bt = (BlockTable)dest.BlockTableId.Target;
            // Any mode other than Replace keeps the existing record of that name and returns its
            // id in this stub, so MangleName makes no renamed copy, unlike AutoCAD, which gives
            // the incoming record a mangled name.
            if (bt.Has(source.Name) && cloning != DuplicateRecordCloning.Replace && bt[source.Name] != source.ObjectId) return bt[source.Name];
            if (bt.Has(source.Name) && cloning == DuplicateRecordCloning.Replace) bt[source.Name].Target.Erase(true);
            var copy = (BlockTableRecord)source.CloneShallow();
            bt.Add(copy);
            foreach (var app in source.XDataApps) dest.EnsureRegApp(app.Key);
            foreach (var id in source) CloneEntity((Entity)id.Target, copy, mapping, cloning);
            return copy.ObjectId;
        }

        private static ObjectId CloneEntity(Entity source, BlockTableRecord owner, IdMapping mapping, DuplicateRecordCloning cloning)
        {
            var dest = owner.Database;
            var copy = (Entity)source.CloneShallow();
            dest.EnsureLayer(copy.Layer);
            foreach (var app in source.XDataApps) dest.EnsureRegApp(app.Key);
            var br = copy as BlockReference;
            if (br != null && source.Database != dest)
            {
                br.BlockTableRecord = CloneBlock((BlockTableRecord)((BlockReference)source).BlockTableRecord.Target, dest, mapping, cloning);
            }
            owner.AppendEntity(copy);
            mapping.Map[source.ObjectId] = copy.ObjectId;
            if (br != null)
            {
                foreach (var id in ((BlockReference)source).AttributeCollection)
                {
                    var att = (AttributeReference)id.Target.CloneShallow();
                    br.AttributeCollection.AppendAttribute(att);
                }
            }
            return copy.ObjectId;
        }
    }
}
