namespace syvavel.Entity
{
    /// <summary>
    /// Описание таблицы Projects
    /// </summary>
    public class ProjectSectionsWorking
    {

        /// <summary>
        /// ИД предмета проектирования
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// SP-SS-SM-SN-SO-F-ELC-KIPiA-SAUPTS-UMDSR-NiK-IAD
        /// </summary>
        public string ProjectId { get; set; }

        /// <summary>
        /// Раздел проектирования
        /// </summary>
        public string ShortName { get; set; }

        /// <summary>
        /// Заглавие
        /// </summary>
        public string Title { get; set; }

    }

}
