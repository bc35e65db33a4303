/*
 * Builds a project's folder tree on disk from a ProjectDescription and seeds each working section
 * with template files. CreatingProjectDirectory runs only when the project folder is absent. It
 * then makes five numbered top folders, an _XRef folder under the stage named by ProjectStage,
 * and, for stage Р, one folder per section. CreatingProjectSections adds section folders to an
 * existing project and skips any that already exist. Both give a section the same three subfolders
 * and copy the same two templates from Resources\Templates beside the running assembly.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using syvavel.Entity;

namespace syvavel.Helpers
{
    public class ProjectDirectory
    {

        //Создание дирректории проекта для новых проектов
        public static void CreatingProjectDirectory(ProjectDescription projectDescription)
        {
            //Путь к папке проекта
            string projectPath = projectDescription.ProjectPath;

            DirectoryInfo dirInfo = new DirectoryInfo(projectPath);

            //Проверяем есть ли папка проекта, если нет создаем структуру проекта
            if (!dirInfo.Exists)
            {
                // Create also makes any missing parent folders of ProjectPath.
                dirInfo.Create();

                //Создаем подпапки проекта
                string path = "01 - Описание проекта";
                // Names are relative to the project folder, and backslashes in later names nest
                // them, so 04 - Стадия П\_XRef lands inside the stage folder made here.
                dirInfo.CreateSubdirectory(path);

                path = "02 - Входящие";
                dirInfo.CreateSubdirectory(path);

                path = "03 - Исходящие";
                dirInfo.CreateSubdirectory(path);

                path = "04 - Стадия П";
                dirInfo.CreateSubdirectory(path);

                path = "05 - Стадия Р";
                dirInfo.CreateSubdirectory(path);


                // Any other ProjectStage value, null included, matches no case, so only the five
                // top folders are made.
                switch (projectDescription.ProjectStage)
                {
                    case "П":
                        path = "04 - Стадия П\\_XRef";
                        dirInfo.CreateSubdirectory(path);
                        break;

                    case "Р":
                        path = "05 - Стадия Р\\_XRef";
                        dirInfo.CreateSubdirectory(path);

                        // With a null or empty collection, stage Р gets just its _XRef folder.
                        if (projectDescription.ProjectSectionsWorkingCollection != null && projectDescription.ProjectSectionsWorkingCollection.Any())
                        {
                            foreach (var section in projectDescription.ProjectSectionsWorkingCollection)
                            {
                                path = "05 - Стадия Р\\" + section.ShortName;
                                dirInfo.CreateSubdirectory(path);

                                string pathBackUp = path + "\\01 - BACKUP";
                                dirInfo.CreateSubdirectory(pathBackUp);

                                string pathDWG = path + "\\02 - DWG";
                                dirInfo.CreateSubdirectory(pathDWG);

                                string pathPDF = path + "\\03 - PDF";
                                dirInfo.CreateSubdirectory(pathPDF);

                                //копируем шаблоны в папку с дирректориями
                                string templatePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Resources\Templates\";

                                // Templates come from Resources\Templates beside the executing
                                // assembly, not the working directory; if either file is missing,
                                // File.Copy throws and the folders made so far remain. This is the
                                // absolute path of the same 02 - DWG folder, so for ShortName AB
                                // the binder copy becomes ...\05 - Стадия Р\AB\02 - DWG\AB.dst.
                                string patchDWG = projectPath + @"\05 - Стадия Р\" + section.ShortName + @"\02 - DWG\";

                                var DSTsoureFile = templatePath + "Binder (template).dst";
                                var DSTDestFile = patchDWG + section.ShortName + ".dst";
                                // Overwrite is true, so a file already at the destination is
                                // replaced.
                                File.Copy(DSTsoureFile, DSTDestFile, true);

                                var DWGTsoureFile = templatePath + "Title page (template).dwg";
                                var DWGTDestFile = patchDWG + "Обложка_Титул.dwg";
                                File.Copy(DWGTsoureFile, DWGTDestFile, true);

                            }
                        }
                        break;
                }
            }
        }

        //Создание дирректорий разделов проекта
        public static void CreatingProjectSections(ProjectDescription projectDescription)
        {
            //Путь к папке проекта
            string projectPath = projectDescription.ProjectPath;

            // There is no null check here, so ProjectSectionsWorkingCollection must be set.
            // ProjectStage is not consulted, so sections always go under 05 - Стадия Р.
            foreach (var section in projectDescription.ProjectSectionsWorkingCollection)
            {
                string path = projectPath + "\\05 - Стадия Р\\" + section.ShortName;

                DirectoryInfo dirInfo = new DirectoryInfo(path);
                // An existing section folder is left as is, so templates are not copied again over
                // files already in it.
                if (!dirInfo.Exists)
                {
                    // Creates missing parents too, so this works even if the project or stage
                    // folder is absent.
                    dirInfo.Create();

                    string pathBackUp = "01 - BACKUP";
                    dirInfo.CreateSubdirectory(pathBackUp);

                    string pathDWG = "02 - DWG";
                    dirInfo.CreateSubdirectory(pathDWG);

                    string pathPDF = "03 - PDF";
                    dirInfo.CreateSubdirectory(pathPDF);

                    //копируем шаблоны в папку с дирректориями
                    string templatePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Resources\Templates\";

                    string patchDWG = projectPath + @"\05 - Стадия Р\" + section.ShortName + @"\02 - DWG\";

                    var DSTsoureFile = templatePath + "Binder (template).dst";
                    var DSTDestFile = patchDWG + section.ShortName + ".dst";
                    File.Copy(DSTsoureFile, DSTDestFile, true);

                    var DWGTsoureFile = templatePath + "Title page (template).dwg";
                    var DWGTDestFile = patchDWG + "Обложка_Титул.dwg";
                    File.Copy(DWGTsoureFile, DWGTDestFile, true);
                }
            }
        }
    }
}
