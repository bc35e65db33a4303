using System;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

// The tests share the host's state (active document, standard input, database, settings).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace syvavel.Tests
{
    /// <summary>What AutoCAD does around a job: the active drawing, typed answers, files.</summary>
    internal static class Host
    {
        /// <summary>Saved settings go to a temporary folder, not the user's profile.</summary>
        static Host()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "syvavel-settings"));
        }

        public static string Bin => Path.GetDirectoryName(typeof(Host).Assembly.Location);

        /// <summary>Starts a new drawing, or opens one of the test drawings, as the active document.</summary>
        public static Document NewDrawing(string testDrawing = null)
        {
            return testDrawing == null
                ? Application.DocumentManager.Add("")
                : Application.DocumentManager.Open(Path.Combine(Bin, "Drawings", testDrawing));
        }

        /// <summary>The answers typed at the prompts that follow, one a line.</summary>
        public static void Type(params string[] lines)
        {
            Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
        }

        /// <summary>What the job writes to the command line while it runs.</summary>
        public static string Capture(Action job)
        {
            var old = Console.Out;
            var sw = new StringWriter();
            Console.SetOut(sw);
            try { job(); }
            finally { Console.SetOut(old); }
            return sw.ToString();
        }

        public static string TempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "syvavel-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static T Open<T>(ObjectId id) where T : DBObject
        {
            using (var tr = id.Database.TransactionManager.StartTransaction())
            {
                return (T)tr.GetObject(id, OpenMode.ForRead);
            }
        }
    }
}
