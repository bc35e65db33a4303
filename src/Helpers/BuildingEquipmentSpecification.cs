/*
 * Computes an installed cable length for each loop from its plan length and the devices on it,
 * then writes an equipment and materials list into a table inside a drawing file on disk.
 * SetEquipmentSpecification merges the per-floor equipment and cable records held in
 * BuildingCableMagazine and calls GetActualLength, which sets ActualLength on the matching cable
 * records. Both lists are then grouped, and the groups fill a matching model-space table in a side
 * database while the active document is locked. After filling, unused template rows are deleted
 * and surplus layouts are erased according to the row count. The file is then saved back to its
 * own path.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using syvavel.Entity;
using syvavel.Properties;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using static System.Math;

namespace syvavel.Helpers
{
    /// <summary>
    /// Ведомость
    /// </summary>
    public class BuildingEquipmentSpecification
    {
        /// <summary>
        /// Расчет длины
        /// </summary>
        public static void GetActualLength(List<EquipmentDescriptionStatements> equipments, List<CableLoopForStatements> cablesLoops)
        {
            // Panels are the records that carry NumberOfLoops but no IntersectionPoint, and
            // devices are the records that have an IntersectionPoint. Ordering by NumberPanel only
            // fixes the order in which loops are processed, because each loop's result is computed
            // on its own.
            var panels = equipments.Where(x => x.NumberOfLoops != null && x.IntersectionPoint == null).OrderBy(x => x.NumberPanel);
            // All lengths here are in metres. The allowances below are differences between these
            // heights, doubled.
            var lengthPanelEnd = 3.0; // метры длина от забоя до Панели
            var lengthPanelStart = 2.6; // метры длина от Панели до верхушки
            var lengthPanelStop = 0.8; // метры длина между устройствами

            // (3.0 − 2.6) × 2 ≈ 0.8 m, added once per ceiling-mounted device.
            var lengthJBoxAndISM = ((lengthPanelEnd - lengthPanelStart) * 2);
            // (3.0 − 1.1) × 2 = 3.8 m, added once per device whose name contains "ИР-П" or
            // "ИР-Охрана".
            var lengthJBoxAndAR = ((lengthPanelEnd - 1.1) * 2);
            // (3.0 − 1.5) × 2 = 3.0 m. It is used for devices below one metre and for the listed
            // symbol names, and the same value is added inline as the panel allowance in the
            // single-loop branch.
            var lengthJBoxAndDevice = (lengthPanelEnd - 1.5) * 2; // Длина короба для установки устройств (1500/750/500/300/200 мм )
            // The 2 percent margin is applied after the first rounding up and is rounded up again.
            double percentageResult = 0.02; // процент запаса

            foreach (var panel in panels)
            {
                // A value of 1 means the panel's LoopNumber is a single loop number. Every other
                // value goes to the else branch, which reads exactly two loop numbers.
                if (panel.NumberOfLoops == 1) // 1 ШС
                {
                    // Devices are matched to the loop by exact string equality of LoopNumber. The
                    // ordering by NumberinLoop does not change any of the sums below.
                    var equipmentsForPanel = equipments.Where(x => !string.IsNullOrEmpty(x.LoopNumber) && x.IntersectionPoint != null && x.LoopNumber == panel.LoopNumber).OrderBy(x => x.NumberinLoop);

                    // Only the first cable record with this loop number receives ActualLength, and
                    // later records with the same number keep their current value. If the loop has
                    // no devices or no cable record, nothing is written for it.
                    var cableLoop = cablesLoops.FirstOrDefault(x => !string.IsNullOrEmpty(x.LoopNumber) && x.LoopNumber == panel.LoopNumber);
                    if (equipmentsForPanel.Any() && cableLoop != null)
                    {
                        // Длина линиии расчете по плану
                        var lengthLPlan = cableLoop.Length / 1000; // метров/угол  на
                        //  Запас на разделку кабеля
                        lengthLPlan += ((equipmentsForPanel.Count() + 1) * lengthPanelStop);
                        // Длина меньше  Панели
                        lengthLPlan += (lengthPanelEnd - 1.5) * 2;
                        // Извещатели ручные
                        var manualPullStations = equipmentsForPanel.Where(x => x.VisibilityName.Contains("ИР-П") || x.VisibilityName.Contains("ИР-Охрана"));
                        lengthLPlan += (manualPullStations.Count()) * lengthJBoxAndAR;
                        // Извеатели с подвесным потолком
                        var upToTheCeiling = equipmentsForPanel.Where(x => x.VisibilityName.Contains("(на подвесном потолке)") || x.VisibilityName.Contains("ИСМ220 исполнение 4"));
                        // The filters are independent, so a device whose VisibilityName matches
                        // several of them adds each matching allowance. For example, a name
                        // containing both "(на подвесном потолке)" and "ИСМ" (but not "ИСМ220
                        // исполнение 4") adds 0.8 m and 3.0 m.
                        lengthLPlan += (upToTheCeiling.Count()) * lengthJBoxAndISM;

                        // Устрйоства ниже 1 метра
                        var devicesBelowOneMeter = equipmentsForPanel.Where(x => (!x.VisibilityName.Contains("ИСМ220 исполнение 4") && x.VisibilityName.Contains("ИСМ")) || x.VisibilityName.Contains("АР5"));
                        // Names containing "ИСМ" count here unless they contain "ИСМ220 исполнение
                        // 4", which is counted in the ceiling group instead. Any name containing
                        // "АР5" also counts.
                        lengthLPlan += (devicesBelowOneMeter.Count()) * lengthJBoxAndDevice;

                        // The first clause needs the infrared symbol name and rejects the
                        // five-loop expander name. Every other name matches on its own as a
                        // substring. All matching is ordinal and case-sensitive.
                        var devices = equipmentsForPanel.Where(x =>
                      (!x.VisibilityName.Contains("УГО адресный расширитель на 5 ШС АР")
                      && x.VisibilityName.Contains("УГО инфракрасного извещателя АОПИ"))
                      || x.VisibilityName.Contains("УГО извещатель разбития стекла ИРС")
                      || x.VisibilityName.Contains("УГО извещателя магнито-контактного АМК")
                      || x.VisibilityName.Contains("УГО адресного извещателя вибрационного АВИ")
                      || x.VisibilityName.Contains("УГО адресного расширителя АР")
                      || x.VisibilityName.Contains("УГО адресного расширителя на 2 ШС АР")
                      || x.VisibilityName.Contains("УГО свето-звукового оповещателя верх ОСЗ")
                      || x.VisibilityName.Contains("УГО модуля пожаротушения МПТ10")
                      || x.VisibilityName.Contains("УГО модуля изоляции замыкания МКЗ")

                        );
                        lengthLPlan += (devices.Count()) * lengthJBoxAndDevice;
                        // Длина меньше  под фальшполом
                        var lengthLPlanEndUnderRaisedFloor = (lengthPanelEnd - 0.5) * 2;
                        // В пасуажах под фальщполом
                        var underRaisedFloor = equipmentsForPanel.Where(x => x.VisibilityName.Contains("(под фальшполом)"));
                        // (3.0 − 0.5) × 2 = 5.0 m for each device whose name contains "(под
                        // фальшполом)".
                        lengthLPlan += (underRaisedFloor.Count()) * lengthLPlanEndUnderRaisedFloor;

                        // Example: a Length of 45000 gives 45 m. Four devices add (4 + 1) × 0.8 =
                        // 4.0, the panel allowance adds 3.0 and one manual device adds 3.8, for
                        // 55.8 in total, which rounds up to 56.
                        lengthLPlan = Ceiling(lengthLPlan);

                        // Запас
                        var percentage = lengthLPlan * percentageResult;
                        // The margin is taken from the already rounded value: 56 × 0.02 = 1.12, so
                        // ActualLength becomes Ceiling(57.12) = 58.
                        cableLoop.ActualLength = Ceiling(lengthLPlan + percentage);
                    }
                }
                else // 2 ШС
                {
                    // For a multi-loop panel, LoopNumber holds loop numbers separated by ';'.
                    // Index 1 is read below, so a value without a ';' throws
                    // IndexOutOfRangeException, and any entries after the second are ignored.
                    var NumberinLoops = panel.LoopNumber.Split(';');

                    // Each of the two loops gets its own device set and cable record and is
                    // computed independently.
                    var equipmentsForPanelA = equipments.Where(x => !string.IsNullOrEmpty(x.LoopNumber) && x.IntersectionPoint != null && x.LoopNumber == NumberinLoops[0]).OrderBy(x => x.NumberinLoop);
                    var equipmentsForPanelB = equipments.Where(x => !string.IsNullOrEmpty(x.LoopNumber) && x.IntersectionPoint != null && x.LoopNumber == NumberinLoops[1]).OrderBy(x => x.NumberinLoop);

                    var cableLoopA = cablesLoops.FirstOrDefault(x => !string.IsNullOrEmpty(x.LoopNumber) && x.LoopNumber == NumberinLoops[0]);
                    var cableLoopB = cablesLoops.FirstOrDefault(x => !string.IsNullOrEmpty(x.LoopNumber) && x.LoopNumber == NumberinLoops[1]);

                    // The steps match the single-loop branch, except that the panel allowance is
                    // 3.0 − 1.5 = 1.5 m and is not doubled, so the same inputs give 1.5 m less
                    // before rounding.
                    if (equipmentsForPanelA.Any() && cableLoopA != null) // A
                    {
                        var cableSize = cableLoopA.MarkCable.Split(' ');
                        // Длина линиии расчете по плану
                        var lengthLPlan = cableLoopA.Length / 1000; // метров/угол  на
                        //  Запас на разделку кабеля
                        lengthLPlan += ((equipmentsForPanelA.Count() + 1) * lengthPanelStop);
                        // Длина меньше  Панели
                        lengthLPlan += (lengthPanelEnd - 1.5);
                        // Извещатели ручные
                        var manualPullStations = equipmentsForPanelA.Where(x => x.VisibilityName.Contains("ИР-П") || x.VisibilityName.Contains("ИР-Охрана"));
                        lengthLPlan += (manualPullStations.Count()) * lengthJBoxAndAR;
                        // Извеатели с подвесным потолком
                        var upToTheCeiling = equipmentsForPanelA.Where(x => x.VisibilityName.Contains("(на подвесном потолке)") || x.VisibilityName.Contains("ИСМ220 исполнение 4"));
                        lengthLPlan += (upToTheCeiling.Count()) * lengthJBoxAndISM;

                        // Устрйоства ниже 1 метра
                        var devicesBelowOneMeter = equipmentsForPanelA.Where(x => (!x.VisibilityName.Contains("ИСМ220 исполнение 4") && x.VisibilityName.Contains("ИСМ")) || x.VisibilityName.Contains("АР5"));
                        lengthLPlan += (devicesBelowOneMeter.Count()) * lengthJBoxAndDevice;

                        var devices = equipmentsForPanelA.Where(x =>
                      (!x.VisibilityName.Contains("УГО адресный расширитель на 5 ШС АР")
                      && x.VisibilityName.Contains("УГО инфракрасного извещателя АОПИ"))
                      || x.VisibilityName.Contains("УГО извещатель разбития стекла ИРС")
                      || x.VisibilityName.Contains("УГО извещателя магнито-контактного АМК")
                      || x.VisibilityName.Contains("УГО адресного извещателя вибрационного АВИ")
                      || x.VisibilityName.Contains("УГО адресного расширителя АР")
                      || x.VisibilityName.Contains("УГО адресного расширителя на 2 ШС АР")
                      || x.VisibilityName.Contains("УГО свето-звукового оповещателя верх ОСЗ")
                      || x.VisibilityName.Contains("УГО модуля пожаротушения МПТ10")
                      || x.VisibilityName.Contains("УГО модуля изоляции замыкания МКЗ")

                        );
                        lengthLPlan += (devices.Count()) * lengthJBoxAndDevice;
                        // Длина меньше  под фальшполом
                        var lengthLPlanEndUnderRaisedFloor = (lengthPanelEnd - 0.5) * 2;
                        // В пасуажах под фальщполом
                        var underRaisedFloor = equipmentsForPanelA.Where(x => x.VisibilityName.Contains("(под фальшполом)"));
                        lengthLPlan += (underRaisedFloor.Count()) * lengthLPlanEndUnderRaisedFloor;

                        lengthLPlan = Ceiling(lengthLPlan);

                        // Запас
                        var percentage = lengthLPlan * percentageResult;
                        // This sets the result for the first loop only. The block below repeats
                        // the same steps for the second loop with its own devices.
                        cableLoopA.ActualLength = Ceiling(lengthLPlan + percentage);
                    }
                    // This check runs even when the first loop was skipped, so the second loop can
                    // still get a length when the first has no devices or no cable record.
                    if (equipmentsForPanelB.Any() && cableLoopB != null) // B
                    {
                        var cableSize = cableLoopB.MarkCable.Split(' ');
                        // Длина линиии расчете по плану
                        var lengthLPlan = cableLoopB.Length / 1000; // метров/угол  на
                        //  Запас на разделку кабеля
                        lengthLPlan += ((equipmentsForPanelB.Count() + 1) * lengthPanelStop);
                        // Длина меньше  Панели
                        lengthLPlan += (lengthPanelEnd - 1.5);
                        // Извещатели ручные
                        var manualPullStations = equipmentsForPanelB.Where(x => x.VisibilityName.Contains("ИР-П") || x.VisibilityName.Contains("ИР-Охрана"));
                        lengthLPlan += (manualPullStations.Count()) * lengthJBoxAndAR;
                        // Извеатели с подвесным потолком
                        var upToTheCeiling = equipmentsForPanelB.Where(x => x.VisibilityName.Contains("(на подвесном потолке)") || x.VisibilityName.Contains("ИСМ220 исполнение 4"));
                        lengthLPlan += (upToTheCeiling.Count()) * lengthJBoxAndISM;

                        // Устрйоства ниже 1 метра
                        var devicesBelowOneMeter = equipmentsForPanelB.Where(x => (!x.VisibilityName.Contains("ИСМ220 исполнение 4") && x.VisibilityName.Contains("ИСМ")) || x.VisibilityName.Contains("АР5"));
                        lengthLPlan += (devicesBelowOneMeter.Count()) * lengthJBoxAndDevice;

                        var devices = equipmentsForPanelB.Where(x =>
                    (!x.VisibilityName.Contains("УГО адресный расширитель на 5 ШС АР")
                    && x.VisibilityName.Contains("УГО инфракрасного извещателя АОПИ"))
                    || x.VisibilityName.Contains("УГО извещатель разбития стекла ИРС")
                    || x.VisibilityName.Contains("УГО извещателя магнито-контактного АМК")
                    || x.VisibilityName.Contains("УГО адресного извещателя вибрационного АВИ")
                    || x.VisibilityName.Contains("УГО адресного расширителя АР")
                    || x.VisibilityName.Contains("УГО адресного расширителя на 2 ШС АР")
                    || x.VisibilityName.Contains("УГО свето-звукового оповещателя верх ОСЗ")
                    || x.VisibilityName.Contains("УГО модуля пожаротушения МПТ10")
                    || x.VisibilityName.Contains("УГО модуля изоляции замыкания МКЗ")

                      );
                        lengthLPlan += (devices.Count()) * lengthJBoxAndDevice;
                        // Длина меньше  под фальшполом
                        var lengthLPlanEndUnderRaisedFloor = (lengthPanelEnd - 0.5) * 2;
                        // В пасуажах под фальщполом
                        var underRaisedFloor = equipmentsForPanelB.Where(x => x.VisibilityName.Contains("(под фальшполом)"));
                        lengthLPlan += (underRaisedFloor.Count()) * lengthLPlanEndUnderRaisedFloor;

                        lengthLPlan = Ceiling(lengthLPlan);

                        // Запас
                        var percentage = lengthLPlan * percentageResult;
                        cableLoopB.ActualLength = Ceiling(lengthLPlan + percentage);
                    }
                }
            }
        }

        /// <summary>
        /// Записать спецификацию оборудования и материалов
        /// </summary>
        /// <param name="FullPath">Полный путь к файлу</param>
        /// <param name="equipmentSpecificationSetup">Коэффициенты расчета</param>
        public static void SetEquipmentSpecification(string FullPath, EquipmentSpecificationSetup equipmentSpecificationSetup)
        {
            var equipmentSpecifications = new List<EquipmentDescriptionStatements>();
            var materialsSpecifications = new List<CableLoopForStatements>();

            // Every floor's records are merged into two flat lists. The cable collection is
            // indexed with each equipment floor key, so it is expected to hold the same keys.
            foreach (var buildingFloor in BuildingCableMagazine.equipmentsStatements)
            {
                equipmentSpecifications.AddRange(buildingFloor.Value);
                materialsSpecifications.AddRange(BuildingCableMagazine.cablesLoopForStatements[buildingFloor.Key]);
            }

            // actualLength
            GetActualLength(equipmentSpecifications, materialsSpecifications);

            // GroupBy keeps the order in which keys first appear, so equipment groups come out in
            // Feature order of their first member. Each row takes Feature and Manufactured from
            // that first member. These queries are deferred and run while the table is filled,
            // after GetActualLength has set ActualLength.
            var eqGroups = equipmentSpecifications.OrderBy(x => x.Feature).GroupBy(x => x.Mark);
            // Cables are grouped by MarkCable, so every loop that uses the same cable mark is
            // summed into one row.
            var cablesGroups = materialsSpecifications.OrderBy(x => x.TitleCable).GroupBy(x => x.MarkCable);

            // Ceiling-mounted А2ДПИ are found by VisibilityName. The next query takes records
            // whose Mark equals "А2ДПИ" and whose name lacks the ceiling text, so the two sets
            // never overlap.
            var aPartRing = equipmentSpecifications.Where(x => x.VisibilityName.Contains("А2ДПИ (на подвесном потолке)"));
            var aPart = equipmentSpecifications.Where(x => x.Mark == "А2ДПИ" && !x.VisibilityName.Contains("А2ДПИ (на подвесном потолке)"));

            var aTPart = equipmentSpecifications.Where(x => x.VisibilityName.Contains("АТИ (на подвесном потолке)") || x.VisibilityName.Contains("А3ДПИ (на подвесном потолке)"));
            // This query matches the marks exactly and does not exclude ceiling names. A
            // ceiling-mounted device with one of these marks is therefore counted both here and in
            // the query above.
            var aTPart1 = equipmentSpecifications.Where(x => x.Mark == "А3ДПИ" || x.Mark == "АТИ");

            Document doc = Application.DocumentManager.MdiActiveDocument;
            // Without an active document there is no editor for messages and no document to lock,
            // so the method returns and writes nothing.
            if (doc == null) return;


            // This is a side database with no document attached: false skips creating a default
            // drawing, and the file is read into it below. The active document stays locked until
            // the block ends.
            using (Database db = new Database(false, true))
            using (doc.LockDocument())
            {
                try
                {
                    // The file is opened with FileShare.ReadWrite and code-page conversion
                    // allowed.
                    db.ReadDwgFile(FullPath, FileShare.ReadWrite, true, "");
                }
                catch
                {
                    // Any exception from reading is reported with this message, and the method
                    // returns without writing.
                    doc.Editor.WriteMessage("Файл удален, обработка не возможно.\n");
                    return;
                }
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    // Model space is opened for write because tables inside it are opened for
                    // write and lose rows.
                    BlockTableRecord btr = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);

                    foreach (ObjectId id1 in btr)
                    {
                        // Checking the DXF class name first avoids opening every entity in model
                        // space.
                        if (id1.ObjectClass.DxfName == "ACAD_TABLE")
                        {
                            var ent = tr.GetObject(id1, OpenMode.ForWrite) as Table;
                            // Only a model-space table with more than 350 rows and the "DRAREREX" style
                            // is filled. Any other table is left untouched.
                            if (ent.Rows.Count > 350 && ent.TableStyleName == "DRAREREX")
                            {
                                // Row 0 is left as the template header. Numbering in column 0
                                // starts at 1 and counts only item rows, not the materials
                                // heading. If several tables match, each gets the same content.
                                var row = 1; var number = 1;

                                foreach (var group in eqGroups)
                                {
                                    // Columns are 0 number, 1 Feature, 2 Mark, 4 Manufactured, 5
                                    // unit, 6 count and 8 spare parts. Columns 3 and 7 are
                                    // cleared.
                                    var eGroup = group.First();
                                    ent.Cells[row, 0].TextString = number.ToString();
                                    ent.Cells[row, 1].TextString = eGroup.Feature;
                                    ent.Cells[row, 3].TextString = "";
                                    ent.Cells[row, 4].TextString = eGroup.Manufactured;
                                    ent.Cells[row, 5].TextString = "шт.";
                                    ent.Cells[row, 6].TextString = group.Count().ToString();
                                    ent.Cells[row, 7].TextString = "";
                                    // SettingZIP is a percentage, and the cast makes the division
                                    // fractional. For example, 23 units at 10 percent give 2.3,
                                    // which rounds up to 3 and is shown as "ЗИП 3" only when
                                    // SettingConsiderZIP is set.
                                    var zippp = Math.Ceiling(group.Count() * ((double)(equipmentSpecificationSetup.SettingZIP) / 100)).ToString();
                                    ent.Cells[row, 8].TextString = equipmentSpecificationSetup.SettingConsiderZIP ? "ЗИП " + zippp : "";
                                    // A mark containing "ИБП" takes two rows: its own, then a
                                    // battery row with its own item number and no quantity. The
                                    // increments here plus those after the branch advance number
                                    // and row by two in total.
                                    if (eGroup.Mark.Contains("ИБП"))
                                    {
                                        ent.Cells[row, 2].TextString = eGroup.Mark;
                                        number++;
                                        row++;
                                        ent.Cells[row, 0].TextString = number.ToString();
                                        ent.Cells[row, 1].TextString = "Аккумуляторная батарея";
                                        ent.Cells[row, 2].TextString = "";
                                        ent.Cells[row, 3].TextString = "";
                                        ent.Cells[row, 4].TextString = "";
                                        ent.Cells[row, 5].TextString = "шт.";
                                        ent.Cells[row, 6].TextString = "";
                                        ent.Cells[row, 7].TextString = "";
                                        ent.Cells[row, 8].TextString = "";
                                    }
                                    else
                                    {
                                        ent.Cells[row, 2].TextString = eGroup.Mark;
                                    }
                                    number++;
                                    row++;
                                }
                                // The base row counts every А3ДПИ or АТИ by exact Mark, whatever
                                // its mounting.
                                bool a3 = aTPart1.Any();
                                if (a3)
                                {
                                    ent.Cells[row, 0].TextString = number.ToString();
                                    ent.Cells[row, 1].TextString = "База А3ДПИ/АТИ (цвет белый)";
                                    ent.Cells[row, 2].TextString = "База А3ДПИ(АТИ)";
                                    ent.Cells[row, 3].TextString = "";
                                    ent.Cells[row, 4].TextString = "ООО СИГМА-ИС";
                                    ent.Cells[row, 5].TextString = "шт.";
                                    ent.Cells[row, 6].TextString = aTPart1.Count().ToString();
                                    ent.Cells[row, 7].TextString = "";
                                    var zippp1 = Math.Ceiling(aTPart1.Count() * ((double)(equipmentSpecificationSetup.SettingZIP) / 100)).ToString();
                                    ent.Cells[row, 8].TextString = equipmentSpecificationSetup.SettingConsiderZIP ? "ЗИП " + zippp1 : "";
                                    number++;
                                    row++;
                                }
                                // The mounting-kit row counts only the ceiling-mounted А3ДПИ and
                                // АТИ, taken from the VisibilityName match.
                                bool a3ring = aTPart.Any();
                                if (a3ring)
                                {
                                    ent.Cells[row, 0].TextString = number.ToString();
                                    ent.Cells[row, 1].TextString = "Монтажный комплект для установки А3ДПИ/АТИ в подвесной потолок (поставляется без базы)";
                                    ent.Cells[row, 2].TextString = "";
                                    ent.Cells[row, 3].TextString = "";
                                    ent.Cells[row, 4].TextString = "ООО СИГМА-ИС";
                                    ent.Cells[row, 5].TextString = "шт.";
                                    ent.Cells[row, 6].TextString = aTPart.Count().ToString();
                                    ent.Cells[row, 7].TextString = "";
                                    var zippp1r = Math.Ceiling(aTPart.Count() * ((double)(equipmentSpecificationSetup.SettingZIP) / 100)).ToString();
                                    ent.Cells[row, 8].TextString = equipmentSpecificationSetup.SettingConsiderZIP ? "ЗИП " + zippp1r : "";
                                    number++;
                                    row++;
                                }
                                // The aPart query compares Mark with "А2ДПИ" and excludes the
                                // ceiling-mounted variant.
                                bool a2 = aPart.Any();
                                // This row counts the А2ДПИ not mounted on a suspended ceiling.
                                // Ceiling-mounted ones get the next row instead, whose kit text
                                // includes the base.
                                if (a2)
                                {
                                    ent.Cells[row, 0].TextString = number.ToString();
                                    ent.Cells[row, 1].TextString = "База А2ДПИ (цвет белый)";
                                    ent.Cells[row, 2].TextString = "База А2ДПИ";
                                    ent.Cells[row, 3].TextString = "";
                                    ent.Cells[row, 4].TextString = "ООО СИГМА-ИС";
                                    ent.Cells[row, 5].TextString = "шт.";
                                    ent.Cells[row, 6].TextString = aPart.Count().ToString();
                                    ent.Cells[row, 7].TextString = "";
                                    var zippp2 = Math.Ceiling(aPart.Count() * ((double)(equipmentSpecificationSetup.SettingZIP) / 100)).ToString();
                                    ent.Cells[row, 8].TextString = equipmentSpecificationSetup.SettingConsiderZIP ? "ЗИП " + zippp2 : "";
                                    number++;
                                    row++;
                                }
                                bool a2ring = aPartRing.Any();
                                if (a2ring)
                                {
                                    ent.Cells[row, 0].TextString = number.ToString();
                                    ent.Cells[row, 1].TextString = "Монтажный комплект для крепления А2ДПИ на подвесном потолке вместе с базой.";
                                    ent.Cells[row, 2].TextString = "";
                                    ent.Cells[row, 3].TextString = "";
                                    ent.Cells[row, 4].TextString = "ООО СИГМА-ИС";
                                    ent.Cells[row, 5].TextString = "шт.";
                                    ent.Cells[row, 6].TextString = aPartRing.Count().ToString();
                                    ent.Cells[row, 7].TextString = "";
                                    var zippp2r = Math.Ceiling(aPartRing.Count() * ((double)(equipmentSpecificationSetup.SettingZIP) / 100)).ToString();
                                    ent.Cells[row, 8].TextString = equipmentSpecificationSetup.SettingConsiderZIP ? "ЗИП " + zippp2r : "";
                                    number++;
                                    row++;
                                }
                                // The materials heading is written only when at least one cable
                                // group exists. It carries MText formatting codes for font, bold
                                // and underline, and it takes no item number.
                                if (cablesGroups.Any())
                                {
                                    ent.Cells[row, 0].TextString = "";
                                    ent.Cells[row, 1].TextString = "{\\fISOCPEUR|b1|i0|c204|p34;\\LМатериалы}";
                                    ent.Cells[row, 1].Alignment = CellAlignment.MiddleCenter;
                                    ent.Cells[row, 1].TextHeight = 3;
                                    row++;

                                    foreach (var group in cablesGroups)
                                    {
                                        var cablesGroupList = group.ToList();
                                        var cGroup = cablesGroupList.First();
                                        var totalLength = cablesGroupList.Sum(x => x.ActualLength);
                                        // ActualLength is summed over all loops sharing the mark,
                                        // then a stock percentage from the application settings is
                                        // added and rounded up. For example, 58 + 42 = 100 at 5
                                        // percent gives 105. This comes on top of the 2 percent
                                        // margin already inside each ActualLength.
                                        var totalLengthString = (totalLength + Math.Ceiling(totalLength * (Settings.Default.CurrentStock / 100d))).ToString();

                                        ent.Cells[row, 0].TextString = number.ToString();
                                        ent.Cells[row, 1].TextString = cGroup.TitleCable;
                                        ent.Cells[row, 2].TextString = cGroup.MarkCable;
                                        ent.Cells[row, 3].TextString = "";
                                        ent.Cells[row, 4].TextString = cGroup.ManufacturerCable;
                                        ent.Cells[row, 5].TextString = "м";
                                        ent.Cells[row, 6].TextString = totalLengthString;
                                        ent.Cells[row, 7].TextString = "";
                                        ent.Cells[row, 8].TextString = "";
                                        number++;
                                        row++;
                                    }
                                }

                                if (row != 0)
                                {
                                    // row now points at the first unused row, so everything from
                                    // there to the end of the template is deleted.
                                    ent.DeleteRows(row, ent.Rows.Count - row);
                                    // With integer division, fewer than 16 rows (header included)
                                    // fit on one sheet. Only layouts with TabOrder 0 or 1 stay,
                                    // that is model space and the first paper layout.
                                    if ((row / 16) <= 0)
                                    {
                                        DBDictionary layoutDictLine = tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead, false) as DBDictionary;
                                        foreach (DBDictionaryEntry item in layoutDictLine)
                                        {
                                            Layout layoutL = tr.GetObject(item.Value, OpenMode.ForWrite) as Layout;
                                            if (layoutL.TabOrder > 1)
                                            {
                                                layoutL.Erase(true);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The first sheet holds 16 rows and each later sheet 20.
                                        // With row = 50, (50 − 16) / 20 = 1.7 rounds up to 2, plus
                                        // the first sheet gives 3, so layouts with TabOrder above
                                        // 3 are erased. With row = 16 the result is 1.
                                        double pageNumb = Math.Ceiling((row - 16d) / 20d) + 1;
                                        DBDictionary layoutDictLine = tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead, false) as DBDictionary;
                                        foreach (DBDictionaryEntry item in layoutDictLine)
                                        {
                                            Layout layoutL = tr.GetObject(item.Value, OpenMode.ForWrite) as Layout;
                                            if (layoutL.TabOrder > pageNumb)
                                            {
                                                layoutL.Erase(true);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    ent.DeleteRows(1, ent.Rows.Count);
                                    DBDictionary layoutDict = tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead, false) as DBDictionary;
                                    foreach (DBDictionaryEntry item in layoutDict)
                                    {
                                        Layout layoutL = tr.GetObject(item.Value, OpenMode.ForWrite) as Layout;
                                        if (layoutL.TabOrder > 1)
                                        {
                                            layoutL.Erase(true);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Commit keeps the cell edits, row deletions and layout erasures. Without it,
                    // they are rolled back when the transaction is disposed.
                    tr.Commit();
                }
                // The drawing is saved over the source file in the newest DWG format after the
                // transaction has closed. This also happens when no table matched.
                db.SaveAs(FullPath, DwgVersion.Newest);
            }
        }
    }
}
