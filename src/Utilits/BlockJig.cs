using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace syvavel.Utilits
{
    /// <summary>
    /// Перемещение вставляемого блока за курсором. The reference follows the point the user gives,
    /// and its attributes are placed again from their definitions at every move.
    /// </summary>
    public class BlockJig : EntityJig
    {
        private readonly Matrix3d ucs;
        private readonly Transaction tr;
        private readonly BlockReference blockRef;
        /// <summary>
        /// Ссылка атрибута - определение атрибута
        /// </summary>
        private readonly Dictionary<ObjectId, ObjectId> idPairs;
        private Point3d position;

        public BlockJig(Matrix3d ucs, Transaction tr, BlockReference blockRef, Dictionary<ObjectId, ObjectId> idPairs)
            : base(blockRef)
        {
            this.ucs = ucs;
            this.tr = tr;
            this.blockRef = blockRef;
            this.idPairs = idPairs;
            position = blockRef.Position;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            var options = new JigPromptPointOptions("\nТочка вставки: ")
            {
                UserInputControls = UserInputControls.Accept3dCoordinates
            };
            var result = prompts.AcquirePoint(options);
            if (result.Status != PromptStatus.OK)
                return SamplerStatus.Cancel;
            // The typed point is in the user's coordinate system.
            var point = result.Value.TransformBy(ucs);
            if (point.IsEqualTo(position))
                return SamplerStatus.NoChange;
            position = point;
            return SamplerStatus.OK;
        }

        protected override bool Update()
        {
            blockRef.Position = position;
            foreach (var pair in idPairs)
            {
                var attRef = (AttributeReference)tr.GetObject(pair.Key, OpenMode.ForWrite);
                var attDef = (AttributeDefinition)tr.GetObject(pair.Value, OpenMode.ForRead);
                var text = attRef.TextString;
                attRef.SetAttributeFromBlock(attDef, blockRef.BlockTransform);
                attRef.TextString = text;
            }
            return true;
        }

        /// <summary>
        /// Запуск перемещения блока
        /// </summary>
        /// <returns>Статус ввода точки</returns>
        public PromptStatus Run()
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            return doc.Editor.Drag(this).Status;
        }
    }
}
