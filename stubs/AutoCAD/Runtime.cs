// Stand-in for AutoCAD's runtime, written from this project's calls: only the types and members
// the plug-in, its example and its tests use. Not AutoCAD; see README.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>Marks a method as a command of the host's command line.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }

    /// <summary>What the host calls when it loads and unloads the plug-in.</summary>
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    public enum ErrorStatus
    {
        OK = 0,
        NoActiveTransactions,
        WasErased,
        KeyNotFound,
        DuplicateRecordName,
        InvalidInput,
        FileNotFound,
        BadDwgFile,
        NotApplicable
    }

    public class Exception : System.Exception
    {
        public Exception(ErrorStatus status) : base(status.ToString()) { ErrorStatus = status; }
        public Exception(ErrorStatus status, string message) : base(status + ": " + message) { ErrorStatus = status; }
        public ErrorStatus ErrorStatus { get; }
    }

    /// <summary>The runtime class of an object: its class name and DXF name.</summary>
    public sealed class RXClass
    {
        internal RXClass(string name, string dxfName) { Name = name; DxfName = dxfName; }
        public string Name { get; }
        public string DxfName { get; }
        public override string ToString() { return Name; }
    }

    public abstract class DisposableWrapper : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            DisposeCore();
        }

        protected virtual void DisposeCore() { }
    }

    public abstract class RXObject : DisposableWrapper
    {
        private static readonly Dictionary<Type, RXClass> classes = new Dictionary<Type, RXClass>();

        /// <summary>Gives one class object per type, so classes compare by reference.</summary>
        public static RXClass GetClass(Type type)
        {
            lock (classes)
            {
                if (!classes.TryGetValue(type, out var cls))
                {
                    var names = ClassNames(type);
                    cls = new RXClass(names.Item1, names.Item2);
                    classes.Add(type, cls);
                }
                return cls;
            }
        }

        private static Tuple<string, string> ClassNames(Type type)
        {
            switch (type.Name)
            {
                case "Polyline": return Tuple.Create("AcDbPolyline", "LWPOLYLINE");
                case "BlockReference": return Tuple.Create("AcDbBlockReference", "INSERT");
                case "Table": return Tuple.Create("AcDbTable", "ACAD_TABLE");
                case "Line": return Tuple.Create("AcDbLine", "LINE");
                case "Circle": return Tuple.Create("AcDbCircle", "CIRCLE");
                case "DBText": return Tuple.Create("AcDbText", "TEXT");
                case "AttributeDefinition": return Tuple.Create("AcDbAttributeDefinition", "ATTDEF");
                case "AttributeReference": return Tuple.Create("AcDbAttribute", "ATTRIB");
                case "BlockTableRecord": return Tuple.Create("AcDbBlockTableRecord", "BLOCK_RECORD");
                case "LayerTableRecord": return Tuple.Create("AcDbLayerTableRecord", "LAYER");
                case "RegAppTableRecord": return Tuple.Create("AcDbRegAppTableRecord", "APPID");
                case "DBDictionary": return Tuple.Create("AcDbDictionary", "DICTIONARY");
                case "Layout": return Tuple.Create("AcDbLayout", "LAYOUT");
                case "PlotSettings": return Tuple.Create("AcDbPlotSettings", "PLOTSETTINGS");
                default: return Tuple.Create("AcDb" + type.Name, type.Name.ToUpperInvariant());
            }
        }
    }
}

namespace Autodesk.AutoCAD.Internal
{
    public static class Utils
    {
        /// <summary>Undo marks have nothing to undo here; the last one set is kept.</summary>
        public static bool UndoMark { get; private set; }

        public static void SetUndoMark(bool flag) { UndoMark = flag; }
    }
}

namespace Autodesk.AutoCAD.Interop
{
    /// <summary>The host's COM application object: only the zoom the project calls.</summary>
    public class AcadApplication
    {
        /// <summary>Counts the zooms; there is no view to change.</summary>
        public int ZoomCount { get; private set; }

        public void ZoomExtents() { ZoomCount++; }
    }
}

// The project imports these namespaces and uses nothing from them; a namespace needs a type to exist.
namespace Autodesk.AutoCAD.Interop.Common { internal static class Namespace { } }
namespace Autodesk.AutoCAD.GraphicsInterface { internal static class Namespace { } }
namespace Autodesk.AutoCAD.ApplicationServices.PreferencesFiles { internal static class Namespace { } }

namespace Autodesk.AutoCAD.Colors
{
    /// <summary>Named by the project's imports only.</summary>
    public sealed class Color { }
}
