namespace syvavel.Entity
{
    /// <summary>
    /// Описание таблицы EquipmentSpecificationSetup
    /// </summary>
    public class EquipmentSpecificationSetup
    {
        /// <summary>
        /// ЗИП
        /// </summary>
        public int SettingZIP { get; set; }

        /// <summary>
        /// Учитывать ЗИП и заполнить колонку ЗИП (настройка)
        /// </summary>
        public bool SettingConsiderZIP { get; set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        public EquipmentSpecificationSetup()
        {

        }

        /// <summary>
        /// Конструктор передачи параметра
        /// </summary>
        /// <param name="zip"></param>
        /// <param name="considerZIP"></param>
        public EquipmentSpecificationSetup(string zip, string considerZIP)
        {
            // Throws when the text is null or not a whole number.
            SettingZIP = int.Parse(zip);
            // Only the exact text "Да" gives true; any other value, including null, gives false.
            SettingConsiderZIP = considerZIP == "Да" ? true : false;
        }
    }
}
