/*
 * Scans the model space of the active drawing and reports each block reference found there with
 * its name, taking the name from the dynamic block definition when the reference is dynamic.
 * GetBlocksDeletes returns reference and name pairs, while GetNameBlocksDeletes returns only the
 * names, without duplicates. Each call opens its own transaction on the active document and only
 * reads.
 */
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;

namespace syvavel.Entity
{
    /// <summary>
    /// Описание класса для удаления блоков
    /// </summary>
    public class BlocksDelete
    {
        /// <summary>
        /// Блок
        /// </summary>
        public BlockReference BlockRef { get; set; }
        /// <summary>
        /// Наименование блока
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Список доступных блоков для удаления
        /// </summary>
        /// <returns></returns>
        public static List<BlocksDelete> GetBlocksDeletes()
        {
            List<BlocksDelete> ListValues = new List<BlocksDelete>();

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord currSpaceBlock = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);

                foreach (ObjectId currEntityId in currSpaceBlock)
                {
                    // Checking the DXF class name on the ObjectId lets entities that are not block
                    // inserts be skipped without opening them, and keeps the cast below from
                    // failing.
                    if (currEntityId.ObjectClass.DxfName == "INSERT")
                    {
                        BlockReference blRef = (BlockReference)tr.GetObject(currEntityId, OpenMode.ForRead);
                        string name = blRef.Name;

                        // A dynamic block reference whose properties differ from the defaults
                        // points to an anonymous definition, so its own Name is not the name the
                        // user sees; the dynamic definition gives the logical name.
                        if (blRef.IsDynamicBlock)
                        {
                            //логического имя блока
                            BlockTableRecord btr = tr.GetObject(blRef.DynamicBlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                            name = btr.Name;
                        }
                        // The list keeps one entry per insert, so repeated names remain here,
                        // unlike in GetNameBlocksDeletes.
                        ListValues.Add(new BlocksDelete() { BlockRef = blRef, Name = name });
                    }
                }
                // Only reads happen; committing ends the transaction normally instead of letting
                // disposal abort it.
                tr.Commit();
            }
            return ListValues;
        }

        /// <summary>
        /// Спиок названий блоков для удаления
        /// </summary>
        /// <returns></returns>
        public static List<string> GetNameBlocksDeletes()
        {
            List<string> ListValues = new List<string>();

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord currSpaceBlock = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);

                foreach (ObjectId currEntityId in currSpaceBlock)
                {
                    if (currEntityId.ObjectClass.DxfName == "INSERT")
                    {
                        BlockReference blRef = (BlockReference)tr.GetObject(currEntityId, OpenMode.ForRead);
                        string name = blRef.Name;

                        if (blRef.IsDynamicBlock)
                        {
                            //логического имя блока
                            BlockTableRecord btr = tr.GetObject(blRef.DynamicBlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                            name = btr.Name;
                        }
                        ListValues.Add(name);
                    }
                }
                tr.Commit();
            }
            // Several inserts of one block, for example three copies of the same dynamic block,
            // add the same name three times; Distinct leaves one.
            return ListValues.Distinct().ToList();
        }
    }
}
