// Stand-in for AutoCAD's application, documents and editor, written from this project's calls.
// Not AutoCAD: prompts read typed answers from standard input line by line, as the command line
// would; messages go to standard output. See README.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Windows;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        /// <summary>
        /// Only these four names and CTAB exist in this stub, and reading any other name throws;
        /// AutoCAD knows many more system variables.
        /// </summary>
        private static readonly Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "NOMUTT", 0 }, { "CMDECHO", 1 }, { "COLORTHEME", 0 }, { "WSCURRENT", "Drafting & Annotation" }
        };

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        /// <summary>The host's release: 24.0 is the 2021 release.</summary>
        public static Version Version { get; } = new Version(24, 0, 0, 0);

        public static event SystemVariableChangedEventHandler SystemVariableChanged;

        /// <summary>CTAB is the active drawing's current layout; the others are kept in a table.</summary>
        public static object GetSystemVariable(string name)
        {
            if (string.Equals(name, "CTAB", StringComparison.OrdinalIgnoreCase))
            {
                return DocumentManager.MdiActiveDocument?.Database.CurrentLayout ?? "Model";
            }
            if (!variables.TryGetValue(name, out var value)) throw new ArgumentException("unknown system variable " + name);
            return value;
        }

        public static void SetSystemVariable(string name, object value)
        {
            if (string.Equals(name, "CTAB", StringComparison.OrdinalIgnoreCase))
            {
                var db = DocumentManager.MdiActiveDocument?.Database;
                if (db == null || !((DBDictionary)db.LayoutDictionaryId.Target).Contains(value.ToString()))
                {
                    throw new ArgumentException("no layout " + value);
                }
                db.CurrentLayout = value.ToString();
            }
            else
            {
                // Any name and any value type is stored here without a check, whereas AutoCAD
                // rejects a variable it does not know.
                variables[name] = value;
            }
            SystemVariableChanged?.Invoke(null, new SystemVariableChangedEventArgs(name, true));
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;
        public static Version Version => Core.Application.Version;
        public static StatusBar StatusBar { get; } = new StatusBar();
        public static object AcadApplication { get; } = new AcadApplication();

        public static event SystemVariableChangedEventHandler SystemVariableChanged
        {
            add { Core.Application.SystemVariableChanged += value; }
            remove { Core.Application.SystemVariableChanged -= value; }
        }

        public static object GetSystemVariable(string name) { return Core.Application.GetSystemVariable(name); }
        public static void SetSystemVariable(string name, object value) { Core.Application.SetSystemVariable(name, value); }
    }

    public class SystemVariableChangedEventArgs : EventArgs
    {
        public SystemVariableChangedEventArgs(string name, bool changed) { Name = name; Changed = changed; }
        public string Name { get; }
        public bool Changed { get; }
    }

    public delegate void SystemVariableChangedEventHandler(object sender, SystemVariableChangedEventArgs e);

    public class DocumentBeginCloseEventArgs : EventArgs { }

    public delegate void DocumentBeginCloseEventHandler(object sender, DocumentBeginCloseEventArgs e);

    public enum DocumentLockMode { NotLocked = 2, Write = 4 }

    public class DocumentLock : IDisposable
    {
        private readonly Document doc;
        internal DocumentLock(Document doc) { this.doc = doc; doc.Locks++; }
        public void Dispose() { if (doc.Locks > 0) doc.Locks--; }
    }

    public class Document
    {
        internal Document(Database db, string name)
        {
            Database = db;
            Name = name;
            Editor = new Editor(this);
        }

        public Database Database { get; }
        public Editor Editor { get; }
        public string Name { get; }
        public TransactionManager TransactionManager => Database.TransactionManager;
        internal int Locks { get; set; }

        public event DocumentBeginCloseEventHandler BeginDocumentClose;

        public DocumentLock LockDocument() { return new DocumentLock(this); }

        /// <summary>Write while a lock taken by LockDocument is not yet disposed.</summary>
        public DocumentLockMode LockMode() { return Locks > 0 ? DocumentLockMode.Write : DocumentLockMode.NotLocked; }

        /// <summary>Runs the string as typed on the command line.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            // This stub runs the string at once and synchronously, splitting it on spaces and
            // ignoring the three flags; AutoCAD queues it to run after the current command ends.
            Editor.Command(command.Trim().Split(' '));
        }

        /// <summary>Closes the drawing without saving it.</summary>
        public void CloseAndDiscard()
        {
            BeginDocumentClose?.Invoke(this, new DocumentBeginCloseEventArgs());
            Core.Application.DocumentManager.Closed(this);
        }
    }

    public class DocumentCollection
    {
        private readonly List<Document> documents = new List<Document>();

        public Document MdiActiveDocument { get; set; }
        public int Count => documents.Count;

        /// <summary>Opens a drawing file and makes it the active document.</summary>
        public Document Open(string fileName)
        {
            var db = new Database(false, true);
            db.ReadDwgFile(fileName, FileShare.ReadWrite, true, "");
            return Activate(new Document(db, fileName));
        }

        /// <summary>Starts a new drawing and makes it the active document.</summary>
        public Document Add(string templateFileName)
        {
            var db = string.IsNullOrEmpty(templateFileName) ? new Database() : new Database(false, true);
            if (!string.IsNullOrEmpty(templateFileName)) db.ReadDwgFile(templateFileName, FileShare.ReadWrite, true, "");
            return Activate(new Document(db, "Drawing" + (documents.Count + 1) + ".dwg"));
        }

        private Document Activate(Document doc)
        {
            documents.Add(doc);
            MdiActiveDocument = doc;
            return doc;
        }

        internal void Closed(Document doc)
        {
            documents.Remove(doc);
            if (MdiActiveDocument == doc) MdiActiveDocument = documents.LastOrDefault();
        }

        /// <summary>Runs the callback at once: the command line is free here.</summary>
        public Task ExecuteInCommandContextAsync(Func<object, Task> callback, object data)
        {
            return callback(data);
        }
    }

    public class StatusBar
    {
        public TrayItemCollection TrayItems { get; } = new TrayItemCollection();
        /// <summary>
        /// Update does nothing in this stub; in AutoCAD it refreshes the status bar.
        /// </summary>
        public void Update() { }
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { None = 5000, Modeless = 5027, Other = 5028, OK = 5100, Keyword = -5005, Cancel = -5002, Error = -5001 }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string text) { Status = status; StringResult = text; }
        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public class PromptIntegerResult : PromptResult
    {
        internal PromptIntegerResult(PromptStatus status, int value) : base(status, null) { Value = value; }
        public int Value { get; }
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value) : base(status, null) { Value = value; }
        public Point3d Value { get; }
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) { Status = status; Value = value; }
        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public class SelectionSet
    {
        private readonly ObjectId[] ids;
        internal SelectionSet(ObjectId[] ids) { this.ids = ids; }
        public int Count => ids.Length;
        public ObjectId[] GetObjectIds() { return (ObjectId[])ids.Clone(); }
    }

    public class Keyword
    {
        internal Keyword(string globalName, string localName) { GlobalName = globalName; LocalName = localName; }
        public string GlobalName { get; }
        public string LocalName { get; }
        public string DisplayName => LocalName;
    }

    public class KeywordCollection : IEnumerable<Keyword>
    {
        private readonly List<Keyword> items = new List<Keyword>();
        public int Count => items.Count;
        public Keyword this[int index] => items[index];
        public string Default { get; set; } = "";
        public void Add(string globalName) { items.Add(new Keyword(globalName, globalName)); }
        public void Add(string globalName, string localName) { items.Add(new Keyword(globalName, localName)); }
        public IEnumerator<Keyword> GetEnumerator() { return items.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message) { Message = message; }
        public string Message { get; set; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();
        public bool AppendKeywordsToMessage { get; set; } = true;
    }

    public class PromptKeywordOptions : PromptOptions
    {
        public PromptKeywordOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
    }

    public class PromptIntegerOptions : PromptOptions
    {
        private int defaultValue;

        public PromptIntegerOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
        public bool AllowZero { get; set; } = true;
        public bool AllowNegative { get; set; } = true;
        public bool UseDefaultValue { get; set; }

        public int DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = value; UseDefaultValue = true; }
        }
    }

    public class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; } = "";
        public string MessageForRemoval { get; set; } = "";
    }

    public class JigPromptPointOptions : PromptOptions
    {
        public JigPromptPointOptions() : base("") { }
        public JigPromptPointOptions(string message) : base(message) { }
        public UserInputControls UserInputControls { get; set; }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }

    [Flags]
    public enum UserInputControls { Accept3dCoordinates = 128, NullResponseAccepted = 8, NoZeroResponseAccepted = 16, GovernedByOrthoMode = 1 }

    public enum SamplerStatus { OK = 0, NoChange = 1, Cancel = 2 }

    /// <summary>What a jig's Sampler asks for: here, a point typed as "x,y[,z]".</summary>
    public class JigPrompts
    {
        private readonly Editor editor;
        internal JigPrompts(Editor editor) { this.editor = editor; }

        public PromptPointResult AcquirePoint(JigPromptPointOptions options)
        {
            return editor.ReadPoint(options.Message);
        }

        public PromptPointResult AcquirePoint(string message) { return editor.ReadPoint(message); }
    }

    public abstract class Jig
    {
        internal abstract PromptResult Run(Editor editor);
    }

    public abstract class EntityJig : Jig
    {
        protected EntityJig(Entity entity) { Entity = entity; }

        protected Entity Entity { get; }

        protected abstract SamplerStatus Sampler(JigPrompts prompts);

        protected abstract bool Update();

        /// <summary>One sample from the typed point, then one update, as a drag that ends there.</summary>
        internal override PromptResult Run(Editor editor)
        {
            var prompts = new JigPrompts(editor);
            var status = Sampler(prompts);
            // This stub samples once and updates once. An empty line ends the drag with None and
            // the end of input ends it with Cancel, whereas AutoCAD samples again at every cursor
            // move.
            if (status == SamplerStatus.Cancel) return new PromptResult(editor.LastStatus == PromptStatus.OK ? PromptStatus.Cancel : editor.LastStatus, null);
            Update();
            return new PromptResult(PromptStatus.OK, null);
        }
    }

    /// <summary>The command line: messages to standard output, answers from standard input.</summary>
    public class Editor
    {
        private readonly Document document;
        private ObjectId[] implied;

        internal Editor(Document document) { this.document = document; }

        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;
        public int RegenCount { get; private set; }
        internal PromptStatus LastStatus { get; private set; } = PromptStatus.OK;

        public void WriteMessage(string message, params object[] parameter)
        {
            Console.Write(parameter == null || parameter.Length == 0 ? message : string.Format(message, parameter));
        }

        /// <summary>
        /// Regen only counts the calls in this stub; AutoCAD regenerates the drawing's display.
        /// </summary>
        public void Regen() { RegenCount++; }

        /// <summary>One typed line; null at the end of input.</summary>
        private static string ReadLine(string prompt)
        {
            Console.Write(prompt);
            var line = Console.In.ReadLine();
            Console.WriteLine(line ?? "*Cancel*");
            return line?.Trim();
        }

        /// <summary>
        /// A keyword in any case; an empty line takes the default, or gives None when that is allowed.
        /// Anything else asks again; the end of input cancels.
        /// </summary>
        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            // The keyword list is always appended here, even when AppendKeywordsToMessage is
            // false, which AutoCAD honours.
            string prompt = options.Message + " [" + string.Join("/", options.Keywords.Select(k => k.DisplayName)) + "]" +
                            (string.IsNullOrEmpty(options.Keywords.Default) ? "" : " <" + options.Keywords.Default + ">") + ": ";
            while (true)
            {
                var line = ReadLine(prompt);
                if (line == null) return new PromptResult(PromptStatus.Cancel, null);
                if (line.Length == 0)
                {
                    if (!string.IsNullOrEmpty(options.Keywords.Default)) return new PromptResult(PromptStatus.OK, options.Keywords.Default);
                    if (options.AllowNone) return new PromptResult(PromptStatus.None, "");
                    continue;
                }
                // Only a whole keyword name is accepted here. For example, typing "Д" for a
                // keyword "Да" asks again, whereas AutoCAD also accepts the keyword's capitalised
                // abbreviation.
                var kw = options.Keywords.FirstOrDefault(k => string.Equals(k.GlobalName, line, StringComparison.CurrentCultureIgnoreCase) ||
                                                               string.Equals(k.LocalName, line, StringComparison.CurrentCultureIgnoreCase));
                if (kw != null) return new PromptResult(PromptStatus.OK, kw.GlobalName);
                WriteMessage("\nНеверный ключ.\n");
            }
        }

        /// <summary>A whole number under the options' rules; an empty line takes the default when there is one.</summary>
        public PromptIntegerResult GetInteger(PromptIntegerOptions options)
        {
            string prompt = options.Message + (options.UseDefaultValue ? " <" + options.DefaultValue + ">" : "") + " ";
            while (true)
            {
                var line = ReadLine(prompt);
                if (line == null) return new PromptIntegerResult(PromptStatus.Cancel, 0);
                if (line.Length == 0)
                {
                    if (options.UseDefaultValue) return new PromptIntegerResult(PromptStatus.OK, options.DefaultValue);
                    if (options.AllowNone) return new PromptIntegerResult(PromptStatus.None, 0);
                    continue;
                }
                if (!int.TryParse(line, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
                {
                    WriteMessage("\nТребуется целое число.\n");
                }
                else if (value == 0 && !options.AllowZero)
                {
                    WriteMessage("\nЗначение должно быть ненулевым.\n");
                }
                else if (value < 0 && !options.AllowNegative)
                {
                    WriteMessage("\nЗначение должно быть положительным.\n");
                }
                else
                {
                    return new PromptIntegerResult(PromptStatus.OK, value);
                }
            }
        }

        internal PromptPointResult ReadPoint(string message)
        {
            while (true)
            {
                var line = ReadLine(message + " ");
                if (line == null) { LastStatus = PromptStatus.Cancel; return new PromptPointResult(PromptStatus.Cancel, Point3d.Origin); }
                if (line.Length == 0) { LastStatus = PromptStatus.None; return new PromptPointResult(PromptStatus.None, Point3d.Origin); }
                var parts = line.Split(',');
                var values = new double[3];
                bool ok = parts.Length >= 2 && parts.Length <= 3;
                for (int i = 0; ok && i < parts.Length; i++) ok = double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]);
                if (ok)
                {
                    LastStatus = PromptStatus.OK;
                    return new PromptPointResult(PromptStatus.OK, new Point3d(values[0], values[1], values[2]));
                }
                WriteMessage("\nТребуется точка.\n");
            }
        }

        /// <summary>Handles (hex) separated by spaces or commas, or ALL for the current space.</summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options)
        {
            var line = ReadLine(options.MessageForAdding + ": ");
            if (line == null) return new PromptSelectionResult(PromptStatus.Cancel, null);
            var db = document.Database;
            var ids = new List<ObjectId>();
            if (string.Equals(line, "ALL", StringComparison.OrdinalIgnoreCase))
            {
                ids.AddRange((BlockTableRecord)db.CurrentSpaceId.Target);
            }
            else
            {
                foreach (var part in line.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (long.TryParse(part, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long handle))
                    {
                        var id = new ObjectId(db, handle);
                        if (id.IsValid && !id.IsErased && !ids.Contains(id)) ids.Add(id);
                    }
                }
            }
            if (ids.Count == 0) return new PromptSelectionResult(PromptStatus.Error, null);
            return new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids.ToArray()));
        }

        public PromptSelectionResult GetSelection() { return GetSelection(new PromptSelectionOptions()); }

        /// <summary>The pickfirst set that SetImpliedSelection left; Error when there is none.</summary>
        public PromptSelectionResult SelectImplied()
        {
            var live = implied?.Where(id => id.IsValid && !id.IsErased).ToArray();
            if (live == null || live.Length == 0) return new PromptSelectionResult(PromptStatus.Error, null);
            return new PromptSelectionResult(PromptStatus.OK, new SelectionSet(live));
        }

        public void SetImpliedSelection(ObjectId[] selectedObjects) { implied = selectedObjects; }

        public PromptResult Drag(Jig jig) { return jig.Run(this); }

        /// <summary>Runs a command given as the command line would get it. ATTSYNC is the one the project sends.</summary>
        public void Command(params object[] parameter)
        {
            var args = parameter.Select(p => Convert.ToString(p, CultureInfo.InvariantCulture)).ToList();
            // This stub understands only "ATTSYNC N name" and just prints any other command,
            // whereas AutoCAD's Editor.Command runs any command.
            string name = args.Count == 0 ? "" : args[0].TrimStart('_', '.', '-').ToUpperInvariant();
            if (name == "ATTSYNC" && args.Count >= 3 && args[1].TrimStart('_').ToUpperInvariant() == "N")
            {
                AttSync(args[2]);
            }
            else
            {
                WriteMessage("Неизвестная команда \"" + string.Join(" ", args) + "\".\n");
            }
        }

        public Task CommandAsync(params object[] parameter)
        {
            Command(parameter);
            return Task.CompletedTask;
        }

        /// <summary>ATTSYNC: each reference of the block gets the definition's attributes, keeping its values by tag.</summary>
        private void AttSync(string blockName)
        {
            var db = document.Database;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                if (!bt.Has(blockName))
                {
                    WriteMessage("Блок \"" + blockName + "\" не найден.\n");
                    return;
                }
                var def = (BlockTableRecord)tr.GetObject(bt[blockName], OpenMode.ForRead);
                var attDefs = def.Cast<ObjectId>().Select(id => id.Target).OfType<AttributeDefinition>().Where(a => !a.Constant).ToList();
                foreach (ObjectId brId in def.GetBlockReferenceIds(true, false))
                {
                    var br = (BlockReference)tr.GetObject(brId, OpenMode.ForWrite);
                    var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (ObjectId attId in br.AttributeCollection)
                    {
                        var att = (AttributeReference)tr.GetObject(attId, OpenMode.ForWrite);
                        if (!values.ContainsKey(att.Tag)) values.Add(att.Tag, att.TextString);
                        att.Erase();
                    }
                    foreach (var attDef in attDefs)
                    {
                        var att = new AttributeReference();
                        att.SetAttributeFromBlock(attDef, br.BlockTransform);
                        if (values.TryGetValue(attDef.Tag, out var text)) att.TextString = text;
                        br.AttributeCollection.AppendAttribute(att);
                        tr.AddNewlyCreatedDBObject(att, true);
                    }
                }
                tr.Commit();
            }
        }
    }
}
