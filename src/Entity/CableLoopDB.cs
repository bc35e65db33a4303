using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace syvavel.Entity
{
    /// <summary>
    /// Описание таблицы служебной линии
    /// </summary>
    public class CableLoopDB
    {
        /// <summary>
        /// ИД предмета проектирования
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// Группа кабеля
        /// </summary>
        public string GROUP { get; set; }

        /// <summary>
        /// Марка кабеля
        /// </summary>
        public string TITLE { get; set; }

        /// <summary>
        /// Тип кабеля
        /// </summary>
        public string MARK { get; set; }

        /// <summary>
        /// Количество жил
        /// </summary>
        public long NUMBEROFCORES { get; set; }

        /// <summary>
        /// Площадь жил
        /// </summary>
        public decimal CONDUCTORAREA { get; set; }

        /// <summary>
        /// Производитель
        /// </summary>
        public string MANUFACTURER { get; set; }
    }
}
