namespace syvavel.Entity
{
    /// <summary>
    /// Описание таблицы Buns
    /// </summary>
    public class CableMagazineSetup
    {
        /// <summary>
        /// Разделы проектирования
        /// </summary>
        public string SettingSections { get; set; }

        /// <summary>
        /// Табличный вид "Таблица-Карта"
        /// </summary>
        public string SettingView { get; set; }

        /// <summary>
        /// Учитывать и заполнить колонку Содержание магазина на момент входа в предмет проектирования (настройка)
        /// </summary>
        public bool SettingConsiderBeams { get; set; }

        /// <summary>
        /// Остаток ВОК в буне
        /// </summary>
        public int SettingStock { get; set; }

        /// <summary>
        /// Конструктор класса
        /// </summary>
        public CableMagazineSetup()
        {

        }

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="_Sections"></param>
        /// <param name="_View"></param>
        /// <param name="_ConsiderBeams"></param>
        /// <param name="_Stock"></param>
        public CableMagazineSetup(string _Sections, string _View, string _ConsiderBeams, string _Stock)
        {
            SettingSections = _Sections;
            SettingView = _View;
            // Only the exact text "Да" gives true; any other value, including null, gives false.
            SettingConsiderBeams = _ConsiderBeams == "Да" ? true : false;
            // Throws when the text is null or not a whole number, before the settings are touched.
            SettingStock = int.Parse(_Stock);
            // This constructor also saves the stock value to user settings each time it runs; the
            // parameterless constructor does not.
            Properties.Settings.Default.CurrentStock = SettingStock;
            Properties.Settings.Default.Save();
        }
    }
}
