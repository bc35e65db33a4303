using System.Collections.Generic;

namespace syvavel.Entity
{
    /// <summary>
    /// Направление нумерации шлейфа
    /// </summary>
    public class NumberingDirection
    {
        /// <summary>
        /// Наименование направления
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// true - нумерация в обратном направлении
        /// </summary>
        public bool State { get; set; }
        /// <summary>
        /// Список направлений нумерации
        /// </summary>
        /// <returns></returns>
        public static List<NumberingDirection> GetNumberingDirections()
        {
            return new List<NumberingDirection>
            {
                new NumberingDirection { Title = "По умолчанию", State = false },
                new NumberingDirection { Title = "В обратном направлении", State = true }
            };
        }
    }
}
