using System.ComponentModel;

namespace syvavel.Entity
{
    /// <summary>
    /// Описание таблицы SectionsStages
    /// </summary>
    public class SectionsStages
    {
        /// <summary>
        /// ИД
        /// </summary>
        [DisplayName("ИД")]
        public long ID { get; set; }

        /// <summary>
        /// Сокращенное название
        /// </summary>
        [DisplayName("Сокращенно")]
        public string ShortName { get; set; }

        /// <summary>
        /// Наименование
        /// </summary>
        [DisplayName("Наименование")]
        public string Title { get; set; }
    }
}
