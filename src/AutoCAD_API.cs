/*
 * Static helpers for AutoCAD drawings. They read and set dynamic properties and attributes of
 * block references, store and read one string of XData per application name, split an arc segment
 * of a polyline into straight steps, collect lightweight polylines from the selection, and list
 * layer names. Methods that take a Transaction work inside the caller's transaction and leave
 * committing to the caller. The XData, layer and selection methods open their own transactions on
 * the active document. No state is shared between calls.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Windows;

#endregion

namespace syvavel
{
    class AutoCAD_API
    {
       /// <summary>
       /// Reads the dynamic property named "V" and returns its value as text. It returns an empty
       /// string when the block is not dynamic or has no writable "V" property. If several writable
       /// properties match, the last one read wins.
       /// </summary>
       public static string GetCurrentVisibilityName(BlockReference blockRef)
        {
            string currentVisibilityName = "";
            if (blockRef.IsDynamicBlock)
            {
                DynamicBlockReferencePropertyCollection pc = blockRef.DynamicBlockReferencePropertyCollection;
                foreach (DynamicBlockReferenceProperty prop in pc)
                {
                    if (prop.PropertyName == "V")
                    {
                        if (!prop.ReadOnly)
                        {
                            currentVisibilityName = prop.Value.ToString();
                        }
                    }
                }
            }

            return currentVisibilityName;
        }

        /// <summary>
        /// Sets the dynamic property "M" only when nameScale equals the text of one of that
        /// property's allowed values. If no value matches, or the property is read-only, the block
        /// is left unchanged.
        /// </summary>
        public static void SetCurrentScale(BlockReference blockRef, string nameScale)
        {
           
            if (blockRef.IsDynamicBlock)
            {
                DynamicBlockReferencePropertyCollection pc = blockRef.DynamicBlockReferencePropertyCollection;
                foreach (DynamicBlockReferenceProperty prop in pc)
                {
                    Object[] values = prop.GetAllowedValues();
                    if (prop.PropertyName == "M")
                    {
                        if (!prop.ReadOnly)
                        {
                            // Allowed values are compared by their ToString text, so nameScale
                            // must match the displayed form exactly. For example, "1:100" matches
                            // only a value whose text is "1:100".
                            object vi = values?.FirstOrDefault(x => x.ToString() == nameScale);
                            if (vi != null) prop.Value = vi;
                        }

                    }
                }

            }
        }

        /// <summary>
        /// Returns the writable dynamic property "L" as a number, or 0 when the block is not
        /// dynamic or has no such property.
        /// </summary>
        public static double GetCurrentScale(BlockReference blockRef)
        {
            double result = 0;
            if (blockRef.IsDynamicBlock)
            {
                DynamicBlockReferencePropertyCollection pc = blockRef.DynamicBlockReferencePropertyCollection;
                foreach (DynamicBlockReferenceProperty prop in pc)
                {
                    if (prop.PropertyName == "L")
                    {
                        if (!prop.ReadOnly)
                        {

                            // The text is parsed with the current culture. A failed parse leaves v
                            // at 0, so unreadable text gives 0, the same result as a missing
                            // property.
                            double.TryParse(prop.Value.ToString(), out var v);
                            result = v;
                        }

                    }
                }

            }


            return result;
        }
        /// <summary>
        /// Считает центральный угол
        /// </summary>
        /// <param name="chord"> Длина хорды</param>
        /// <param name="radius"> Радиус дуги</param>
        /// <returns></returns>
        private static double AngleByChordAndRadius(double chord, double radius)
        {
            // Central angle from chord c and radius R is 2·asin(c/2R). For a chord longer than the
            // diameter the arcsine is undefined and the result is NaN.
            var result = 2 * Math.Asin(chord / (2 * radius));
            return result;
        }

        /// <summary>
        /// Считает длину хорды по высоте сегмента и радиусу
        /// </summary>
        /// <param name="height">Высота сегмента</param>
        /// <param name="radius">Радиус дуги</param>
        /// <returns></returns>
        private static double GetChordByHeightAndRadius(double height, double radius)
        {
            // Uses the chord–sagitta relation c = 2·√(h(2R − h)). A height above 2R makes the root
            // negative and gives NaN; a height of exactly 2R gives 0.
            var result = 2 * Math.Sqrt(height * (2 * radius - height));
            return result;
        }

        /// <summary>
        /// Разбивает дугу на X равных элементов и возвращает новую полилинию
        /// </summary>
        /// <param name="polyline">Исходнаюя полилиния</param>
        /// <param name="numberVertices">Вершина полилинии содержащая дугу</param>
        /// <returns></returns>
        public static Polyline GetPolyline(Polyline polyline, int numberVertices)
        {
            var pl = new Polyline();
            // The arc is the bulged segment that starts at vertex numberVertices of the source
            // polyline. Its radius sets the step length used below.
            var curveArc = polyline.GetArcSegment2dAt(numberVertices);
            // Each step spans a segment of height 2 on this arc. For example, with R = 10 the
            // chord is 2·√(2·18) = 12 and the angle is 2·asin(0.6) ≈ 1.287 rad, so each step is
            // about 12.87 along the arc.
            var chord = GetChordByHeightAndRadius(2, curveArc.Radius);
            var angle = AngleByChordAndRadius(chord, curveArc.Radius);
            // The step is measured along the arc, not along the chord, so the step points below
            // are spaced at equal distances along the curve.
            var arcLength = curveArc.Radius * angle;

            // This is the full length of the arc segment. Because i·step never exceeds it, every
            // step point stays on this segment.
            var lengthArc = curveArc.GetLength(
                curveArc.GetParameterOf(curveArc.StartPoint),
                curveArc.GetParameterOf(curveArc.EndPoint));
            // Step count is the whole number of chord steps that fit in the arc length. For
            // example, a 20 m arc with 4 m steps gives i = 0..5, so six points, with the last one
            // landing on the arc end. A radius of 1 gives a zero step and, like a smaller radius,
            // no points.
            for (int i = 0; arcLength > 0 && i <= Math.Truncate(lengthArc/arcLength); i++)
            {
                // Points are found by distance along the source polyline, starting from the
                // distance of the arc's first vertex. Each new vertex has bulge 0, so the result
                // is made of straight pieces that take their widths from the source segment.
                Point3d point = polyline.GetPointAtDist(
                    polyline.GetDistAtPoint(polyline.GetPoint3dAt(numberVertices)) + (arcLength * i));
                pl.AddVertexAt(i, new Point2d(point.X, point.Y), 0, polyline.GetStartWidthAt(numberVertices),
                    polyline.GetEndWidthAt(numberVertices));
            }

            // The arc end is always appended after the loop, so the new polyline ends at the arc
            // end even when the loop adds no points. In that case it has a single vertex.
            pl.AddVertexAt(pl.NumberOfVertices, new Point2d(curveArc.EndPoint.X, curveArc.EndPoint.Y), 0,
                polyline.GetStartWidthAt(numberVertices), polyline.GetEndWidthAt(numberVertices));

            return pl;
        }

        /// <summary>
        /// Возвращает значение атрибута блока по его имени
        /// </summary>
        /// <param name="nameAttribute">Имя атрибута</param>
        /// <param name="Tx"></param>
        /// <param name="blockRef">Блок ссылка, содержащая атрибут</param>
        /// <returns></returns>
        public static string GetValueAttribute(string nameAttribute, Transaction Tx, BlockReference blockRef)
        {
            // Returns the text of the first attribute whose tag matches, or null when none does.
            // Each attribute is opened for read in the caller's transaction.
            foreach (ObjectId idAttRef in blockRef.AttributeCollection)
            {
                var a = (AttributeReference) Tx.GetObject(idAttRef, OpenMode.ForRead);
                // Tags are compared with the upper-cased name, so "mark" matches the tag "MARK". A
                // null or blank name is compared exactly as given.
                if (a.Tag == (string.IsNullOrWhiteSpace(nameAttribute) ? nameAttribute : nameAttribute.ToUpper()))
                {
                    return a.TextString;
                }
            }

            return null;
        }

        public static string GetXDataBlockDescription(string nameAppXData, Transaction Tx, BlockReference blockRef)
        {
            // XData is read from the dynamic block definition, not from the reference. The value
            // is therefore shared by every reference to that definition.
            BlockTableRecord btr = Tx.GetObject(blockRef.DynamicBlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
            //Ищем блок определения
            ResultBuffer RB = btr.GetXDataForApplication(nameAppXData);
            if (RB != null)
            {
                ResultBufferEnumerator RBE = RB.GetEnumerator();
                while (RBE.MoveNext())
                {
                    TypedValue TV = RBE.Current;
                    // Returns the first entry with type code 1000, the code that AddXdata uses for
                    // the stored value. Unlike GetXData, this method returns an empty string
                    // rather than null when nothing is found.
                    if (TV.TypeCode == 1000)
                    {
                        return TV.Value.ToString();
                    }
                }

            }

            return "";
        }

        /// <summary>
        /// Устанавливает новое значение атрибута в блоке
        /// </summary>
        /// <param name="Tx"></param>
        /// <param name="nameAttribute">Имя атрибута в блоке</param>
        /// <param name="newValue">Новое значение атрибута</param>
        /// <param name="blockRef">Блок ссылка, содержащая атрибут</param>
        public static void SetValueAttribute(Transaction Tx, string nameAttribute, string newValue, BlockReference blockRef)
        {
            // Every attribute whose tag matches gets the new text, not just the first. The
            // caller's transaction must be committed for the change to persist.
            foreach (ObjectId idAttRef in blockRef.AttributeCollection)
            {
                // Each attribute is opened for write before its tag is checked, so attributes that
                // do not match are opened for write too.
                var a = (AttributeReference) Tx.GetObject(idAttRef, OpenMode.ForWrite);
                if (a.Tag == (string.IsNullOrWhiteSpace(nameAttribute) ? nameAttribute : nameAttribute.ToUpper()))
                {
                    a.TextString = newValue;
                }
            }
        }

        /// <summary>
        /// Отрисовывает круг в центре блока
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="ids">Результирующий список объектов</param>
        /// <param name="modelSpace"></param>
        /// <param name="blockRef">Блок ссылка</param>
        /// <param name="circleRadius">Радиус круга</param>
        /// <returns></returns>
        public static Circle InsertCircleCenterBlock(Transaction tr, ObjectIdCollection ids, BlockTableRecord modelSpace,
         BlockReference blockRef, double circleRadius)
        {
            // The circle is centred on the block insertion point and lies in the XY plane.
            // modelSpace must already be open for write so that AppendEntity succeeds.
            var tmp_блок_диаметр = new Circle(blockRef.Position, Vector3d.ZAxis, circleRadius);
            // The new id is added to ids so the caller can reach the circle later. The caller's
            // transaction must be committed to keep it.
            ids.Add(modelSpace.AppendEntity(tmp_блок_диаметр));
            tr.AddNewlyCreatedDBObject(tmp_блок_диаметр, true);

            return tmp_блок_диаметр;
        }

        /// <summary>
        /// Возвращает значение расширенных данных в формате строки
        /// </summary>
        /// <param name="objectId">Id объекта</param>
        /// <param name="nameAppXData">Имя расширения</param>
        /// <returns></returns>
        public static string GetXData(ObjectId objectId, string nameAppXData)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;

            // The transaction is only read from and is never committed. Disposing it at the end of
            // the using block discards it, which is enough for a read.
            using (Transaction Tx = acDoc.TransactionManager.StartTransaction())
            {
                {
                    var entity = (Autodesk.AutoCAD.DatabaseServices.Entity) Tx.GetObject(objectId, OpenMode.ForRead);
                    ResultBuffer RB = entity.GetXDataForApplication(nameAppXData);
                    if (RB != null)
                    {
                        ResultBufferEnumerator RBE = RB.GetEnumerator();
                        while (RBE.MoveNext())
                        {
                            TypedValue TV = RBE.Current;
                            // Only the first entry with type code 1000 is returned. The method
                            // returns null when the object has no XData for this application or no
                            // such entry.
                            if (TV.TypeCode == 1000)
                            {
                                return TV.Value.ToString();
                            }
                        }

                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Добавляет расширения объектам в чертеже
        /// </summary>
        /// <param name="objectId"></param>
        /// <param name="nameAppXData">Имя расширения</param>
        /// <param name="valueAppXData">Значение расширения</param>
        public static void AddXdata(ObjectId objectId, string nameAppXData, string valueAppXData)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;

            using (Transaction Tx = acCurDb.TransactionManager.StartTransaction())
            {
                var entity = (Autodesk.AutoCAD.DatabaseServices.Entity) Tx.GetObject(objectId, OpenMode.ForWrite);

                var acRegAppTbl = (RegAppTable) Tx.GetObject(acCurDb.RegAppTableId, OpenMode.ForRead);
                // XData must name a registered application, so the name is added to the RegApp
                // table first. The table is upgraded to write only when that is needed.
                if (!acRegAppTbl.Has(nameAppXData))
                {
                    acRegAppTbl.UpgradeOpen();
                    var acRegAppTblRec = new RegAppTableRecord
                    {
                        Name = nameAppXData
                    };
                    acRegAppTbl.Add(acRegAppTblRec);
                    Tx.AddNewlyCreatedDBObject(acRegAppTblRec, true);

                }

                // The buffer holds the application name and one string. Assigning it replaces any
                // data stored earlier under the same application name.
                entity.XData = new ResultBuffer(
                    new TypedValue(1001, nameAppXData),
                    new TypedValue(1000, valueAppXData)
                );

                // Without this commit the registration and the XData are both discarded when the
                // transaction is disposed.
                Tx.Commit();
            }
        }
        /// <summary>
        /// Удаляет расширения по имени
        /// </summary>
        /// <param name="objectId"></param>
        /// <param name="nameAppXData"></param>
        public static void RemoveXdata(ObjectId objectId, string nameAppXData)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;

            using (Transaction Tx = acCurDb.TransactionManager.StartTransaction())
            {
                {
                    try
                    {
                        var entity = (Autodesk.AutoCAD.DatabaseServices.Entity)Tx.GetObject(objectId, OpenMode.ForRead);

                        ResultBuffer acRb = entity.GetXDataForApplication(nameAppXData);
                        if (acRb != null)
                        {
                            entity.UpgradeOpen();
                            // Assigning a buffer that holds only the application name removes the
                            // XData stored under that name. The entity is upgraded to write only
                            // when it has such data.
                            entity.XData = new ResultBuffer(new TypedValue(1001, nameAppXData));
                            acRb.Dispose();
                        }
                        // The transaction is committed even when there was no XData to remove.
                        Tx.Commit();
                    }
                    catch
                    {
                        // Any failure rolls back the transaction and is passed on to the caller.
                        Tx.Abort();
                        throw;
                    }
                }
                
            }
        }

        /// <summary>
        /// Возвращает все слои в виде списка
        /// </summary>
        /// <returns></returns>
        public static List<string> GetLayersModel()
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;

            List<string> result = new List<string>();

            // Names are returned in the order the layer table yields them. The transaction is only
            // read from and is not committed.
            using (Transaction Tx = acCurDb.TransactionManager.StartTransaction())
            {
                // open the Layer table for read
                var acLyrTbl = Tx.GetObject(acCurDb.LayerTableId, OpenMode.ForRead) as LayerTable;

                foreach (ObjectId acObjId in acLyrTbl)
                {
                    var acLyrTblRec = (LayerTableRecord) Tx.GetObject(acObjId, OpenMode.ForRead);
                    result.Add(acLyrTblRec.Name);
                }
            }

            return result;
        }
        /// <summary>
        /// Возвращает выбранные элементы модели
        /// </summary>
        /// <returns></returns>
        public static List<Polyline> GetSelectionItemLine()
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor acEd = acDoc.Editor;

            var itemLinesList = new List<Polyline>();
            // Reads the selection made before the call (the pickfirst set). When nothing is
            // selected the value is null and an empty list is returned.
            var selectionImplied = acEd.SelectImplied();
            SelectionSet acSSet = selectionImplied.Value;

            if (acSSet != null)
            {
                // The DXF class filter "AcDbPolyline" keeps only lightweight polylines and drops
                // all other entity types.
                var itemPolyLine = acSSet.GetObjectIds().Where(x => x.ObjectClass.Name == "AcDbPolyline");
                // The document stays locked while the polylines are opened, and they are opened
                // for read only.
                using (acDoc.LockDocument())
                using (Transaction Tx = acCurDb.TransactionManager.StartTransaction())
                {
                    if (itemPolyLine.Any())
                    {
                        itemLinesList.AddRange(itemPolyLine
                            .Select(x => (Polyline) Tx.GetObject(x, OpenMode.ForRead)).ToList());
                    }

                    Tx.Commit();
                }
            }

            return itemLinesList;
        }

        /// <summary>
        /// Возвращает выбранные полилинии чертежа
        /// </summary>
        /// <returns></returns>
        public static List<Polyline> SelectionItemLine()
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor acEd = acDoc.Editor;
            var opts = new PromptSelectionOptions
            {
                MessageForAdding = "\nВыберите полилинии для назначения марки кабеля"
            };

            // Asks the user to select objects. Cancelling, or any status other than OK, returns an
            // empty list.
            PromptSelectionResult SelRes = acEd.GetSelection(opts);
            var itemLinesList = new List<Polyline>();
            if (SelRes.Status != PromptStatus.OK)
                return itemLinesList;
            if (SelRes.Value != null)
            {
                IEnumerable<ObjectId> itemPolyLine =
                    SelRes.Value.GetObjectIds().Where(x => x.ObjectClass.Name == "AcDbPolyline");

                if (!itemPolyLine.Any())
                {
                    // The user is told when the selection held no lightweight polylines, and an
                    // empty list is returned.
                    acEd.WriteMessage("\nНе выбрано не одной полилинии для назначения марки кабеля.");
                    return itemLinesList;
                }

                using (acDoc.LockDocument())
                using (Transaction Tx = acCurDb.TransactionManager.StartTransaction())
                {
                    if (itemPolyLine.Any())
                    {
                        itemLinesList.AddRange(itemPolyLine
                            .Select(x => (Polyline) Tx.GetObject(x, OpenMode.ForRead)).ToList());
                    }

                    Tx.Commit();
                }
            }

            return itemLinesList;
        }

        public static double DistanceTo(Point3d point1, Point3d point2)
        {
            // Only X and Y are used, so the Z difference is ignored. For example, (0,0,5) to
            // (3,4,0) gives 5.
            var result = Math.Sqrt(Math.Pow((point2.X - point1.X), 2)
                                   + Math.Pow((point2.Y - point1.Y), 2));
            return result;
        }
    }
}
