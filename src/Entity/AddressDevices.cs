using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace syvavel.Entity
{
    /// <summary>
    /// Класс описания адресного устройства
    /// </summary>
    public class AddressDevices
    {
        /// <summary>
        /// Ссылка на блок
        /// </summary>
        public BlockReference BlockRef { get; set; }

        /// <summary>
        /// Номер в шлейфе
        /// </summary>
        public int NumberinLoop { get; set; }

        /// <summary>
        /// Номер шлейфа
        /// </summary>
        public string LoopNumber { get; set; }

        /// <summary>
        /// Номер сегмента
        /// </summary>
        public int SegmentNumber { get; set; }

        /// <summary>
        /// Точки пересечения
        /// </summary>
        public Point3d IntersectionPoint { get; set; }
    }
}
