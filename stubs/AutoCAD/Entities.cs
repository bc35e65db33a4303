// Stand-in for AutoCAD's entities, written from this project's calls: curves with their geometry
// and intersections, blocks with attributes and dynamic properties, tables, layouts and plot
// settings. Not AutoCAD; see README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// Imitates entity types of the AutoCAD .NET API: curves yield line and arc pieces in the XY
    /// plane, which IntersectWith and the polyline distance methods measure; block references look
    /// up attributes and dynamic property values through their block record; and tables, plot
    /// settings and layouts hold plain values, so this geometry proves nothing about how AutoCAD
    /// computes it.
    /// </summary>
    public enum SegmentType { Line = 0, Arc = 1, Coincident = 2, Point = 3, Empty = 4 }
    public enum Intersect { OnBothOperands = 0, ExtendThis = 1, ExtendArgument = 2, ExtendBoth = 3 }
    public enum AnnotativeStates { False = 0, True = 1, NotApplicable = 2 }

    public enum CellAlignment
    {
        TopLeft = 1, TopCenter = 2, TopRight = 3, MiddleLeft = 4, MiddleCenter = 5, MiddleRight = 6,
        BottomLeft = 7, BottomCenter = 8, BottomRight = 9
    }

    public abstract class Entity : DBObject
    {
        private readonly List<ObjectContext> contexts = new List<ObjectContext>();

        public string Layer { get; set; } = "0";
        public AnnotativeStates Annotative { get; set; } = AnnotativeStates.False;

        /// <summary>
        /// An entity that does not override this, such as MText, stays where it is in this stub,
        /// unlike AutoCAD, where TransformBy transforms every entity's geometry.
        /// </summary>
        public virtual void TransformBy(Matrix3d transform) { }

        public void AddContext(ObjectContext context) { if (!contexts.Contains(context)) contexts.Add(context); }

        /// <summary>The pieces (lines and arcs) the entity is drawn with, for intersections.</summary>
        internal virtual IEnumerable<Piece> Pieces() { return Enumerable.Empty<Piece>(); }

        /// <summary>Adds the points where the two entities cross. Only OnBothOperands is kept here.</summary>
        public void IntersectWith(Entity entity, Intersect intersectType, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker)
        {
            // The graphic system markers are ignored in this stub, and an entity that yields no
            // pieces, such as a block reference, never reports a crossing, unlike AutoCAD, which
            // intersects a block reference through the entities it shows.
            var found = new List<Point3d>();
            foreach (var a in Pieces())
            {
                foreach (var b in entity.Pieces())
                {
                    foreach (var p in Piece.Cross(a, b))
                    {
                        if (!found.Any(f => f.DistanceTo(p) < 1e-7)) found.Add(p);
                    }
                }
            }
            points.AddRange(found);
        }
    }

    /// <summary>A line piece (Radius 0) or an arc piece of a curve, in the XY plane.</summary>
    internal sealed class Piece
    {
        public Point3d Start, End, Center;
        public double Radius, StartAngle, Sweep; // sweep signed, counter-clockwise positive

        public static Piece Line(Point3d a, Point3d b) { return new Piece { Start = a, End = b }; }

        public static Piece Arc(Point3d center, double radius, double startAngle, double sweep)
        {
            return new Piece
            {
                Center = center, Radius = radius, StartAngle = startAngle, Sweep = sweep,
                Start = new Point3d(center.X + radius * Math.Cos(startAngle), center.Y + radius * Math.Sin(startAngle), 0),
                End = new Point3d(center.X + radius * Math.Cos(startAngle + sweep), center.Y + radius * Math.Sin(startAngle + sweep), 0)
            };
        }

        public bool IsArc => Radius > 0;
        public double Length => IsArc ? Math.Abs(Sweep) * Radius : Start.DistanceTo(End);

        public Point3d PointAt(double dist)
        {
            if (IsArc)
            {
                double a = StartAngle + Math.Sign(Sweep) * dist / Radius;
                return new Point3d(Center.X + Radius * Math.Cos(a), Center.Y + Radius * Math.Sin(a), 0);
            }
            double t = Length == 0 ? 0 : dist / Length;
            return new Point3d(Start.X + (End.X - Start.X) * t, Start.Y + (End.Y - Start.Y) * t, Start.Z + (End.Z - Start.Z) * t);
        }

        /// <summary>Distance along the piece to the point, or null when the point is off it.</summary>
        public double? DistTo(Point3d p, double tol)
        {
            if (IsArc)
            {
                double r = Math.Sqrt((p.X - Center.X) * (p.X - Center.X) + (p.Y - Center.Y) * (p.Y - Center.Y));
                if (Math.Abs(r - Radius) > tol) return null;
                double t = Along(Math.Atan2(p.Y - Center.Y, p.X - Center.X));
                if (t < -tol / Radius || t > Math.Abs(Sweep) + tol / Radius) return null;
                return Math.Max(0, Math.Min(Math.Abs(Sweep), t)) * Radius;
            }
            double len = Length;
            if (len == 0) return p.DistanceTo(Start) <= tol ? 0 : (double?)null;
            double dx = (End.X - Start.X) / len, dy = (End.Y - Start.Y) / len;
            double s = (p.X - Start.X) * dx + (p.Y - Start.Y) * dy;
            double off = Math.Abs((p.X - Start.X) * dy - (p.Y - Start.Y) * dx);
            if (off > tol || s < -tol || s > len + tol) return null;
            return Math.Max(0, Math.Min(len, s));
        }

        /// <summary>How far, as an angle along the sweep, the given angle lies from the start.</summary>
        private double Along(double angle)
        {
            double d = Sweep >= 0 ? angle - StartAngle : StartAngle - angle;
            d %= 2 * Math.PI;
            if (d < 0) d += 2 * Math.PI;
            // a point just before the start reads as almost a full turn: take it as slightly negative
            if (d > Math.Abs(Sweep) && d > Math.PI + Math.Abs(Sweep) / 2) d -= 2 * Math.PI;
            return d;
        }

        private bool OnArc(Point3d p) { double t = Along(Math.Atan2(p.Y - Center.Y, p.X - Center.X)); return t >= -1e-9 && t <= Math.Abs(Sweep) + 1e-9; }

        private bool OnLine(Point3d p)
        {
            double len = Length;
            if (len == 0) return false;
            double s = ((p.X - Start.X) * (End.X - Start.X) + (p.Y - Start.Y) * (End.Y - Start.Y)) / (len * len);
            return s >= -1e-9 && s <= 1 + 1e-9;
        }

        private bool Holds(Point3d p) { return IsArc ? OnArc(p) : OnLine(p); }

        public static IEnumerable<Point3d> Cross(Piece a, Piece b)
        {
            IEnumerable<Point3d> candidates;
            if (!a.IsArc && !b.IsArc) candidates = LineLine(a, b);
            else if (!a.IsArc) candidates = LineCircle(a, b);
            else if (!b.IsArc) candidates = LineCircle(b, a);
            else candidates = CircleCircle(a, b);
            return candidates.Where(p => a.Holds(p) && b.Holds(p)).ToList();
        }

        private static IEnumerable<Point3d> LineLine(Piece a, Piece b)
        {
            double d1x = a.End.X - a.Start.X, d1y = a.End.Y - a.Start.Y, d2x = b.End.X - b.Start.X, d2y = b.End.Y - b.Start.Y;
            double den = d1x * d2y - d1y * d2x;
            if (Math.Abs(den) < 1e-12) yield break;
            double t = ((b.Start.X - a.Start.X) * d2y - (b.Start.Y - a.Start.Y) * d2x) / den;
            yield return new Point3d(a.Start.X + t * d1x, a.Start.Y + t * d1y, 0);
        }

        private static IEnumerable<Point3d> LineCircle(Piece line, Piece circle)
        {
            double dx = line.End.X - line.Start.X, dy = line.End.Y - line.Start.Y;
            double fx = line.Start.X - circle.Center.X, fy = line.Start.Y - circle.Center.Y;
            double a = dx * dx + dy * dy, b = 2 * (fx * dx + fy * dy), c = fx * fx + fy * fy - circle.Radius * circle.Radius;
            if (a == 0) yield break;
            double disc = b * b - 4 * a * c;
            if (disc < -1e-12) yield break;
            disc = Math.Sqrt(Math.Max(0, disc));
            double t1 = (-b - disc) / (2 * a), t2 = (-b + disc) / (2 * a);
            yield return new Point3d(line.Start.X + t1 * dx, line.Start.Y + t1 * dy, 0);
            if (disc > 1e-12) yield return new Point3d(line.Start.X + t2 * dx, line.Start.Y + t2 * dy, 0);
        }

        private static IEnumerable<Point3d> CircleCircle(Piece a, Piece b)
        {
            double dx = b.Center.X - a.Center.X, dy = b.Center.Y - a.Center.Y;
            double d = Math.Sqrt(dx * dx + dy * dy);
            if (d < 1e-12 || d > a.Radius + b.Radius + 1e-9 || d < Math.Abs(a.Radius - b.Radius) - 1e-9) yield break;
            double l = (a.Radius * a.Radius - b.Radius * b.Radius + d * d) / (2 * d);
            double h = Math.Sqrt(Math.Max(0, a.Radius * a.Radius - l * l));
            double mx = a.Center.X + l * dx / d, my = a.Center.Y + l * dy / d;
            yield return new Point3d(mx + h * dy / d, my - h * dx / d, 0);
            if (h > 1e-12) yield return new Point3d(mx - h * dy / d, my + h * dx / d, 0);
        }
    }

    public abstract class Curve : Entity { }

    public class Line : Curve
    {
        public Line() { }
        public Line(Point3d start, Point3d end) { StartPoint = start; EndPoint = end; }
        public Point3d StartPoint { get; set; }
        public Point3d EndPoint { get; set; }
        public double Length => StartPoint.DistanceTo(EndPoint);
        public override void TransformBy(Matrix3d m) { StartPoint = m.Apply(StartPoint); EndPoint = m.Apply(EndPoint); }
        internal override IEnumerable<Piece> Pieces() { yield return Piece.Line(StartPoint, EndPoint); }
    }

    public class Circle : Curve
    {
        public Circle() { }
        public Circle(Point3d center, Vector3d normal, double radius) { Center = center; Normal = normal; Radius = radius; }
        public Point3d Center { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        public double Radius { get; set; }
        /// <summary>
        /// The normal is left unchanged in this stub even when the matrix rotates the circle out of
        /// its plane, unlike AutoCAD, which transforms the normal with the center.
        /// </summary>
        public override void TransformBy(Matrix3d m) { Radius *= m.ScaleFactor; Center = m.Apply(Center); }
        internal override IEnumerable<Piece> Pieces() { yield return Piece.Arc(Center, Radius, 0, 2 * Math.PI); }
    }

    /// <summary>A lightweight polyline: vertices with bulges (arcs) and widths.</summary>
    public class Polyline : Curve
    {
        private class Vertex
        {
            public Point2d Point;
            public double Bulge, StartWidth, EndWidth;
        }

        private List<Vertex> vertices = new List<Vertex>();

        public Polyline() { }

        public int NumberOfVertices => vertices.Count;
        public bool Closed { get; set; }
        public double Elevation { get; set; }

        public void AddVertexAt(int index, Point2d point, double bulge, double startWidth, double endWidth)
        {
            vertices.Insert(index, new Vertex { Point = point, Bulge = bulge, StartWidth = startWidth, EndWidth = endWidth });
        }

        private Vertex V(int index)
        {
            if (index < 0 || index >= vertices.Count) throw new Runtime.Exception(ErrorStatus.InvalidInput, "vertex " + index);
            return vertices[index];
        }

        public Point2d GetPoint2dAt(int index) { return V(index).Point; }
        public Point3d GetPoint3dAt(int index) { var p = V(index).Point; return new Point3d(p.X, p.Y, Elevation); }
        public double GetBulgeAt(int index) { return V(index).Bulge; }
        public double GetStartWidthAt(int index) { return V(index).StartWidth; }
        public double GetEndWidthAt(int index) { return V(index).EndWidth; }

        private int SegmentCount => vertices.Count < 2 ? 0 : (Closed ? vertices.Count : vertices.Count - 1);

        public SegmentType GetSegmentType(int index)
        {
            if (vertices.Count == 1 && index == 0) return SegmentType.Point;
            if (index < 0 || index >= SegmentCount) return SegmentType.Empty;
            var a = vertices[index].Point;
            var b = vertices[(index + 1) % vertices.Count].Point;
            if (a.GetDistanceTo(b) < 1e-12) return SegmentType.Coincident;
            return vertices[index].Bulge != 0 ? SegmentType.Arc : SegmentType.Line;
        }

        /// <summary>The straight segment between the two vertices; for an arc, its chord.</summary>
        public LineSegment3d GetLineSegmentAt(int index)
        {
            if (index < 0 || index >= SegmentCount) throw new Runtime.Exception(ErrorStatus.InvalidInput, "segment " + index);
            return new LineSegment3d(GetPoint3dAt(index), GetPoint3dAt((index + 1) % vertices.Count));
        }

        /// <summary>The arc of the segment; a segment with no bulge gives a degenerate arc at its start.</summary>
        public CircularArc2d GetArcSegment2dAt(int index)
        {
            if (index < 0 || index >= SegmentCount) throw new Runtime.Exception(ErrorStatus.InvalidInput, "segment " + index);
            var piece = SegmentPiece(index);
            if (!piece.IsArc) return new CircularArc2d(vertices[index].Point, 0, 0, 0, false);
            return new CircularArc2d(new Point2d(piece.Center.X, piece.Center.Y), piece.Radius, piece.StartAngle,
                                     piece.StartAngle + piece.Sweep, piece.Sweep < 0);
        }

        private Piece SegmentPiece(int index)
        {
            var a = GetPoint3dAt(index);
            var b = GetPoint3dAt((index + 1) % vertices.Count);
            double bulge = vertices[index].Bulge;
            double c = a.DistanceTo(b);
            if (bulge == 0 || c < 1e-12) return Piece.Line(a, b);
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double h = c * (1 - bulge * bulge) / (4 * bulge);
            var center = new Point3d((a.X + b.X) / 2 - dy / c * h, (a.Y + b.Y) / 2 + dx / c * h, Elevation);
            double radius = c * (1 + bulge * bulge) / (4 * Math.Abs(bulge));
            return Piece.Arc(center, radius, Math.Atan2(a.Y - center.Y, a.X - center.X), 4 * Math.Atan(bulge));
        }

        internal override IEnumerable<Piece> Pieces()
        {
            for (int i = 0; i < SegmentCount; i++) yield return SegmentPiece(i);
        }

        public double Length => Pieces().Sum(p => p.Length);

        public Point3d EndPoint => Closed ? GetPoint3dAt(0) : GetPoint3dAt(vertices.Count - 1);

        public Point3d GetPointAtDist(double dist)
        {
            double total = Length;
            if (dist < -1e-9 || dist > total + 1e-9) throw new Runtime.Exception(ErrorStatus.InvalidInput, "distance " + dist);
            foreach (var p in Pieces())
            {
                if (dist <= p.Length) return p.PointAt(Math.Max(0, dist));
                dist -= p.Length;
            }
            return EndPoint;
        }

        public double GetDistAtPoint(Point3d point)
        {
            double before = 0;
            foreach (var p in Pieces())
            {
                var d = p.DistTo(point, 1e-6 * Math.Max(1, p.Length));
                if (d != null) return before + d.Value;
                before += p.Length;
            }
            throw new Runtime.Exception(ErrorStatus.InvalidInput, "point not on curve");
        }

        /// <summary>
        /// Only the vertex points move in this stub: the elevation stays and bulges keep their sign
        /// under a mirroring matrix, unlike AutoCAD, which updates the elevation and normal and
        /// flips the arcs so a mirrored polyline keeps its shape.
        /// </summary>
        public override void TransformBy(Matrix3d m)
        {
            foreach (var v in vertices)
            {
                var p = m.Apply(new Point3d(v.Point.X, v.Point.Y, Elevation));
                v.Point = new Point2d(p.X, p.Y);
            }
        }

        internal override DBObject CloneShallow()
        {
            var copy = (Polyline)base.CloneShallow();
            copy.vertices = vertices.Select(v => new Vertex { Point = v.Point, Bulge = v.Bulge, StartWidth = v.StartWidth, EndWidth = v.EndWidth }).ToList();
            return copy;
        }
    }

    public class DBText : Entity
    {
        public Point3d Position { get; set; }
        public string TextString { get; set; } = "";
        public double Height { get; set; } = 2.5;
        public double Rotation { get; set; }
        /// <summary>
        /// Rotation is left unchanged in this stub when the matrix rotates, unlike AutoCAD, which
        /// turns the text with the transform.
        /// </summary>
        public override void TransformBy(Matrix3d m) { Position = m.Apply(Position); Height *= m.ScaleFactor; }
    }

    public class MText : Entity
    {
        public string Contents { get; set; } = "";
    }

    public class AttributeDefinition : DBText
    {
        public AttributeDefinition() { }

        /// <summary>
        /// The style argument is ignored in this stub, unlike AutoCAD, which uses it as the text
        /// style of the definition.
        /// </summary>
        public AttributeDefinition(Point3d position, string text, string tag, string prompt, ObjectId style)
        {
            Position = position; TextString = text; Tag = tag; Prompt = prompt;
        }

        public string Tag { get; set; } = "";
        public string Prompt { get; set; } = "";
        public bool Constant { get; set; }
        public bool Invisible { get; set; }
    }

    public class AttributeReference : DBText
    {
        public string Tag { get; set; } = "";
        public bool Invisible { get; set; }
        /// <summary>
        /// Always false in this stub, unlike AutoCAD, which gives true for a multiline attribute.
        /// </summary>
        public bool IsMTextAttribute => false;
        /// <summary>
        /// A new MText is built from TextString on each read, so changing its contents does not
        /// change the attribute.
        /// </summary>
        public MText MTextAttribute => new MText { Contents = TextString };

        /// <summary>Takes the definition's tag, text and look, placed by the reference's transform.</summary>
        public void SetAttributeFromBlock(AttributeDefinition definition, Matrix3d blockTransform)
        {
            Tag = definition.Tag;
            TextString = definition.TextString;
            Invisible = definition.Invisible;
            Layer = definition.Layer;
            // Rotation is copied from the definition without the reference's rotation, unlike
            // AutoCAD, which applies the whole block transform, rotation included, to the
            // attribute.
            Position = blockTransform.Apply(definition.Position);
            Height = definition.Height * blockTransform.ScaleFactor;
            Rotation = definition.Rotation;
        }
    }

    /// <summary>A dynamic property as the block definition declares it.</summary>
    public sealed class DynamicPropertyDefinition
    {
        public DynamicPropertyDefinition(string name, object value, bool readOnly, params object[] allowedValues)
        {
            Name = name; Value = value; ReadOnly = readOnly; AllowedValues = allowedValues ?? new object[0];
        }

        public string Name { get; }
        public object Value { get; }
        public bool ReadOnly { get; }
        public object[] AllowedValues { get; }
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>, IOwner
    {
        public const string ModelSpace = "*Model_Space";
        public const string PaperSpace = "*Paper_Space";

        private List<ObjectId> entities = new List<ObjectId>();
        private List<DynamicPropertyDefinition> dynamicProperties = new List<DynamicPropertyDefinition>();

        public Point3d Origin { get; set; }
        public ObjectId LayoutId { get; internal set; }
        public bool IsLayout => Name.StartsWith(ModelSpace, StringComparison.OrdinalIgnoreCase) || Name.StartsWith(PaperSpace, StringComparison.OrdinalIgnoreCase);

        /// <summary>The dynamic properties the definition declares (host side: the block editor).</summary>
        public IList<DynamicPropertyDefinition> DynamicProperties => dynamicProperties;

        public bool IsDynamicBlock => dynamicProperties.Count > 0;

        public bool HasAttributeDefinitions => entities.Any(id => !id.IsErased && id.Target is AttributeDefinition);

        public ObjectId AppendEntity(Entity entity)
        {
            if (db == null) throw new Runtime.Exception(ErrorStatus.NotApplicable, "the record is not in a database");
            db.AddObject(entity, ObjectId);
            entities.Add(entity.ObjectId);
            return entity.ObjectId;
        }

        void IOwner.Detach(ObjectId id) { entities.Remove(id); }

        /// <summary>References whose definition is this record, in drawings' spaces or blocks.</summary>
        public ObjectIdCollection GetBlockReferenceIds(bool directOnly, bool forceValidity)
        {
            // Both arguments are ignored in this stub, so only references whose BlockTableRecord
            // is this record are found, unlike AutoCAD, where directOnly set to false also reaches
            // references nested inside other blocks.
            var ids = new ObjectIdCollection();
            if (db == null) return ids;
            foreach (var br in db.AllObjects.OfType<BlockReference>().Where(b => !b.IsErased && b.BlockTableRecord == ObjectId).ToList())
            {
                ids.Add(br.ObjectId);
            }
            return ids;
        }

        /// <summary>References here keep their own property values, so no anonymous copies are made.</summary>
        public ObjectIdCollection GetAnonymousBlockIds() { return new ObjectIdCollection(); }

        /// <summary>Enumerates a snapshot of the live entities, so appends may happen while it runs.</summary>
        public IEnumerator<ObjectId> GetEnumerator() { return entities.Where(id => !id.IsErased).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        internal override void OnErased()
        {
            foreach (var id in entities.ToList()) id.Target?.Erase(true);
            base.OnErased();
        }

        internal override DBObject CloneShallow()
        {
            var copy = (BlockTableRecord)base.CloneShallow();
            copy.entities = new List<ObjectId>();
            copy.dynamicProperties = new List<DynamicPropertyDefinition>(dynamicProperties);
            copy.LayoutId = ObjectId.Null;
            return copy;
        }
    }

    public sealed class DynamicBlockReferenceProperty
    {
        private readonly BlockReference owner;
        private readonly DynamicPropertyDefinition definition;

        internal DynamicBlockReferenceProperty(BlockReference owner, DynamicPropertyDefinition definition)
        {
            this.owner = owner; this.definition = definition;
        }

        public string PropertyName => definition.Name;
        public bool ReadOnly => definition.ReadOnly;
        /// <summary>
        /// Gives the property name in this stub, unlike AutoCAD, which returns the description the
        /// block definition holds for the property.
        /// </summary>
        public string Description => definition.Name;

        public object[] GetAllowedValues() { return (object[])definition.AllowedValues.Clone(); }

        /// <summary>The reference's own value; setting one outside the allowed values throws.</summary>
        public object Value
        {
            get { return owner.PropertyValues.TryGetValue(definition.Name, out var v) ? v : definition.Value; }
            set
            {
                if (ReadOnly) throw new Runtime.Exception(ErrorStatus.NotApplicable, definition.Name + " is read-only");
                if (definition.AllowedValues.Length > 0 && !definition.AllowedValues.Any(a => Equals(a, value) || a.ToString() == value?.ToString()))
                {
                    throw new Runtime.Exception(ErrorStatus.InvalidInput, value + " is not allowed for " + definition.Name);
                }
                owner.PropertyValues[definition.Name] = value;
            }
        }
    }

    public class DynamicBlockReferencePropertyCollection : IEnumerable<DynamicBlockReferenceProperty>
    {
        private readonly List<DynamicBlockReferenceProperty> items;

        internal DynamicBlockReferencePropertyCollection(List<DynamicBlockReferenceProperty> list) { items = list; }
        public int Count => items.Count;
        public DynamicBlockReferenceProperty this[int index] => items[index];
        public IEnumerator<DynamicBlockReferenceProperty> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class AttributeCollection : IEnumerable<ObjectId>
    {
        private readonly BlockReference owner;
        internal List<ObjectId> Ids = new List<ObjectId>();

        internal AttributeCollection(BlockReference owner) { this.owner = owner; }

        public int Count => Ids.Count(id => !id.IsErased);

        public ObjectId AppendAttribute(AttributeReference attribute)
        {
            if (owner.Database == null) throw new Runtime.Exception(ErrorStatus.NotApplicable, "the reference is not in a database");
            owner.Database.AddObject(attribute, owner.ObjectId);
            Ids.Add(attribute.ObjectId);
            return attribute.ObjectId;
        }

        /// <summary>Enumerates a snapshot of the live attributes, so they may be erased while it runs.</summary>
        public IEnumerator<ObjectId> GetEnumerator() { return Ids.Where(id => !id.IsErased).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class BlockReference : Entity, IOwner
    {
        internal Dictionary<string, object> PropertyValues = new Dictionary<string, object>();

        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            Position = position;
            BlockTableRecord = blockTableRecord;
            AttributeCollection = new AttributeCollection(this);
        }

        public Point3d Position { get; set; }
        public double Rotation { get; set; }
        public Scale3d ScaleFactors { get; set; } = new Scale3d(1);
        public ObjectId BlockTableRecord { get; set; }
        /// <summary>
        /// Fixed at 1 in this stub, unlike AutoCAD, which derives it from the insertion units of
        /// the block and of the drawing.
        /// </summary>
        public double UnitFactor => 1.0;
        public AttributeCollection AttributeCollection { get; private set; }

        private BlockTableRecord Definition => BlockTableRecord.Target as BlockTableRecord;

        public string Name => Definition?.Name ?? "";
        public bool IsDynamicBlock => Definition != null && Definition.IsDynamicBlock;
        public ObjectId DynamicBlockTableRecord => BlockTableRecord;

        /// <summary>
        /// Only ScaleFactors.X is used, so a reference with different X, Y and Z scales gets a
        /// uniform scale in this stub, unlike AutoCAD, which scales each axis by its own factor.
        /// </summary>
        public Matrix3d BlockTransform =>
            Matrix3d.Displacement(new Vector3d(Position.X, Position.Y, Position.Z)) *
            Matrix3d.Rotation(Rotation, Vector3d.ZAxis, Point3d.Origin) *
            Matrix3d.Scaling(ScaleFactors.X, Point3d.Origin);

        public DynamicBlockReferencePropertyCollection DynamicBlockReferencePropertyCollection =>
            new DynamicBlockReferencePropertyCollection(
                (Definition?.DynamicProperties ?? new List<DynamicPropertyDefinition>())
                    .Select(d => new DynamicBlockReferenceProperty(this, d)).ToList());

        /// <summary>Moves the reference and its attributes.</summary>
        public override void TransformBy(Matrix3d m)
        {
            // Only Position and the attributes change in this stub: Rotation and ScaleFactors are
            // left as they are when the matrix rotates or scales, unlike AutoCAD, which updates
            // them.
            Position = m.Apply(Position);
            foreach (var id in AttributeCollection) ((Entity)id.Target).TransformBy(m);
        }

        void IOwner.Detach(ObjectId id) { AttributeCollection.Ids.Remove(id); }

        internal override void OnErased()
        {
            foreach (var id in AttributeCollection.Ids.ToList()) id.Target?.Erase(true);
            base.OnErased();
        }

        internal override DBObject CloneShallow()
        {
            var copy = (BlockReference)base.CloneShallow();
            copy.PropertyValues = new Dictionary<string, object>(PropertyValues);
            copy.AttributeCollection = new AttributeCollection(copy);
            return copy;
        }
    }

    public sealed class Cell
    {
        public string TextString { get; set; } = "";
        public CellAlignment? Alignment { get; set; }
        public double? TextHeight { get; set; }
    }

    public sealed class CellRange
    {
        private readonly Table table;
        internal CellRange(Table table) { this.table = table; }
        public Cell this[int row, int column] => table.CellAt(row, column);
    }

    public sealed class RowsCollection
    {
        private readonly Table table;
        internal RowsCollection(Table table) { this.table = table; }
        public int Count => table.RowCells.Count;
    }

    public sealed class ColumnsCollection
    {
        private readonly Table table;
        internal ColumnsCollection(Table table) { this.table = table; }
        public int Count => table.ColumnCount;
    }

    /// <summary>A table of text cells with a style name.</summary>
    public class Table : Entity
    {
        internal List<Cell[]> RowCells = new List<Cell[]>();
        internal int ColumnCount;

        public Table() { }

        public Point3d Position { get; set; }
        public string TableStyleName { get; set; } = "Standard";
        public RowsCollection Rows => new RowsCollection(this);
        public ColumnsCollection Columns => new ColumnsCollection(this);
        public CellRange Cells => new CellRange(this);

        public void SetSize(int rows, int columns)
        {
            ColumnCount = columns;
            while (RowCells.Count > rows) RowCells.RemoveAt(RowCells.Count - 1);
            for (int r = 0; r < RowCells.Count; r++)
            {
                var cells = RowCells[r];
                Array.Resize(ref cells, columns);
                RowCells[r] = cells;
            }
            while (RowCells.Count < rows) RowCells.Add(new Cell[columns]);
        }

        internal Cell CellAt(int row, int column)
        {
            if (row < 0 || row >= RowCells.Count || column < 0 || column >= ColumnCount)
            {
                throw new Runtime.Exception(ErrorStatus.InvalidInput, "cell " + row + "," + column);
            }
            return RowCells[row][column] ?? (RowCells[row][column] = new Cell());
        }

        /// <summary>Deletes rows from index on; the count is clamped to the rows there are.</summary>
        public void DeleteRows(int index, int count)
        {
            if (index < 0 || index >= RowCells.Count) return;
            RowCells.RemoveRange(index, Math.Min(count, RowCells.Count - index));
        }

        public override void TransformBy(Matrix3d m) { Position = m.Apply(Position); }

        internal override DBObject CloneShallow()
        {
            var copy = (Table)base.CloneShallow();
            copy.RowCells = RowCells.Select(r => r.Select(c => c == null ? null : new Cell { TextString = c.TextString, Alignment = c.Alignment, TextHeight = c.TextHeight }).ToArray()).ToList();
            return copy;
        }
    }

    public class PlotSettings : DBObject
    {
        public PlotSettings(bool modelType) { ModelType = modelType; }

        public string PlotSettingsName { get; set; } = "";
        public bool ModelType { get; set; }
        public string CanonicalMediaName { get; set; } = "";
        public string PlotConfigurationName { get; set; } = "";

        /// <summary>Takes the plot settings of another object: its page setup name, paper and device.</summary>
        public void CopyFrom(DBObject other)
        {
            if (other is PlotSettings ps)
            {
                PlotSettingsName = ps.PlotSettingsName;
                CanonicalMediaName = ps.CanonicalMediaName;
                PlotConfigurationName = ps.PlotConfigurationName;
            }
        }

        public void AddToPlotSettingsDictionary(Database database)
        {
            ((DBDictionary)database.PlotSettingsDictionaryId.Target).SetAt(PlotSettingsName, this);
        }
    }

    public class Layout : PlotSettings
    {
        public Layout() : base(false) { }

        public string LayoutName { get; set; } = "";
        public int TabOrder { get; set; }
        public ObjectId BlockTableRecordId { get; private set; }

        /// <summary>Adds the layout under its name, on the given block record, as the last tab.</summary>
        public ObjectId AddToLayoutDictionary(Database database, ObjectId blockTableRecordId)
        {
            var dict = (DBDictionary)database.LayoutDictionaryId.Target;
            if (dict.Contains(LayoutName)) throw new Runtime.Exception(ErrorStatus.DuplicateRecordName, LayoutName);
            int last = -1;
            foreach (var entry in dict) last = Math.Max(last, ((Layout)entry.Value.Target).TabOrder);
            TabOrder = last + 1;
            BlockTableRecordId = blockTableRecordId;
            dict.SetAt(LayoutName, this);
            ((BlockTableRecord)blockTableRecordId.Target).LayoutId = ObjectId;
            return ObjectId;
        }

        internal void SetBlock(ObjectId blockTableRecordId) { BlockTableRecordId = blockTableRecordId; }

        /// <summary>Erasing a layout takes it off the tabs and erases its block record with it.</summary>
        internal override void OnErased()
        {
            base.OnErased();
            BlockTableRecordId.Target?.Erase(true);
        }
    }
}
