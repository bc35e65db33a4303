using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace syvavel.Entity
{
    /// <summary>
    /// Описание таблицы служебной линии
    /// </summary>
    public class DecodingGroups
    {
        /// <summary>
        /// ИД группы
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// СОКРАЩЕННО
        /// </summary>
        public string CODE { get; set; }

        /// <summary>
        /// НАИМЕНОВАНИЕ
        /// </summary>
        public string TITLE { get; set; }
    }
}
