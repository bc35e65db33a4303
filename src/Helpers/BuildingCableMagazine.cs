/*
 * Reads equipment blocks and loop polylines out of drawing files into two static dictionaries
 * keyed by drawing name. It then uses that data to fill cable tables in a separate drawing file
 * and saves that file. CollectionOfBlocksAndlinesFromDrawing has to run first, once per source
 * drawing: it opens the file as a side database, keeps block references with a visibility name and
 * polylines on the loop layer, and writes nothing back. CableMagazineFilling then opens the target
 * file and finds a long schedule table and a short summary table by style and row count. It writes
 * one row per loop with a computed cable length, stores that length on the matching cable-loop
 * object, and fills the summary from those stored lengths grouped by cable mark before saving.
 * Both methods need an active document to lock while they work.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using syvavel.Entity;
using syvavel.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace syvavel.Helpers
{
    /// <summary>
    /// Holds only static members; the two dictionaries carry data from the collection method to the
    /// filling method and keep it between calls.
    /// </summary>
    public class BuildingCableMagazine
    {
        #region - data -

        /// <summary>
        /// Equipment taken from each processed drawing, keyed by drawing name. Entries are added
        /// only when the name is not already a key, and nothing here clears them. A drawing
        /// processed twice therefore keeps its first result, and entries build up across calls.
        /// </summary>
        public static Dictionary<string, List<EquipmentDescriptionStatements>> equipmentsStatements = new Dictionary<string, List<EquipmentDescriptionStatements>>();
        /// <summary>
        /// Cable-loop polylines from each drawing under the same keys as equipmentsStatements.
        /// CableMagazineFilling looks this dictionary up with every key of that one, so the two
        /// have to be filled together.
        /// </summary>
        public static Dictionary<string, List<CableLoopForStatements>> cablesLoopForStatements = new Dictionary<string, List<CableLoopForStatements>>();

        #endregion - data -

        #region - methods -

        /// <summary>
        /// Reads one drawing file into the two dictionaries and returns true. It returns false when
        /// there is no active document or the file cannot be read. The transaction is disposed
        /// without a commit and the database is never saved, so the file on disk is left as it was.
        /// </summary>
        public static bool CollectionOfBlocksAndlinesFromDrawing(DrawingsForProcessing drawing)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            // The active document is used only for the lock and for messages; without one, nothing
            // is read.
            if (doc == null) return false;
            // A side database built with no default drawing and no document, so the file is read
            // without being opened in the editor.
            using (var dbase = new Database(false, true))
            using (doc.LockDocument())
            {
                // FileShare.ReadWrite lets the file be read while it is open elsewhere. Any read
                // failure is reported on the command line and ends the method with false.
                try { dbase.ReadDwgFile(drawing.FullPath, FileShare.ReadWrite, true, ""); }
                catch { doc.Editor.WriteMessage("Файл удален, обработка не возможно.\n"); return false; }
                using (var tr = dbase.TransactionManager.StartTransaction())
                {
                    // Only model space is scanned; blocks and polylines placed on paper layouts
                    // are not collected.
                    var bt = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(dbase), OpenMode.ForRead);
                    var ES = new List<EquipmentDescriptionStatements>();
                    var CL = new List<CableLoopForStatements>();
                    foreach (ObjectId item in bt)
                    {
                        BlockReference br;
                        string VisibilityName;
                        Polyline line;
                        // Each object is sorted by its DXF class name before it is opened.
                        // Everything other than block references and lightweight polylines is
                        // skipped unopened.
                        switch (item.ObjectClass.DxfName)
                        {
                            case "INSERT":
                                br = (BlockReference)tr.GetObject(item, OpenMode.ForWrite);
                                VisibilityName = AutoCAD_API.GetCurrentVisibilityName(br);
                                // Blocks whose visibility name comes back null, empty or blank are
                                // skipped, so they never become equipment records.
                                if (!string.IsNullOrWhiteSpace(VisibilityName))
                                {
                                    EquipmentDescriptionStatements equipment = new EquipmentDescriptionStatements(br, tr, VisibilityName);
                                    // An equipment record whose Mark is still null after
                                    // construction is dropped.
                                    if (equipment.Mark != null) ES.Add(equipment);
                                }
                                break;

                            case "LWPOLYLINE":
                                line = (Polyline)tr.GetObject(item, OpenMode.ForRead);
                                // A polyline counts as a cable loop when its layer name contains
                                // the configured loop layer text, so longer layer names that
                                // include that text are taken too.
                                if (line.Layer.Contains(Settings.Default.NameLoopLayer))
                                {
                                    CableLoopForStatements cableLoop = new CableLoopForStatements(line);
                                    // A cable loop whose MarkCable is still null is dropped.
                                    if (cableLoop.MarkCable != null) CL.Add(cableLoop);
                                }
                                break;

                            default:
                                break;
                        }
                    }
                    // Both lists are stored even when empty. If the drawing name is already a key,
                    // the freshly built lists are discarded.
                    if (!equipmentsStatements.ContainsKey(drawing.NameDrawing)) equipmentsStatements.Add(drawing.NameDrawing, ES);
                    if (!cablesLoopForStatements.ContainsKey(drawing.NameDrawing)) cablesLoopForStatements.Add(drawing.NameDrawing, CL);
                }
            }
            return true;
        }

        /// <summary>
        /// Fills the schedule and summary tables of the drawing at FullPath from the stored
        /// dictionaries, then saves the file over itself. It returns without changes when there is
        /// no active document or the file cannot be read. From cableMagazineSetup only SettingStock
        /// is used, and only for the summary table.
        /// </summary>
        public static void CableMagazineFilling(string FullPath, CableMagazineSetup cableMagazineSetup)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            using (var dbase = new Database(false, true))
            using (doc.LockDocument())
            {
                try { dbase.ReadDwgFile(FullPath, FileShare.ReadWrite, true, ""); }
                catch { doc.Editor.WriteMessage("Файл удален, обработка не возможно.\n"); return; }
                // ES and CL are filled only when a schedule table is found. The summary step reads
                // CL, so without a schedule table the summary gets no cable rows.
                var ES = new List<EquipmentDescriptionStatements>();
                var CL = new List<CableLoopForStatements>();

                // The summary table is only remembered during the scan and filled after it,
                // because its totals need the ActualLength values set while the schedule rows are
                // built. This makes the order of the two tables in model space irrelevant.
                Table CableTableTemplate = null;

                using (var tr = dbase.TransactionManager.StartTransaction())
                {
                    #region - (модельное пространство) Отчет по ШС и запись в таблицу -

                    var bt = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(dbase), OpenMode.ForWrite);
                    foreach (ObjectId item in bt)
                    {
                        if (item.ObjectClass.DxfName == "ACAD_TABLE")
                        {
                            // Every table in model space is checked. No table can match both
                            // shapes, since one needs more than 1500 rows and the other exactly
                            // 30.
                            var CableTable = tr.GetObject(item, OpenMode.ForWrite) as Table;
                            // The schedule is recognised only by its shape: a table in style
                            // DRAREREX with more than 1500 rows. Each filled row takes the next
                            // template row, so the number of rows written cannot go past the
                            // number of rows in the template.
                            if (CableTable.Rows.Count > 1500 && CableTable.TableStyleName == "DRAREREX")
                            {
                                // TableIndex is the next schedule row to write, starting at row 0.
                                // At the end it is also the number of rows kept.
                                int TableIndex = 0;
                                // All processed drawings are merged into one pool. Each equipment
                                // key is also used to look up the cable loops, which works because
                                // the collection method stores both under the same drawing name.
                                foreach (var cabel in equipmentsStatements)
                                {
                                    ES.AddRange(cabel.Value);
                                    CL.AddRange(cablesLoopForStatements[cabel.Key]);
                                }
                                // Panels are records with a loop count and no intersection point,
                                // and devices on a loop are the ones that have an intersection
                                // point. Panels are handled in NumberPanel order, which sets the
                                // row order.
                                var listES = ES.Where(x => x.NumberOfLoops != null && x.IntersectionPoint == null).OrderBy(x => x.NumberPanel);

                                // D - новый тип оборудования возможно он и много превысить коэфицент запаса
                                double D = 3;
                                // With D = 3 these give coefficientModuleHF = (3 - 2.6) × 2 = 0.8,
                                // coefficientForButton = (3 - 1.1) × 2 = 3.8 and coefficientForIMI
                                // = (3 - 1.5) × 2 = 3.0 per matching device.
                                double settingModuleComeder = 2.6;
                                double settingLengthPowerCable = 0.8;
                                double coefficientModuleHF = (D - settingModuleComeder) * 2;

                                double coefficientForButton = (D - 1.1) * 2;
                                double coefficientForIMI = (D - 1.5) * 2;
                                // The fixed 2% is applied to every schedule row; the summary table
                                // uses the configured SettingStock percentage instead.
                                double setStock = 0.02; // запас в % для записи в таблице

                                foreach (var panel in listES)
                                {
                                    // A NumberOfLoops of 1 gives one row. Every other value goes
                                    // to the default branch, which expects LoopNumber to hold two
                                    // loop numbers separated by ';' and reserves two rows.
                                    switch (panel.NumberOfLoops)
                                    {
                                        #region - (Одно ШС) -

                                        case 1:
                                            // Devices on this loop, ordered by NumberinLoop. Their
                                            // count and visibility names decide the lengths added
                                            // below.
                                            var VisibilityNameListES = ES.Where(x => (!string.IsNullOrEmpty(x.LoopNumber) && x.IntersectionPoint !=null) &&
                                                                                          x.LoopNumber == panel.LoopNumber).OrderBy(x => x.NumberinLoop);
                                            // Only the first cable polyline with this loop number
                                            // is used.
                                            var listCL = CL.FirstOrDefault(x => !string.IsNullOrEmpty(x.LoopNumber) && x.LoopNumber == panel.LoopNumber);
                                            // When the loop has no devices or no cable polyline,
                                            // nothing is written and TableIndex does not move, so
                                            // no blank row is left.
                                            if (VisibilityNameListES.Any() && listCL != null)
                                            {
                                                CableTable.Cells[TableIndex, 0].TextString = panel.LoopNumber;
                                                // For a single loop, both the start column and the
                                                // end column name the panel itself.
                                                CableTable.Cells[TableIndex, 1].TextString = panel.Mark + " номер - " + panel.UGOReduction;
                                                CableTable.Cells[TableIndex, 2].TextString = panel.Mark + " номер - " + panel.UGOReduction;

                                                // The cable mark is split on spaces. The first part
                                                // goes to column 4, the second to column 5, and any
                                                // further parts are not written; column 3 keeps its
                                                // template content.
                                                string[] cableText = listCL.MarkCable.Split(' ');
                                                CableTable.Cells[TableIndex, 4].TextString = cableText[0];
                                                CableTable.Cells[TableIndex, 5].TextString = cableText[1];
                                                // The polyline length divided by 1000 is the base.
                                                // Each following term adds a fixed drop for every
                                                // device, or for every device of a given kind.
                                                double cableLen = listCL.Length / 1000.0;
                                                // + Count простых панелей + высота силового кабеля
                                                cableLen += (VisibilityNameListES.Count() + 1) * settingLengthPowerCable;

                                                // + высота до ИП от распаечной коробки
                                                cableLen += (D - 1.5) * 2;

                                                // + подсчет высоты ИР,с+ ИР
                                                var resultVeryLongShF = VisibilityNameListES.Where(x => x.VisibilityName.Contains("ИР-П") || x.VisibilityName.Contains("ИР-Охрана"));
                                                // A device whose name matches several of these
                                                // filters is counted in each of them, so its drops
                                                // add up.
                                                cableLen += resultVeryLongShF.Count() * coefficientForButton;

                                                // + подсчет высоты ИП_запотолок,подвесной
                                                var resultVeryImi = VisibilityNameListES.Where(x => x.VisibilityName.Contains("(на подвесном потолке)") ||
                                                                                                    x.VisibilityName.Contains("ИСМ220 исполнение 4"));
                                                // Names with the suspended-ceiling text or "ИСМ220
                                                // исполнение 4" add 0.8 each.
                                                cableLen += resultVeryImi.Count() * coefficientModuleHF;

                                                // + подсчет высоты простого ИП
                                                var resultSuperSimpleCable = VisibilityNameListES.Where(x => (!x.VisibilityName.Contains("ИСМ220 исполнение 4") && x.VisibilityName.Contains("ИСМ")) || x.VisibilityName.Contains("АР5"));
                                                // Names with "ИСМ" but not "ИСМ220 исполнение 4", or
                                                // with "АР5", add 3.0 each.
                                                cableLen += resultSuperSimpleCable.Count() * coefficientForIMI;

                                                // + подсчет высоты ИП под фальшполом,простых каблей для ИМИ

                                                var resultlongShF = VisibilityNameListES.Where(x => !((x.VisibilityName.Contains("УГО адресный расширитель на 5 ШС АР") || !x.VisibilityName.Contains("УГО инфракрасного извещателя АОПИ")) &&
                                                                          (!x.VisibilityName.Contains("УГО извещатель разбития стекла ИРС") &&
                                                                           !x.VisibilityName.Contains("УГО извещателя магнито-контактного АМК") &&
                                                                           !x.VisibilityName.Contains("УГО адресного извещателя вибрационного АВИ") &&
                                                                           !x.VisibilityName.Contains("УГО адресного расширителя АР") &&
                                                                           !x.VisibilityName.Contains("УГО адресного расширителя на 2 ШС АР") &&
                                                                           !x.VisibilityName.Contains("УГО свето-звукового оповещателя верх ОСЗ") &&
                                                                           !x.VisibilityName.Contains("УГО модуля пожаротушения МПТ10"))) ||
                                                                           x.VisibilityName.Contains("УГО модуля изоляции замыкания МКЗ"));
                                                // Worked through the negations, the filter above
                                                // matches a name in three cases: it contains the МКЗ
                                                // text, it contains any of the seven texts tested
                                                // with !Contains, or it contains the АОПИ text
                                                // without the five-loop АР text. A name containing
                                                // none of those texts is not counted.
                                                cableLen += resultlongShF.Count() * coefficientForIMI;

                                                // + подсчет высоты ИП убодской(высоким),вибрационный
                                                double coefficientImibela = (D - 0.5) * 2;
                                                var resultShfMagneticContact = VisibilityNameListES.Where(x => x.VisibilityName.Contains("(под фальшполом)"));
                                                // coefficientImibela is (3 - 0.5) × 2 = 5.0 per
                                                // device whose name contains "(под фальшполом)".
                                                cableLen += resultShfMagneticContact.Count() * coefficientImibela;

                                                // Rounding up happens twice, before and after the 2%
                                                // stock. Example: a 45300 polyline with four devices
                                                // that match no filter gives 45.3 + 5 × 0.8 + 3.0 =
                                                // 52.3, rounded up to 53. Then 53 × 0.02 = 1.06
                                                // makes 54.06, rounded up to 55.
                                                cableLen = Math.Ceiling(cableLen);
                                                double exActualLength = cableLen * setStock;

                                                CableTable.Cells[TableIndex, 6].TextString = Math.Ceiling(cableLen + exActualLength).ToString();
                                                // The same value is stored on the cable-loop object.
                                                // That object is the one held in CL, so the summary
                                                // totals read it.
                                                listCL.ActualLength = Math.Ceiling(cableLen + exActualLength);
                                                TableIndex++;
                                            }
                                            break;

                                        #endregion - (Одно ШС) -

                                        #region - (Два ШС) -

                                        default:
                                            // Only the first two parts of the split are used, one
                                            // for each loop.
                                            string[] NumberinLoops = panel.LoopNumber.Split(';');
                                            var VisibilityNameListES1 = ES.Where(x => (!string.IsNullOrEmpty(x.LoopNumber) && x.IntersectionPoint != null) &&
                                                                                           x.LoopNumber == NumberinLoops[0]).OrderBy(x => x.NumberinLoop);
                                            var VisibilityNameListES2 = ES.Where(x => (!string.IsNullOrEmpty(x.LoopNumber) && x.IntersectionPoint != null) &&
                                                                                          x.LoopNumber == NumberinLoops[1]).OrderBy(x => x.NumberinLoop);
                                            var listCL1 = CL.FirstOrDefault(x => !string.IsNullOrEmpty(x.LoopNumber) && x.LoopNumber == NumberinLoops[0]);
                                            var listCL2 = CL.FirstOrDefault(x => !string.IsNullOrEmpty(x.LoopNumber) && x.LoopNumber == NumberinLoops[1]);
                                            if (VisibilityNameListES1.Any() && listCL1 != null)
                                            {
                                                // For a two-loop panel the end column names the last
                                                // device on the loop, the one with the highest
                                                // NumberinLoop, rather than the panel.
                                                EquipmentDescriptionStatements VisibilityListES2 = VisibilityNameListES1.Last();
                                                CableTable.Cells[TableIndex, 0].TextString = NumberinLoops[0];
                                                CableTable.Cells[TableIndex, 1].TextString = panel.Mark + " номер - " + panel.UGOReduction;
                                                CableTable.Cells[TableIndex, 2].TextString = VisibilityListES2.Mark + " номер - " + VisibilityListES2.UGOReduction;

                                                string[] cableText = listCL1.MarkCable.Split(' ');
                                                CableTable.Cells[TableIndex, 4].TextString = cableText[0];
                                                CableTable.Cells[TableIndex, 5].TextString = cableText[1];
                                                double cableLen = listCL1.Length / 1000.0;
                                                // + Count простых панелей + высота силового кабеля + высота провода за защитную вставку
                                                cableLen += (VisibilityNameListES1.Count() + 1) * settingLengthPowerCable;
                                                // Each loop of a pair adds D - 1.5 = 1.5 once, where
                                                // a single loop adds 3.0; all other terms match the
                                                // single-loop case. Example: 30000 of polyline and
                                                // three plain devices give 30 + 4 × 0.8 + 1.5 =
                                                // 34.7, rounded to 35, plus 0.7 stock, rounded to
                                                // 36.
                                                cableLen += (D - 1.5);

                                                // + подсчет высоты ИР,с+ ИР
                                                var resultVeryLongShF = VisibilityNameListES1.Where(x => x.VisibilityName.Contains("ИР-П") || x.VisibilityName.Contains("ИР-Охрана"));
                                                cableLen += resultVeryLongShF.Count() * coefficientForButton;

                                                // + подсчет высоты ИП_запотолок,подвесной,
                                                var resultVeryImi = VisibilityNameListES1.Where(x => x.VisibilityName.Contains("(на подвесном потолке)") ||
                                                                                                     x.VisibilityName.Contains("ИСМ220 исполнение 4"));
                                                cableLen += resultVeryImi.Count() * coefficientModuleHF;

                                                // + подсчет высоты простого ИП
                                                var resultSuperSimpleCable = VisibilityNameListES1.Where(x => (!x.VisibilityName.Contains("ИСМ220 исполнение 4") && x.VisibilityName.Contains("ИСМ")) || x.VisibilityName.Contains("АР5"));
                                                cableLen += resultSuperSimpleCable.Count() * coefficientForIMI;

                                                // + подсчет высоты ИП под,фальшполом,простых каблей для ИМИ
                                                var resultlongShF = VisibilityNameListES1.Where(x => !((x.VisibilityName.Contains("УГО адресный расширитель на 5 ШС АР") || !x.VisibilityName.Contains("УГО инфракрасного извещателя АОПИ")) &&
                                                                          (!x.VisibilityName.Contains("УГО извещатель разбития стекла ИРС") &&
                                                                           !x.VisibilityName.Contains("УГО извещателя магнито-контактного АМК") &&
                                                                           !x.VisibilityName.Contains("УГО адресного извещателя вибрационного АВИ") &&
                                                                           !x.VisibilityName.Contains("УГО адресного расширителя АР") &&
                                                                           !x.VisibilityName.Contains("УГО адресного расширителя на 2 ШС АР") &&
                                                                           !x.VisibilityName.Contains("УГО свето-звукового оповещателя верх ОСЗ") &&
                                                                           !x.VisibilityName.Contains("УГО модуля пожаротушения МПТ10"))) ||
                                                                           x.VisibilityName.Contains("УГО модуля изоляции замыкания МКЗ"));
                                                cableLen += resultlongShF.Count() * coefficientForIMI;

                                                // + подсчет высоты ИП убодской(высоким),вибрационный
                                                double coefficientImibela = (D - 0.5) * 2;
                                                var resultShfMagneticContact = VisibilityNameListES1.Where(x => x.VisibilityName.Contains("(под фальшполом)"));
                                                cableLen += resultShfMagneticContact.Count() * coefficientImibela;

                                                cableLen = Math.Ceiling(cableLen);
                                                double exActualLength = cableLen * setStock;

                                                CableTable.Cells[TableIndex, 6].TextString = Math.Ceiling(cableLen + exActualLength).ToString();
                                                // The value is stored on the first loop's cable
                                                // object for the summary totals.
                                                listCL1.ActualLength = Math.Ceiling(cableLen + exActualLength);
                                            }
                                            // TableIndex moves on even when the first loop was not
                                            // written. Each two-loop panel therefore always takes
                                            // two rows, and a loop without devices or cable leaves
                                            // its row blank.
                                            TableIndex++;
                                            // The second loop follows the same steps, using the
                                            // second loop number and its own devices and cable.
                                            if (VisibilityNameListES2.Any() && listCL2 != null)
                                            {
                                                EquipmentDescriptionStatements VisibilityListES2 = VisibilityNameListES2.Last();
                                                CableTable.Cells[TableIndex, 0].TextString = NumberinLoops[1];
                                                CableTable.Cells[TableIndex, 1].TextString = panel.Mark + " номер - " + panel.UGOReduction;
                                                CableTable.Cells[TableIndex, 2].TextString = VisibilityListES2.Mark + " номер - " + VisibilityListES2.UGOReduction;

                                                string[] cableText = listCL2.MarkCable.Split(' ');
                                                CableTable.Cells[TableIndex, 4].TextString = cableText[0];
                                                CableTable.Cells[TableIndex, 5].TextString = cableText[1];
                                                double cableLen = listCL2.Length / 1000.0;
                                                // + Count простых панелей + высота силового кабеля + высота провода за защитную вставку
                                                cableLen += (VisibilityNameListES2.Count() + 1) * settingLengthPowerCable;
                                                cableLen += (D - 1.5);

                                                // + подсчет высоты ИР,с+ ИР
                                                var resultVeryLongShF = VisibilityNameListES2.Where(x => x.VisibilityName.Contains("ИР-П") || x.VisibilityName.Contains("ИР-Охрана"));
                                                cableLen += resultVeryLongShF.Count() * coefficientForButton;

                                                // + подсчет высоты ИП_запотолок,подвесной,
                                                var resultVeryImi = VisibilityNameListES2.Where(x => x.VisibilityName.Contains("(на подвесном потолке)") ||
                                                                                                     x.VisibilityName.Contains("ИСМ220 исполнение 4"));
                                                cableLen += resultVeryImi.Count() * coefficientModuleHF;

                                                // + подсчет высоты простого ИП
                                                var resultSuperSimpleCable = VisibilityNameListES2.Where(x => (!x.VisibilityName.Contains("ИСМ220 исполнение 4") && x.VisibilityName.Contains("ИСМ")) || x.VisibilityName.Contains("АР5"));
                                                cableLen += resultSuperSimpleCable.Count() * coefficientForIMI;

                                                // + подсчет высоты ИП под,фальшполом,простых каблей для ИМИ
                                                var resultlongShF = VisibilityNameListES2.Where(x => !((x.VisibilityName.Contains("УГО адресный расширитель на 5 ШС АР") || !x.VisibilityName.Contains("УГО инфракрасного извещателя АОПИ")) &&
                                                                          (!x.VisibilityName.Contains("УГО извещатель разбития стекла ИРС") &&
                                                                           !x.VisibilityName.Contains("УГО извещателя магнито-контактного АМК") &&
                                                                           !x.VisibilityName.Contains("УГО адресного извещателя вибрационного АВИ") &&
                                                                           !x.VisibilityName.Contains("УГО адресного расширителя АР") &&
                                                                           !x.VisibilityName.Contains("УГО адресного расширителя на 2 ШС АР") &&
                                                                           !x.VisibilityName.Contains("УГО свето-звукового оповещателя верх ОСЗ") &&
                                                                           !x.VisibilityName.Contains("УГО модуля пожаротушения МПТ10"))) ||
                                                                           x.VisibilityName.Contains("УГО модуля изоляции замыкания МКЗ"));
                                                cableLen += resultlongShF.Count() * coefficientForIMI;

                                                // + подсчет высоты ИП убодской(высоким),вибрационный
                                                double coefficientImibela = (D - 0.5) * 2;
                                                var resultShfMagneticContact = VisibilityNameListES2.Where(x => x.VisibilityName.Contains("(под фальшполом)"));
                                                cableLen += resultShfMagneticContact.Count() * coefficientImibela;

                                                cableLen = Math.Ceiling(cableLen);
                                                double exActualLength = cableLen * setStock;

                                                CableTable.Cells[TableIndex, 6].TextString = Math.Ceiling(cableLen + exActualLength).ToString();
                                                // The value is stored on the second loop's cable
                                                // object for the summary totals.
                                                listCL2.ActualLength = Math.Ceiling(cableLen + exActualLength);
                                            }
                                            TableIndex++;
                                            break;

                                            #endregion - (Два ШС) -
                                    }
                                }

                                #region - (очистка таблицы) -

                                // The rows from TableIndex to the end are deleted so that exactly
                                // the written rows remain. Layouts are then erased to match the
                                // sheet count. Model space has TabOrder 0, so keeping TabOrder ≤ 1
                                // leaves only the first paper layout.
                                if (TableIndex != 0)
                                {
                                    CableTable.DeleteRows(TableIndex, CableTable.Rows.Count - TableIndex);
                                    // TableIndex / 22 is integer division, so this branch is taken
                                    // for 1 to 21 rows, which fit on the first sheet.
                                    if (TableIndex / 22 <= 0)
                                    {
                                        var dictionary = dbase.LayoutDictionaryId.GetObject(OpenMode.ForRead) as DBDictionary;
                                        foreach (var entry in dictionary)
                                        {
                                            var clLayout = tr.GetObject(entry.Value, OpenMode.ForWrite) as Layout;
                                            if (clLayout.TabOrder > 1) clLayout.Erase(true);
                                        }
                                    }
                                    else
                                    {
                                        // The first sheet holds 22 rows and each further sheet 27,
                                        // and layouts with a TabOrder above this count are erased.
                                        // Example: 60 rows give ceil(38 / 27) + 1 = 3 layouts, and
                                        // 22 rows give 1.
                                        double countLayout = Math.Ceiling((TableIndex - 22.0) / 27.0) + 1.0;
                                        var dictionary = dbase.LayoutDictionaryId.GetObject(OpenMode.ForRead) as DBDictionary;
                                        foreach (var entry in dictionary)
                                        {
                                            var clLayout = tr.GetObject(entry.Value, OpenMode.ForWrite) as Layout;
                                            if (clLayout.TabOrder > countLayout) clLayout.Erase(true);
                                        }
                                    }
                                }
                                else
                                {
                                    // With no rows written, row 0 is kept, every row after it is
                                    // removed, and only the first layout stays.
                                    CableTable.DeleteRows(1, CableTable.Rows.Count - 1);
                                    var dictionary = dbase.LayoutDictionaryId.GetObject(OpenMode.ForRead) as DBDictionary;
                                    foreach (var entry in dictionary)
                                    {
                                        var clLayout = tr.GetObject(entry.Value, OpenMode.ForWrite) as Layout;
                                        if (clLayout.TabOrder > 1) clLayout.Erase(true);
                                    }
                                }

                                #endregion - (очистка таблицы) -
                            }
                            // The summary template is recognised as a DRAREREX table with exactly
                            // 30 rows. If more than one table matches, the last one found is used.
                            if (CableTable.Rows.Count == 30 && CableTable.TableStyleName == "DRAREREX")
                            {
                                CableTableTemplate = CableTable;
                            }
                        }
                    }

                    #endregion - (модельное пространство) Отчет по ШС и запись в таблицу -

                    // The summary is filled only when a 30-row template was found during the scan.
                    if (CableTableTemplate != null)
                    {
                        // One entry per cable as CustomComparerProperty judges equality, mapped to
                        // its MarkCable. The query is lazy, so it runs again in the loop and in
                        // each Count call below.
                        var tableCL = CL.Distinct(new CustomComparerProperty()).Select(x => x.MarkCable);
                        // Row 1, column 4 is the stock heading and shows the configured
                        // percentage.
                        CableTableTemplate.Cells[1, 4].TextString = string.Format("Запас {0}%, м", cableMagazineSetup.SettingStock);

                        // Data rows start at row 3 and are numbered from 1 in column 0. A 30-row
                        // template leaves room for 27 cables.
                        int index = 3;
                        foreach (var name in tableCL)
                        {
                            string[] text = name.Split(' ');
                            CableTableTemplate.Cells[index, 0].TextString = (index - 2).ToString();
                            CableTableTemplate.Cells[index, 1].TextString = text[0];
                            CableTableTemplate.Cells[index, 2].TextString = text[1];

                            var selectCL = CL.Where(x => x.MarkCable == name);
                            // The total sums ActualLength over every loop with exactly this mark
                            // across all merged drawings. A loop whose schedule row was never
                            // written adds whatever its ActualLength already held.
                            double sumActual = selectCL.Sum(x => x.ActualLength);

                            CableTableTemplate.Cells[index, 3].TextString = sumActual.ToString();
                            // The stock is the configured percentage of the total, rounded up.
                            // Example: a total of 155 with SettingStock 5 gives 7.75, rounded to
                            // 8, and 163 in column 5.
                            double exActualLength = Math.Ceiling(sumActual * (cableMagazineSetup.SettingStock / 100.0));
                            CableTableTemplate.Cells[index, 4].TextString = exActualLength.ToString();
                            CableTableTemplate.Cells[index, 5].TextString = (sumActual + exActualLength).ToString();

                            index++;
                        }
                        // Rows after the last cable row are deleted, keeping the three heading
                        // rows plus one row per cable.
                        CableTableTemplate.DeleteRows(tableCL.Count() + 3, CableTableTemplate.Rows.Count - (tableCL.Count() + 3));
                    }

                    // The commit keeps the table edits and layout erasures in the side database.
                    // That database is then saved over the file it was read from, in the current
                    // DWG format.
                    tr.Commit();
                }
                //Save the new object to the database.
                dbase.SaveAs(FullPath, DwgVersion.Current);
            }
        }

        #endregion - methods -
    }
}
