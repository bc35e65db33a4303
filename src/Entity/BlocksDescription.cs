using System.Windows.Media.Imaging;

namespace syvavel.Entity
{
    /// <summary>
    /// Описание блока
    /// </summary>
    public class BlocksDescription
    {
        /// <summary>
        /// Наименование файла блока dwg
        /// </summary>
        public string Name;

        /// <summary>
        /// Путь к файлу
        /// </summary>
        public string PathBlocks;

        /// <summary>
        /// Синоним блока
        /// </summary>
        public string NameBlock;

        /// <summary>
        /// Доступность подсказки
        /// </summary>
        public bool IsHelpEnabled;

        /// <summary>
        /// Путь к файлу
        /// </summary>
        public string HelpSource;

        /// <summary>
        /// Картинка функции команды
        /// </summary>
        public BitmapImage Image;

        /// <summary>
        /// Большая картинка функции команды
        /// </summary>
        public BitmapImage LargeImage;

        /// <summary>
        /// Текст для подсказки
        /// </summary>
        public string Text;

        /// <summary>
        /// Заглавие для подсказки
        /// </summary>
        public string Title;

        /// <summary>
        /// Текст для подсказки расширенный
        /// </summary>
        public string Content;
    }
}
