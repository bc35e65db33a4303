/*
 * Integration tests that run against the real project database and a temporary folder on disk.
 * They create project and section rows, build the stage folder tree, switch the current project
 * and replace its sections. Cleanup runs in finally blocks so rows and folders are removed even
 * when an assertion fails. The last test only reads existing lookup tables and writes nothing.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using syvavel.DataConnection;
using syvavel.Entity;
using syvavel.Helpers;
using Xunit;

namespace syvavel.Tests
{
    public class ProjectManagerTests
    {
        /// <summary>
        /// Builds an unsaved project with a fresh GUID id, and every section gets that same id so
        /// its rows belong to this project. Each short name s becomes a section titled s + "
        /// раздел"; for example "АПС" gives "АПС раздел".
        /// </summary>
        private static ProjectDescription NewProject(string dir, string stage, params string[] sections)
        {
            var id = System.Guid.NewGuid().ToString();
            return new ProjectDescription
            {
                NamePath = "Дом", ProjectPath = dir + "\\Дом", Number = "12-3", Status = 0, ProjectStage = stage,
                ProjectId = id, DataCreation = "13.12.2026", Customer = "Заказчик", Name = "Объект",
                ProjectSectionsWorkingCollection = sections.Select(s => new ProjectSectionsWorking { ProjectId = id, ShortName = s, Title = s + " раздел" }).ToList()
            };
        }

        [Fact]
        public void ProjectIsCreatedMadeActiveChangedAndDeleted()
        {
            var dir = Host.TempDir();
            var p = NewProject(dir, "Р", "АПС", "ОС");
            // as btnAddProtjec_Click: rows, then the folder tree
            SQL.ProjectCreate(p);
            SQL.ProjectSectionsCreate(p);
            ProjectDirectory.CreatingProjectDirectory(p);
            try
            {
                Assert.Contains(SQL.GetProjectDescription(), x => x.ProjectId == p.ProjectId && x.Status == 0);
                // Stage "Р" maps to the folder "05 - Стадия Р". Each section gets a "02 - DWG"
                // subfolder holding a .dst named after the section and a cover drawing.
                var dwg = Path.Combine(dir, "Дом", "05 - Стадия Р", "АПС", "02 - DWG");
                Assert.True(File.Exists(Path.Combine(dwg, "АПС.dst")));
                Assert.True(File.Exists(Path.Combine(dwg, "Обложка_Титул.dwg")));
                Assert.True(Directory.Exists(Path.Combine(dir, "Дом", "05 - Стадия Р", "_XRef")));

                // Status 1 is read back as "Активный". GetProjectCurrent is called before
                // ProjectCurrent is read.
                ProjectConnection.Instance.ChangeProjectCurrent(p.ProjectId, 1);
                ProjectConnection.Instance.GetProjectCurrent();
                var current = ProjectConnection.Instance.ProjectCurrent;
                Assert.Equal(p.ProjectId, current.ProjectId);
                Assert.Equal("Активный", current.StatusTxt);
                // Sorted because the test does not rely on the order the rows come back in.
                Assert.Equal(new[] { "АПС", "ОС" }, current.ProjectSectionsWorkingCollection.Select(s => s.ShortName).OrderBy(s => s));

                // as btnEditProtjec_Click: the sections are replaced, a new folder is added
                current.ProjectSectionsWorkingCollection = new List<ProjectSectionsWorking>
                {
                    new ProjectSectionsWorking { ProjectId = p.ProjectId, ShortName = "СОУЭ", Title = "СОУЭ раздел" }
                };
                // The old rows are deleted before the new list is inserted, so only СОУЭ is left,
                // not АПС, ОС and СОУЭ.
                SQL.ProjectSectionsDelete(current);
                SQL.ProjectSectionsCreate(current);
                ProjectDirectory.CreatingProjectSections(current);
                Assert.Equal(new[] { "СОУЭ" }, SQL.GetProjectSectionsWorking(p.ProjectId).Select(s => s.ShortName));
                Assert.True(File.Exists(Path.Combine(dir, "Дом", "05 - Стадия Р", "СОУЭ", "02 - DWG", "СОУЭ.dst")));
            }
            finally
            {
                // The project is deleted and the current project is reloaded, so the check after
                // finally expects ProjectCurrent to be null.
                SQL.ProjectDelete(p);
                SQL.ProjectSectionsDelete(p);
                ProjectConnection.Instance.GetProjectCurrent();
                Directory.Delete(dir, true);
            }
            Assert.DoesNotContain(SQL.GetProjectDescription(), x => x.ProjectId == p.ProjectId);
            Assert.Null(ProjectConnection.Instance.ProjectCurrent);
        }

        [Fact]
        public void DesignStageMakesNoSectionFoldersAndExistingSectionsAreKept()
        {
            var dir = Host.TempDir();
            try
            {
                // Stage "П" gives "04 - Стадия П" with _XRef, and no section folders under stage
                // Р.
                var p = NewProject(dir, "П", "АПС");
                ProjectDirectory.CreatingProjectDirectory(p);
                Assert.True(Directory.Exists(Path.Combine(dir, "Дом", "04 - Стадия П", "_XRef")));
                Assert.False(Directory.Exists(Path.Combine(dir, "Дом", "05 - Стадия Р", "АПС")));

                // A section folder that already exists is given no "02 - DWG" subfolder by
                // CreatingProjectSections.
                var section = Path.Combine(dir, "Дом", "05 - Стадия Р", "АПС");
                Directory.CreateDirectory(section);
                ProjectDirectory.CreatingProjectSections(p);
                Assert.False(Directory.Exists(Path.Combine(section, "02 - DWG")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void LoopCalculatorListsComeFromTheDatabase()
        {
            var groups = SQL.GetDecodingGroups();
            var cables = SQL.GetCableLoops();
            Assert.NotEmpty(groups);
            // Every cable's GROUP must match some decoding group CODE, and every MARK must be
            // exactly two space-separated words. At least one cable must have two cores of 0.75.
            Assert.All(cables, c => Assert.Contains(groups, g => g.CODE == c.GROUP));
            Assert.All(cables, c => Assert.Equal(2, c.MARK.Split(' ').Length));
            Assert.Contains(cables, c => c.CONDUCTORAREA == 0.75m && c.NUMBEROFCORES == 2);
            Assert.NotEmpty(SQL.GetSections());
        }
    }
}
