using System;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.Versioning;
using Autodesk.AutoCAD.ApplicationServices.Core;
using System.Windows;

namespace syvavel
{
    /// <summary>
    /// Логика взаимодействия для InfoPlugin.xaml
    /// </summary>
    public partial class InfoPlugin : Window
    {
        public InfoPlugin()
        {
            InitializeComponent();
        }

        private void InfoPlugin_Load(object sender, EventArgs e)
        {
            // Every attribute below is read from this plug-in assembly, not from AutoCAD. Each
            // lookup takes the first attribute of that type declared on the assembly, without
            // inherited ones.
            Assembly assembly = Assembly.GetExecutingAssembly();

            var assemblyDescription = assembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false)
                                            .OfType<AssemblyDescriptionAttribute>()
                                            .FirstOrDefault();

            var assemblyTitle = assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false)
                                            .OfType<AssemblyTitleAttribute>()
                                            .FirstOrDefault();

            var assemblyCompany = assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false)
                                            .OfType<AssemblyCompanyAttribute>()
                                            .FirstOrDefault();

            var assemblyCopyright = assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)
                                            .OfType<AssemblyCopyrightAttribute>()
                                            .FirstOrDefault();

            var assemblyTrademark = assembly.GetCustomAttributes(typeof(AssemblyTrademarkAttribute), false)
                                            .OfType<AssemblyTrademarkAttribute>()
                                            .FirstOrDefault();

            // CultureName is the neutral resources culture declared for the assembly, not the
            // current UI culture.
            var assemblyLanguage = assembly.GetCustomAttributes(typeof(NeutralResourcesLanguageAttribute), false)
                                            .OfType<NeutralResourcesLanguageAttribute>()
                                            .FirstOrDefault();

            var assemblyProduct = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false)
                                            .OfType<AssemblyProductAttribute>()
                                            .FirstOrDefault();


            // FrameworkDisplayName is the readable name of the framework the assembly was built
            // against.
            TargetFrameworkAttribute t = assembly.GetCustomAttributes(typeof(TargetFrameworkAttribute), false)
                                           .OfType<TargetFrameworkAttribute>()
                                           .FirstOrDefault();


            txtProduct.Text = assemblyProduct.Product;

            txtTitle.Text = assemblyTitle.Title;

            txtDescription.Text = assemblyDescription.Description;

            txtBuildVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            txtLanguage.Text = assemblyLanguage.CultureName;

            txtCopyright.Text = assemblyCopyright.Copyright;

            txtTrademark.Text = assemblyTrademark.Trademark;

            txtOrganization.Text = assemblyCompany.Company;

            txtFramework.Text = t.FrameworkDisplayName;

            // Shows the AutoCAD release year, or an empty field for hosts the mapping does not
            // know.
            txtVersionCAD.Text = GetVersion();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Maps the running AutoCAD's internal version to a marketing year by matching
        /// "Major.Minor" against a fixed table. For example, Major 23 and Minor 1 form "23.1",
        /// which gives "2020". Any other pair falls to the default branch and returns an empty
        /// string.
        /// </summary>
        string GetVersion()
        {
            var v = Autodesk.AutoCAD.ApplicationServices.Core.Application.Version;

            // Build and revision parts are dropped, so only the major.minor pair decides the year.
            string versionBuild = v.Major.ToString() + "." + v.Minor.ToString();

            string versionCad = "";

            switch (versionBuild)
            {
                case "23.0":
                    versionCad = "2019";
                    break;
                case "23.1":
                    versionCad = "2020";
                    break;
                case "24.0":
                    versionCad = "2021";
                    break;
                // Unlisted versions leave versionCad empty rather than failing.
                default:
                    break;
            }

            return versionCad;
        }
    }
}
