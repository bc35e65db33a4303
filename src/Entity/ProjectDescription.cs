using System.Collections.Generic;
using System.Timers;

namespace syvavel.Entity
{
    /// <summary>
    /// Описание таблицы Projects
    /// </summary>
    public class ProjectDescription
    {
        /// <summary>
        /// ИД предмета проектирования
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// Путь к файлу проекта
        /// </summary>
        public string ProjectPath { get; set; }

        /// <summary>
        /// Заказчик
        /// </summary>
        public string Customer { get; set; }

        /// <summary>
        /// Объект
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Номер договора
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// Стадия проекта
        /// </summary>
        public string ProjectStage { get; set; }

        /// <summary>
        /// Подготовка данных
        /// </summary>
        public string DataCreation { get; set; }

        /// <summary>
        /// Название объекта проектирования
        /// </summary>
        public string ObjectName { get; set; }

        /// <summary>
        /// Адрес объекта проектирования
        /// </summary>
        public string ObjectAddress { get; set; }

        /// <summary>
        /// Адрес заказчика
        /// </summary>
        public string CustomerAddress { get; set; }

        /// <summary>
        /// Контактное лицо заказчика ФАМИЛИЯ
        /// </summary>
        public string ContactPersonFamily { get; set; }

        /// <summary>
        /// Контактное лицо заказчика Должность
        /// </summary>
        public string ContactPersonPost { get; set; }

        /// <summary>
        /// Контактное лицо заказчика Телефон
        /// </summary>
        public string ContactPersonPhone { get; set; }

        /// <summary>
        /// Контактное лицо заказчика Электронная почта
        /// </summary>
        public string ContactPersonEmail { get; set; }

        /// <summary>
        /// Ответственный за технику безопасности
        /// </summary>
        public string TechnicalInfo { get; set; }

        /// <summary>
        /// Объект работ автоматизации
        /// </summary>
        public string IdentifierInfo { get; set; }

        /// <summary>
        /// Чертеж выпонил ФИО
        /// </summary>
        public string FilledFamily { get; set; }

        /// <summary>
        /// Чертеж выпонил Должность
        /// </summary>
        public string FilledPost { get; set; }

        /// <summary>
        /// Чертеж выпонил Компания
        /// </summary>
        public string FilledCompani { get; set; }

        /// <summary>
        /// Чертеж выпонил Телефон
        /// </summary>
        public string FilledPhone { get; set; }

        /// <summary>
        /// Чертеж выпонил Электронная почта
        /// </summary>
        public string FilledEmail { get; set; }

        /// <summary>
        /// 0 Неактиный 1 Активный
        /// </summary>
        public long Status { get; set; }

        /// <summary>
        /// Текст для статуса - Активный неактивный
        /// </summary>
        public string StatusTxt {
            // Computed on every read from Status, not stored.
            get
            {
                // Only 0 gives "Неактивный". Any other value, including numbers other than 1,
                // shows "Активный", so the text cannot tell an invalid status from an active one.
                return Status == 0 ? "Неактивный" : "Активный";
            }
         }

        /// <summary>
        /// Список разделов работы
        /// </summary>
        public List<ProjectSectionsWorking> ProjectSectionsWorkingCollection { get; set; }

        /// <summary>
        /// Путь к файлу проекта
        /// </summary>
        public string NamePath { get; set; }

        /// <summary>
        /// ИД-проекта DRAREREX
        /// </summary>

        public string ProjectId { get; set; }
    }
}
