/*
 * Lets the user edit three persisted plug-in settings: default scale, the loop layer name and
 * whether notifications are on. The load handler fills the combo boxes from
 * Properties.Settings.Default and from the model's layer list. The unload handler writes the combo
 * box text back and saves. Settings therefore take effect only when the window unloads, and any
 * text typed into a combo box is stored as it stands.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;


namespace syvavel
{
    /// <summary>
    /// Логика взаимодействия для GlobalSettings.xaml
    /// </summary>
    public partial class GlobalSettings : Window
    {
        public GlobalSettings()
        {
            InitializeComponent();
        }

        void GlobalSettings_Load(Object sender, EventArgs e)
        {
            cbNotifications.Items.Add("Да");
            cbNotifications.Items.Add("Нет");
            

            cbScale.Text = Properties.Settings.Default.DefaultScale;

            // Overrides these brush keys in the window's own resource dictionary with fixed grey
            // tones.
            Resources["BackgroundForms"] = new SolidColorBrush(Color.FromRgb(92, 92, 92));
            Resources["BackgroundColumnDark"] = new SolidColorBrush(Color.FromRgb(82, 82, 82));
            Resources["BackgroundColumnBright"] = new SolidColorBrush(Color.FromRgb(92, 92, 92));

            List<string> layers = AutoCAD_API.GetLayersModel();
            // The saved layer is appended if the drawing lacks it, so the combo box can still show
            // and keep that name. For example, a saved "Loop" layer absent from the model still
            // appears among the sorted items.
            if (!layers.Contains(Properties.Settings.Default.NameLoopLayer))
                layers.Add(Properties.Settings.Default.NameLoopLayer);
            cbLayers.ItemsSource = layers.OrderBy(x => x);

            cbLayers.Text = Properties.Settings.Default.NameLoopLayer;


            cbNotifications.Text = Properties.Settings.Default.Notifications ? "Да" : "Нет";

        }

        void GlobalSettings_Unload(Object sender, EventArgs e)
        {
            Properties.Settings.Default.DefaultScale = cbScale.Text;
            Properties.Settings.Default.NameLoopLayer = cbLayers.Text;
            // Only the exact text "Да" maps to true; "Нет", empty text or anything else typed
            // stores false.
            Properties.Settings.Default.Notifications = cbNotifications.Text == "Да" ? true : false;
            Properties.Settings.Default.Save();
        }
    }
}
