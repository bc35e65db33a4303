/*
 * Brings the attribute references of a block's existing insertions back in line with the block
 * definition's attribute definitions, keeping the text for tags that still exist. AttSync runs the
 * work in its own committed transaction, with the block's database as the working database.
 * SynchronizeAttributes collects the definitions and walks the direct references, and for dynamic
 * blocks also the references to their anonymous copies. ResetAttributes erases and recreates each
 * reference's attributes. SynchronizeAttributes and ResetAttributes both need a transaction
 * already open on the database.
 */
using System.Collections.Generic;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace syvavel.Utilits
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Синхронизация атрибутов вне транзакции вызывающего: the record's drawing becomes the
        /// working database while its own transaction synchronizes and commits. The three flags
        /// follow the host's ATTSYNC call shape; every reference is synchronized.
        /// </summary>
        public static void AttSync(this BlockTableRecord target, bool directOnly, bool removeSuperfluous, bool setAttDefValues)
        {
            // The switcher is the outer using, so it is disposed after the transaction and
            // restores the previous working database even if synchronization throws.
            using (new WorkingDatabaseSwitcher(target.Database))
            using (var tr = target.Database.TransactionManager.StartTransaction())
            {
                target.SynchronizeAttributes();
                // Without Commit, the erased and newly created attributes would be rolled back
                // when the transaction is disposed.
                tr.Commit();
            }
        }

        /// <summary>
        ///     Синхронизация атрибутов. Атрибуты блоков, уже
        ///     вставленных в чертеж, приводятся к виду,
        ///     описанному в определении блока, с
        ///     сохранением значений, существующих в полях
        ///     атрибутов с определениями, имена тегов
        ///     которых не изменились.
        /// </summary>
        /// <exception cref="Exception">
        ///     Throws an exception if there is no
        ///     transaction running.
        /// </exception>
        public static void SynchronizeAttributes(this BlockTableRecord target)
        {
            if(target == null) throw new System.ArgumentNullException("btr");
            // Every object is opened through the innermost open transaction, so that transaction
            // owns all the changes.
            var t = target.Database.TransactionManager.TopTransaction;
            if (t == null) throw new Exception(ErrorStatus.NoActiveTransactions);
            // ObjectClass is compared before opening, so only attribute definitions are opened,
            // not every entity in the block.
            var attClass =  RXObject.GetClass(typeof(AttributeDefinition));
            var attDefs = new List<AttributeDefinition>();
            foreach (var id in target)
            {
                if (id.ObjectClass == attClass)
                {
                    var attDef = (AttributeDefinition)t.GetObject(id, OpenMode.ForRead);
                    attDefs.Add(attDef);
                }
            }
            // With directOnly true, only references inserted directly are returned, not references
            // nested inside other blocks.
            var brIds = target.GetBlockReferenceIds(
              true, false
            );
            foreach (ObjectId brId in brIds)
            {
                var br = (BlockReference)t.GetObject(brId, OpenMode.ForWrite);
                ResetAttributes(br,attDefs);
            }            
            
            // Dynamic block insertions can point to anonymous copies of the record, so their
            // references are collected from each copy and get this record's definitions.
            if (target.IsDynamicBlock)
            {
                var btrAnons = target.GetAnonymousBlockIds();
                foreach (ObjectId id in btrAnons)
                {
                    var btrAnon =(BlockTableRecord) t.GetObject(id,OpenMode.ForRead);

                    var brAnons = btrAnon.GetBlockReferenceIds(
                      true, false
                    );
                    foreach (ObjectId brId in brAnons)
                    {
                        var br =(BlockReference)t.GetObject(brId, OpenMode.ForWrite);
                        ResetAttributes(br, attDefs);
                    }
                }
            }            
        }

        private static void ResetAttributes(this BlockReference br, List<AttributeDefinition> attDefs)
        {
            var tm = br.Database.TransactionManager;
            var atts = new Dictionary<string,string>();
            // Old values are keyed by tag; if a reference holds two attributes with the same tag,
            // Dictionary.Add throws.
            foreach (ObjectId id in br.AttributeCollection)
            {
                // Erased ids still appear in the collection, so they are skipped.
                if (!id.IsErased)
                {
                    var att =(AttributeReference) tm.GetObject(id, OpenMode.ForWrite);
                    // Multiline attributes keep their MText contents, and single-line attributes
                    // keep their TextString.
                    atts.Add(att.Tag, att.IsMTextAttribute ? att.MTextAttribute.Contents : att.TextString);                    
                    att.Erase();
                }
            }
            foreach (var attDef in attDefs)
            {
                var attRef = new AttributeReference();
                // Copies the definition's properties, transformed by the reference's position,
                // scale and rotation.
                attRef.SetAttributeFromBlock(attDef, br.BlockTransform);
                // Example: the reference had A="1" and B="2", and the definition now has A and C.
                // The new A gets "1", C keeps the definition's default, and B's value is dropped.
                if (atts.ContainsKey(attDef.Tag))
                {
                    attRef.TextString = atts[attDef.Tag];
                }
                br.AttributeCollection.AppendAttribute(attRef);
                // Registers the new attribute with the top transaction, so it is committed or
                // rolled back with it.
                tm.AddNewlyCreatedDBObject(attRef, true);
            }
        }
    }
}
