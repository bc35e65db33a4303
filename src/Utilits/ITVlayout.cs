/*
 * Adds paper-space sheets to the active AutoCAD drawing in one of two ways: it imports a frame
 * sheet from one of two bundled frame drawings, or it clones an existing sheet a chosen number of
 * times. AddLayout drives the flow. ChooseJob picks the mode. The import branches set Frames
 * before ChooseExtLayout and ImportLayout open that file, and the clone branch asks for a source
 * sheet and a copy count. Both copy paths build a new paper-space block record and copy the
 * entities into it. They then attach a new Layout named through CheckLayoutName, copy its settings
 * and a page setup, and zoom the new sheet to extents with echo silenced. A cancelled prompt
 * yields 0 or an empty string and calls EndUndoMark.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;
using Autodesk.AutoCAD.Internal;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Windows;

namespace syvavel.Utilits
{
    /// <summary>
    /// Holds only static members; Frames is the one piece of state they share, written by AddLayout
    /// and read whenever the frames drawing is opened.
    /// </summary>
    class ITVlayout
    {
        /// <summary>
        /// Full path of the bundled frames drawing; it must be set before ListExternalLayout or
        /// ImportLayout reads it, so the import branches assign it first.
        /// </summary>
        public static string Frames = "";

        /// <summary>
        /// Runs the whole command. Cases 1 and 2 differ only in which frames file Frames points to.
        /// Case 3 works inside the current drawing and calls CloneLayout once per copy. Each call
        /// renames its copy anew, so three copies of a sheet A become A(1), A(2) and A(3) when none
        /// of those exist yet.
        /// </summary>
        public static void AddLayout()
        {
            // A cancel gives 0, which matches no case, so control goes straight to EndUndoMark.
            int choice = ChooseJob();
            string layoutName = string.Empty;
            switch (choice)
            {
                case 1:
                    {

                        // The frames file is looked up in a Resources folder beside the loaded
                        // assembly, not beside the drawing.
                        Frames = Path.GetDirectoryName(
                        Assembly.GetExecutingAssembly().Location)
                        + @"\Resources\Framework\Frames(F3).dwg";
                        // An empty name comes from a cancel, from a frames drawing with no sheets
                        // or from no active document; returning here skips the EndUndoMark at the
                        // end.
                        layoutName = ChooseExtLayout();
                        if (string.IsNullOrEmpty(layoutName))
                            return;
                        ImportLayout(layoutName);

                    }
                    break;
                case 2:
                    {

                        Frames = Path.GetDirectoryName(
                        Assembly.GetExecutingAssembly().Location)
                        + @"\Resources\Framework\Frames(F6).dwg";
                        layoutName = ChooseExtLayout();
                        if (string.IsNullOrEmpty(layoutName))
                            return;
                        ImportLayout(layoutName);
                    }
                    break;
                case 3:
                    {
                        layoutName = ChooseLocLayout();
                        if (string.IsNullOrEmpty(layoutName))
                            return;
                        // Zero means the count prompt was cancelled or there is no document, so
                        // nothing is cloned.
                        var numOfClones = NumOfClones();
                        if (numOfClones <= 0)
                            return;
                        for (int i = 0; i < numOfClones; i++)
                        {
                            CloneLayout(layoutName);
                        }
                    }
                    break;
            }
            // Also reached with choice 0, so after a cancelled ChooseJob the undo mark is ended
            // twice.
            EndUndoMark();
        }

        /// <summary>
        /// Asks for a copy count, offering 1 as default; zero and negatives are refused by the
        /// prompt itself, and a cancel or a missing document yields 0.
        /// </summary>
        public static int NumOfClones()
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.
                        Core.Application.DocumentManager.MdiActiveDocument;
            if (null == doc)
                return 0;
            Editor ed = doc.Editor;
            int numOfClones = 0;
            PromptIntegerResult pr = null;

            PromptIntegerOptions pio =
  new PromptIntegerOptions("")
  {
      Message = "\nСколько копий выбранного листа требуется?: ",
      AllowNone = false,
      AllowZero = false,
      AllowNegative = false,
      DefaultValue = 1
  };
            pr = ed.GetInteger(pio);

            if (pr.Status != PromptStatus.Cancel && pr.Value > 0)
            {
                numOfClones = pr.Value;
            }
            else
            {
                EndUndoMark();
            }
            return numOfClones;
        }
        /// <summary>
        /// Maps the picked keyword to 1 or 2 for the two listed new-sheet keywords; any other
        /// keyword falls to default and becomes 3, while a cancel or a missing document leaves 0.
        /// </summary>
        public static int ChooseJob()
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.
                            Core.Application.DocumentManager.MdiActiveDocument;
            if (null == doc)
                return 0;
            Editor ed = doc.Editor;
            PromptResult pr = null;
            int choise = 0;
            PromptKeywordOptions pointOpts = new PromptKeywordOptions("")
            {
                Message = "\nВставить новый лист или клонировать существующий?: "
            };
            pointOpts.Keywords.Add("1.Новый-Ф3");
            pointOpts.Keywords.Add("2.Новый-Ф6");
            pointOpts.Keywords.Add("3.Клонировать");
            pointOpts.AllowNone = false;
            // With AllowNone off and this default set, a bare Enter selects the first keyword,
            // that is option 1.
            pointOpts.Keywords.Default = pointOpts.Keywords[0].GlobalName;

            pr = ed.GetKeywords(pointOpts);
            if (pr.Status != PromptStatus.Cancel && !string.IsNullOrEmpty(pr.StringResult))
            {
                var answer = pr.StringResult;
                switch (answer)
                {
                    case "1.Новый-Ф3":
                        {
                            choise = 1;

                        }
                        break;
                    case "2.Новый-Ф6":
                        {
                            choise = 2;

                        }
                        break;
                    default:
                        {
                            choise = 3;

                        }
                        break;
                }
            }
            else
            {
                EndUndoMark();
            }
            return choise;
        }
        /// <summary>
        /// Offers the current drawing's sheets, in tab order, as keywords and returns the picked
        /// name unchanged. An empty sheet list or a cancel calls EndUndoMark and returns an empty
        /// string.
        /// </summary>
        public static string ChooseLocLayout()
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.
                            Core.Application.DocumentManager.MdiActiveDocument;
            var layoutName = string.Empty;
            if (null == doc)
                return layoutName;
            Editor ed = doc.Editor;
            List<string> listLayout = ListLocalLayout();
            PromptResult pr = null;
            if (listLayout.Count > 0)
            {
                PromptKeywordOptions pointOpts = new PromptKeywordOptions("")
                {
                    Message = "\nВыберите лист для вставки: "
                };
                foreach (var item in listLayout)
                {
                    pointOpts.Keywords.Add(item);
                }
                pointOpts.AllowNone = false;

                pr = ed.GetKeywords(pointOpts);
                if (pr.Status != PromptStatus.Cancel && !string.IsNullOrEmpty(pr.StringResult))
                {
                    layoutName = pr.StringResult;

                }
                else
                {
                    EndUndoMark();
                }
            }
            else
            {
                EndUndoMark();
                
            }
            return layoutName;
        }
        /// <summary>
        /// Same flow as ChooseLocLayout but over the sheets of the file in Frames, so Frames must
        /// already be set.
        /// </summary>
        public static string ChooseExtLayout()
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.
                            Core.Application.DocumentManager.MdiActiveDocument;
            var layoutName = string.Empty;
            if (null == doc)
                return layoutName;
            Editor ed = doc.Editor;
            List<string> listLayout = ListExternalLayout();
            PromptResult pr = null;
            if (listLayout.Count > 0)
            {
                PromptKeywordOptions pointOpts = new PromptKeywordOptions("")
                {
                    Message = "\nВыберите формат листа для вставки: "
                };
                foreach (var item in listLayout)
                {
                    // Keywords are shown upper-cased, and only X is turned back to lowercase in
                    // the answer below.
                    pointOpts.Keywords.Add(item.ToUpper());
                }
                pointOpts.AllowNone = false;

                pr = ed.GetKeywords(pointOpts);
                if (pr.Status != PromptStatus.Cancel && !string.IsNullOrEmpty(pr.StringResult))
                {
                    // Example: a sheet A4x3 is offered as A4X3 and comes back as A4x3, the key
                    // ImportLayout looks up; every other letter keeps its upper case.
                    layoutName = pr.StringResult.Replace("X", "x");
                }
                else
                {
                    EndUndoMark();
                }
            }
            else
            {
                EndUndoMark();
            }
            return layoutName;
        }

        //Метод для получения списка и леяутов внешнего листа
        public static List<string> ListExternalLayout()
        {
            // Reads the Frames file into a separate Database without touching the open drawing;
            // the read-only transaction is aborted and the database disposed once the names are
            // taken.
            List<string> layoutList = new List<string>();
            var doc = Autodesk.AutoCAD.ApplicationServices.
                            Core.Application.DocumentManager.MdiActiveDocument;
            if (null == doc)
                return layoutList;
            Database destDb = new Database();
            destDb.ReadDwgFile(
                          Frames,
                          FileOpenMode.OpenForReadAndAllShare,
                          false,
                          ""
                          );

            using (Transaction tr = destDb.TransactionManager.StartTransaction())
            {
                DBDictionary layoutDictSource = destDb.LayoutDictionaryId.GetObject(
                                                    OpenMode.ForRead) as DBDictionary;

                foreach (DBDictionaryEntry layoutEntry in layoutDictSource)
                {
                    // Any key containing Model is dropped, which removes the model-space entry and
                    // also any sheet whose name contains that word.
                    if (!layoutEntry.Key.Contains("Model"))
                    {
                        layoutList.Add(layoutEntry.Key);
                    }
                }

                tr.Abort();
            }
            destDb.Dispose();
            // Sorted by the current culture's string order, not by tab order as in
            // ListLocalLayout.
            layoutList.Sort(StringComparer.CurrentCulture);
            return layoutList;
        }

        //Метод для получения списка и леяутов из локального чертежа
        public static List<string> ListLocalLayout()
        {
            // Opens every layout of the active drawing, sorts them by TabOrder and keeps the names
            // without the Model substring; the transaction only reads, so it is aborted.
            List<string> layoutList = new List<string>();
            var doc = Autodesk.AutoCAD.ApplicationServices.
                            Core.Application.DocumentManager.MdiActiveDocument;
            if (null == doc)
                return layoutList;
            Database db = doc.Database;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {

                DBDictionary lays = db.LayoutDictionaryId.GetObject(OpenMode.ForRead) as DBDictionary;
                List<Layout> layoutListr = new List<Layout>();
                foreach (DBDictionaryEntry entry in lays)
                {
                    Layout ltr = tr.GetObject(entry.Value, OpenMode.ForRead) as Layout;
                    layoutListr.Add(ltr);
                }
                layoutList = layoutListr
                    .OrderBy(o => o.TabOrder)
                    .Where(s => !s.LayoutName.Contains("Model"))
                    .Select(l => l.LayoutName)
                    .ToList();
                tr.Abort();
            }
            return layoutList;
        }

        //Метод для проверки существования одноименного листа в чертеже и его переименование (добавление номера)
        public static String CheckLayoutName(String layoutName)
        {
            // Appends (n) with the smallest n from 1 upward that is free in the current drawing.
            // Example: with A3 and A3(1) present, A3 is taken so (1) is tried, A3(1) is taken so
            // (2) is tried, and A3(2) is returned. A name not present comes back unchanged.
            int indLayout = 1;
            List<string> listLayout = ListLocalLayout();
            string indLayoutName = string.Empty;
            string indName = "";
            while (true)
            {
                if (listLayout.Contains(layoutName + indName))
                {
                    indLayoutName = string.Format("({0})", indLayout);
                    indName = indLayoutName;
                    indLayout++;
                }
                else
                {
                    break;
                }
            }
            return layoutName + indName;
        }

        //Метод клонирования леяута в текущий чертеж
        public static void CloneLayout(string layoutName)
        {
            // Copies an existing sheet of the active drawing into a new sheet of the same drawing.
            // If the name is not in the layout dictionary nothing is created, but the transaction
            // is still committed.
            var doc = Autodesk.AutoCAD.ApplicationServices.
                            Core.Application.DocumentManager.MdiActiveDocument;

            if (null == doc)
                return;

            Database db = doc.Database;
            Editor ed = doc.Editor;

            // The lock covers the writes and also the tab switch, zoom and regen done before the
            // commit.
            using (doc.LockDocument())
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBDictionary lays = tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead) as DBDictionary;

                if (lays.Contains(layoutName))
                {

                    Layout lr = lays.GetAt(layoutName).GetObject(OpenMode.ForRead) as Layout;

                    BlockTableRecord layOutBlockTableRec =
                       tr.GetObject(lr.BlockTableRecordId, OpenMode.ForRead) as BlockTableRecord;

                    ObjectIdCollection ownedObjIds = new ObjectIdCollection();
                    // Only the entities owned by the sheet's block record are gathered; the layout
                    // object itself is copied later through CopyFrom.
                    foreach (ObjectId id in layOutBlockTableRec)
                    {
                        ownedObjIds.Add(id);
                    }

                    BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForWrite, false) as BlockTable;

                    using (BlockTableRecord btr = new BlockTableRecord())
                    {
                       
                        // The layout dictionary count includes the model entry, so with Model and
                        // two sheets the new block gets the name *Paper_Space2.
                        int count = lays.Count - 1;
                        btr.Name = "*Paper_Space" + count.ToString();
                        bt.Add(btr);
                        tr.AddNewlyCreatedDBObject(btr, true);

                        IdMapping iMap = new IdMapping();
                        // Copies the gathered entities into the new block record inside the same
                        // database, with iMap collecting the old-to-new id pairs.
                        db.DeepCloneObjects(ownedObjIds, btr.ObjectId,iMap,false);

                        using (Layout lay = new Layout())
                        {
                            // The source sheet's name is always present at this point, so the copy
                            // always gets a (n) suffix.
                            layoutName = CheckLayoutName(layoutName);
                            lay.LayoutName = layoutName;
                            lay.AddToLayoutDictionary(db, btr.ObjectId);
                            tr.AddNewlyCreatedDBObject(lay, true);
                            // Runs after the layout is in the dictionary and the transaction; it
                            // brings over the source layout's settings, including the
                            // PlotSettingsName checked below.
                            lay.CopyFrom(lr);
                            DBDictionary dict = tr.GetObject(db.PlotSettingsDictionaryId, OpenMode.ForRead) as DBDictionary;
                            // If the copied settings name a page setup the drawing lacks, a named
                            // entry is created so the name resolves; an empty name skips this.
                            if (lay.PlotSettingsName != "")
                            {
                                if (!dict.Contains(lay.PlotSettingsName))
                                {
                                    dict.UpgradeOpen();
                                    using (PlotSettings PS = new PlotSettings(lay.ModelType))
                                    {
                                        PS.PlotSettingsName = lay.PlotSettingsName;
                                        PS.AddToPlotSettingsDictionary(db);
                                        tr.AddNewlyCreatedDBObject(PS, true);
                                        // The drawing has no entry of that name, so the settings
                                        // come from the source sheet itself.
                                        PS.CopyFrom(lr);
                                    }
                                }
                            }
                        }
                    }
                    // Messages and command echo are silenced while the zoom switches tabs back and
                    // forth.
                    Quiet("on");
                    ZommNewLayout(layoutName);


                    ed.Regen();
                    Quiet("off");

                }
                else
                {
                }

                // Reached in both branches, so an unknown name ends in an empty commit.
                tr.Commit();

            }
        }


        //Метод для импорта леяута в текущий чертеж
        public static void ImportLayout(string layoutName)
        {
            // Copies a sheet from the Frames drawing into the active drawing with two
            // transactions. tr reads the frames database and is always aborted. tr2 writes the
            // active drawing and is committed only when the sheet was found.
            var doc = Autodesk.AutoCAD.ApplicationServices.
                            Core.Application.DocumentManager.MdiActiveDocument;

            if (null == doc)
                return;

            Database db = doc.Database;
            Editor ed = doc.Editor;
            // Database(false, true) gives an empty database with no document, filled by
            // ReadDwgFile; the true passed there allows code page conversion.
            Database destDb = new Database(false,true);
            destDb.ReadDwgFile(
                          Frames,
                          FileOpenMode.OpenForReadAndAllShare,
                          true,
                          ""
                          );

            using (Transaction tr = destDb.TransactionManager.StartTransaction())
            {
                DBDictionary layoutDictSource = tr.GetObject(
                                                    destDb.LayoutDictionaryId,
                                                    OpenMode.ForRead) as DBDictionary;

                if (layoutDictSource.Contains(layoutName))
                {

                    Layout lr = layoutDictSource.GetAt(layoutName).GetObject(OpenMode.ForRead) as Layout;

                    BlockTableRecord layOutBlockTableRec =
                       tr.GetObject(lr.BlockTableRecordId, OpenMode.ForRead) as BlockTableRecord;

                    ObjectIdCollection ownedObjIds = new ObjectIdCollection();
                    foreach (ObjectId id in layOutBlockTableRec)
                    {
                        ownedObjIds.Add(id);
                    }
                    // The lock and the write transaction are opened only when the sheet exists and
                    // after its entity ids are collected.
                    using (doc.LockDocument())
                    using (Transaction tr2 = db.TransactionManager.StartTransaction())
                    {

                        BlockTable bt = tr2.GetObject(db.BlockTableId, OpenMode.ForWrite, false) as BlockTable;

                        using (BlockTableRecord btr = new BlockTableRecord())
                        {
                            // The block name number comes from the sheet count of the target drawing,
                            // as in CloneLayout, so a second import gets a new name.
                            int count = ((DBDictionary)tr2.GetObject(db.LayoutDictionaryId, OpenMode.ForRead)).Count - 1;
                            btr.Name = "*Paper_Space" + count.ToString();
                            bt.Add(btr);
                            tr2.AddNewlyCreatedDBObject(btr, true);

                            // Copies the entities across databases into the new block; with
                            // DuplicateRecordCloning.Ignore, referenced records such as layers or
                            // blocks that already exist by name in the drawing are kept and not
                            // replaced.
                            destDb.WblockCloneObjects(ownedObjIds,
                                                       btr.ObjectId,
                                                       new IdMapping(),
                                                       DuplicateRecordCloning.Ignore, false);
                            using (Layout lay = new Layout())
                            {
                                // A (n) suffix is added only if the drawing already has a sheet of
                                // this name, for example from an earlier import.
                                layoutName = CheckLayoutName(layoutName);
                                lay.LayoutName = layoutName;
                                lay.AddToLayoutDictionary(db, btr.ObjectId);
                                tr2.AddNewlyCreatedDBObject(lay, true);
                                lay.CopyFrom(lr);
                                DBDictionary dict = tr2.GetObject(db.PlotSettingsDictionaryId, OpenMode.ForRead) as DBDictionary;
                                if (lay.PlotSettingsName != "")
                                {
                                    if (!dict.Contains(lay.PlotSettingsName))
                                    {
                                        dict.UpgradeOpen();
                                        using (PlotSettings PS = new PlotSettings(lay.ModelType))
                                        {
                                            PS.PlotSettingsName = lay.PlotSettingsName;
                                            PS.AddToPlotSettingsDictionary(db);
                                            tr2.AddNewlyCreatedDBObject(PS, true);
                                            // Unlike CloneLayout, the page setup is copied from
                                            // the frames drawing's own named entry, read through
                                            // the still-open tr; GetAt needs that entry to exist
                                            // there.
                                            DBDictionary dictcur = tr.GetObject(destDb.PlotSettingsDictionaryId, OpenMode.ForRead) as DBDictionary;
                                            var plsetfound = dictcur.GetAt(lay.PlotSettingsName).GetObject(OpenMode.ForRead) as PlotSettings;
                                            PS.CopyFrom(plsetfound);
                                        }
                                    }
                                }
                            }
                        }
                        Quiet("on");
                        ZommNewLayout(layoutName);


                        ed.Regen();
                        Quiet("off");

                        tr2.Commit();


                    }

                }
                else
                {
                }
                // Aborting leaves the frames file as it was read; the copy already lives in the
                // active drawing through tr2.
                tr.Abort();

            }

            // Frees the side database read from Frames once both transactions are closed.
            destDb.Dispose();
        }
        /// <summary>
        /// With on, it sets NOMUTT to 1 and CMDECHO to 0. Any other string sets the fixed values 0
        /// and 1, not the values held before.
        /// </summary>
        public static void Quiet(string mode)
        {
            if (mode == "on")
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("NOMUTT", 1);
                Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("CMDECHO", 0);
            }
            else
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("NOMUTT", 0);
                Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("CMDECHO", 1);
            }
        }

        /// <summary>
        /// Passes false to the internal SetUndoMark call; the choosers call it on cancel and
        /// AddLayout at the end, so it can run more than once per command.
        /// </summary>
        public static void EndUndoMark()
        {
            Autodesk.AutoCAD.Internal.Utils.SetUndoMark(false);
        }

        /// <summary>
        /// Makes lname current through CTAB so the COM ZoomExtents acts on that sheet, then
        /// restores the tab that was current. lname must already be a layout name in the drawing.
        /// </summary>
        public static void ZommNewLayout(String lname)
        {
            String startLayout = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("CTAB").ToString();
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("CTAB", lname);
            AcadApplication app = (AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
            app.ZoomExtents();
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("CTAB", startLayout);
        }
    }
}
