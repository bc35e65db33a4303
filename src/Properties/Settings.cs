/*
 * Keeps the plug-in's user preferences through .NET's ApplicationSettingsBase. Each property reads
 * and writes the base class's indexer under its own name. A value never set falls back to its
 * DefaultSettingValue string, converted to the property's type. Every caller shares the one
 * instance returned by Default, and changes outlast the session only once Save is called on it.
 */
namespace syvavel.Properties
{
    /// <summary>
    /// Настройки плагина, сохраняемые между сеансами
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that it can be used from several threads; the cast is
        /// needed because Synchronized returns the base type.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Активная вкладка бренда
        /// </summary>
        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("Рубикон")]
        public string ActiveTab
        {
            // The indexer key must match the property name exactly, or the base class throws
            // SettingsPropertyNotFoundException, so renaming a property means renaming its key as
            // well.
            get { return (string)this["ActiveTab"]; }
            set { this["ActiveTab"] = value; }
        }

        /// <summary>
        /// Запас материалов, %
        /// </summary>
        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("0")]
        public int CurrentStock
        {
            // The default "0" is converted to an int before it is boxed, which is why the unboxing
            // cast succeeds for a value that was never set.
            get { return (int)this["CurrentStock"]; }
            set { this["CurrentStock"] = value; }
        }

        /// <summary>
        /// Масштаб вставки блоков
        /// </summary>
        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("1:100")]
        public string DefaultScale
        {
            get { return (string)this["DefaultScale"]; }
            set { this["DefaultScale"] = value; }
        }

        /// <summary>
        /// Слой кабелей шлейфа
        /// </summary>
        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("Шлейф")]
        public string NameLoopLayer
        {
            get { return (string)this["NameLoopLayer"]; }
            set { this["NameLoopLayer"] = value; }
        }

        /// <summary>
        /// Показывать уведомления
        /// </summary>
        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("True")]
        public bool Notifications
        {
            get { return (bool)this["Notifications"]; }
            set { this["Notifications"] = value; }
        }

        /// <summary>
        /// Размер палитры
        /// </summary>
        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("450, 700")]
        public global::System.Drawing.Size PaletteSize
        {
            // Size's type converter turns the default "450, 700" into a width of 450 and a height
            // of 700.
            get { return (global::System.Drawing.Size)this["PaletteSize"]; }
            set { this["PaletteSize"] = value; }
        }

        /// <summary>
        /// Свернутость списка проектов
        /// </summary>
        [global::System.Configuration.UserScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool StatusCollapseProject
        {
            get { return (bool)this["StatusCollapseProject"]; }
            set { this["StatusCollapseProject"] = value; }
        }
    }
}
