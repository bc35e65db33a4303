/*
 * Reads and writes the application's SQLite database, the databaseCAD.db file under Resources
 * beside the running assembly. Each method opens its own connection and runs its query or
 * statement; the using declaration disposes the connection even when a call throws. Readers fill a
 * DataTable and map each row to an entity by column position, so each table's column order is part
 * of the contract. The current project is the ProjectDescription row with Status 1:
 * ChangeProjectCurrent sets that flag and GetProjectCurrent reads it. Working sections link to
 * projects through the text ProjectId, not the numeric ID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using syvavel.Entity;

namespace syvavel.Helpers
{
    public class SQL
    {

        /// <summary>
        /// Расположение файла базы данных
        /// </summary>
        private static string pathDB = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Resources\databaseCAD.db";

        /// <summary>
        /// Получаем список кабельных линий из базы данных
        /// </summary>
        public static List<CableLoopDB> GetCableLoops()
        {
            //Создание соединения, входящая строка - это путь к базе данных
            using SQLiteConnection connection = new SQLiteConnection("Data Source=" + pathDB + ";Version=3;");

            //Открываем подключение
            connection.Open();

            //Создание обрабатывающей таблицы
            DataTable dTable = new DataTable();

            //Входящая строка - это запрос на к указанному соединению
            string sqlQuery = "SELECT * FROM CableLoop";

            //Создание запроса, входящие строки - это SQL запрос и соединение на которое отправляется запрос
            SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlQuery, connection);


            /* Управление соединением с базой данных производится с помощью объектов класса SQLiteconnection.
             * Данный класс содержит два основных метода — Open () и Close (). 
             * Как понятно из их названия, первый метод открывает подключение с базой данных SQLite, 
             * а второй закрывает подключение к базе данных. 
             * Все работая с базой данных должно происходить при открытом подключении к базе данных.
             * */

            //Выполнение запроса и запись результата в нашу таблицу
            adapter.Fill(dTable);

            // List capacity is preset to the row count; an empty table yields an empty list.
            var items = new List<CableLoopDB>(dTable.Rows.Count);

            foreach (DataRow row in dTable.Rows)
            {
                // Columns are read by index in table order. ID and NUMBEROFCORES must hold
                // integers, which System.Data.SQLite returns as Int64, and CONDUCTORAREA must come
                // back boxed as decimal. A NULL in any of these arrives as DBNull, and the cast
                // throws InvalidCastException. NULL text cells also arrive as DBNull rather than
                // null, so the ?. guard does not skip ToString for them.
                items.Add(new CableLoopDB()
                {
                    ID = (long)row.ItemArray[0],
                    GROUP = row.ItemArray[1]?.ToString(),
                    TITLE = row.ItemArray[2]?.ToString(),
                    MARK = row.ItemArray[3]?.ToString(),
                    NUMBEROFCORES = (long)row.ItemArray[4],
                    CONDUCTORAREA = (decimal)row.ItemArray[5],
                    MANUFACTURER = row.ItemArray[6]?.ToString()
                });
            }

            //После окончания обработки запроса закрываем подключение
            connection.Close();

            /*По окончании вывода строк из таблицы DataTable необходимо вызвать метод
             * Dispose(), что очищает память от обработанных строк.
             * */
            dTable.Dispose();

            // The entities hold plain values copied out of the rows, so they stay usable after the
            // table is disposed and the connection closed.
            return items;
        }


        /// <summary>
        /// Получаем список групп расшифровки из базы данных
        /// </summary>
        public static List<DecodingGroups> GetDecodingGroups()
        {
            using SQLiteConnection connection = new SQLiteConnection("Data Source=" + pathDB + ";Version=3;");

            connection.Open();

            DataTable dTable = new DataTable();

            string sqlQuery = "SELECT * FROM DecodingGroups";

            SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlQuery, connection);

            // Fill runs on the connection already opened above; with a closed connection it would
            // open and close one itself.
            adapter.Fill(dTable);

            // Three columns in table order: ID, CODE, TITLE. ID must be a non-null integer for the
            // long cast.
            var items = new List<DecodingGroups>(dTable.Rows.Count);

            foreach (DataRow row in dTable.Rows)
            {
                items.Add(new DecodingGroups()
                {
                    ID = (long)row.ItemArray[0],
                    CODE = row.ItemArray[1]?.ToString(),
                    TITLE = row.ItemArray[2]?.ToString()
                });
            }

            connection.Close();

            dTable.Dispose();

            return items;
        }


        /// <summary>
        /// Получаем список разделов проекта из базы данных
        /// </summary>
        public static List<SectionsStages> GetSections()
        {
            using SQLiteConnection connection = new SQLiteConnection("Data Source=" + pathDB + ";Version=3;");

            connection.Open();

            DataTable dTable = new DataTable();

            //выполняем выборку всех столбцов
            string sqlQuery = "SELECT * FROM Sections";

            SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlQuery, connection);

            adapter.Fill(dTable);

            var items = new List<SectionsStages>(dTable.Rows.Count);

            foreach (DataRow row in dTable.Rows)
            {
                // Same positional mapping as for DecodingGroups: ID, ShortName, Title. With no
                // ORDER BY, the list keeps whatever order SQLite returns.
                items.Add(new SectionsStages()
                {
                    ID = (long)row.ItemArray[0],
                    ShortName = row.ItemArray[1]?.ToString(),
                    Title = row.ItemArray[2]?.ToString()
                });
            }

            connection.Close();

            dTable.Dispose();

            return items;
        }



        /// <summary>
        /// Получаем список проектов из базы данных
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<ProjectDescription> GetProjectDescription()
        {
            using SQLiteConnection connection = new SQLiteConnection("Data Source=" + pathDB + ";Version=3;");

            connection.Open();

            DataTable dTable = new DataTable();

            //выполняем выборку всех столбцов
            string sqlQuery = "SELECT * FROM ProjectDescription ORDER BY ID";

            // ORDER BY ID fixes the order in which projects appear in the returned collection.
            SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlQuery, connection);

            adapter.Fill(dTable);

            // An ObservableCollection is returned instead of a List, so code holding it gets
            // change notifications when items are added or removed.
            var items = new System.Collections.ObjectModel.ObservableCollection<ProjectDescription>();

            foreach (DataRow row in dTable.Rows)
            {
                // Twenty-four columns are mapped by position, and GetProjectCurrent repeats this
                // layout, so both must change together if the table does. ID and Status must be
                // non-null integers; every other field is kept as text, DataCreation included.
                items.Add(new ProjectDescription
                {
                    ID = (long)row.ItemArray[0],
                    ProjectPath = row.ItemArray[1]?.ToString(),
                    Customer = row.ItemArray[2]?.ToString(),
                    Name = row.ItemArray[3]?.ToString(),
                    Number = row.ItemArray[4]?.ToString(),
                    ProjectStage = row.ItemArray[5]?.ToString(),
                    DataCreation = row.ItemArray[6]?.ToString(),
                    ObjectName = row.ItemArray[7]?.ToString(),
                    ObjectAddress = row.ItemArray[8]?.ToString(),
                    CustomerAddress = row.ItemArray[9]?.ToString(),
                    ContactPersonFamily = row.ItemArray[10]?.ToString(),
                    ContactPersonPost = row.ItemArray[11]?.ToString(),
                    ContactPersonPhone = row.ItemArray[12]?.ToString(),
                    ContactPersonEmail = row.ItemArray[13]?.ToString(),
                    TechnicalInfo = row.ItemArray[14]?.ToString(),
                    IdentifierInfo = row.ItemArray[15]?.ToString(),
                    FilledFamily = row.ItemArray[16]?.ToString(),
                    FilledPost = row.ItemArray[17]?.ToString(),
                    FilledCompani = row.ItemArray[18]?.ToString(),
                    FilledPhone = row.ItemArray[19]?.ToString(),
                    FilledEmail = row.ItemArray[20]?.ToString(),
                    Status = (long)row.ItemArray[21],
                    NamePath = row.ItemArray[22]?.ToString(),
                    ProjectId = row.ItemArray[23]?.ToString(),
                });

            }

            connection.Close();

            dTable.Dispose();

            // Each call builds a new collection, so later database changes are not reflected in
            // one already returned.
            return items;
        }


        /// <summary>
        /// Создание проекта в базе данных
        /// </summary>
        public static void ProjectCreate(ProjectDescription projectDescription)
        {
            using SQLiteConnection connection = new SQLiteConnection("Data Source=" + pathDB + ";Version=3;");

            //выполняем добавление строки в таблицу ProjectDescription
            string sqlQuery = "INSERT INTO [ProjectDescription] ([ProjectPath],[Customer],[Name],[Number],[ProjectStage],[DataCreation],[ObjectName],[ObjectAddress],[CustomerAddress],[СontactPersonFamily],[СontactPersonPost],[СontactPersonPhone],[СontactPersonEmail],[TechnicalInfo],[IdentifierInfo],[FilledFamily],[FilledPost],[FilledCompani],[FilledPhone],[FilledEmail],[Status],[NamePath],[ProjectId]) VALUES (@ProjectPath, @Customer, @Name, @Number, @ProjectStage, @DataCreation, @ObjectName, @ObjectAddress, @CustomerAddress, @СontactPersonFamily,@СontactPersonPost, @СontactPersonPhone,@СontactPersonEmail,@TechnicalInfo, @IdentifierInfo, @FilledFamily, @FilledPost, @FilledCompani, @FilledPhone, @FilledEmail, @Status,@NamePath,@ProjectId)";

            // Parameters are bound by name, so each AddWithValue name must match its placeholder
            // character for character. The four СontactPerson names are typed here exactly as in
            // the query text.
            SQLiteCommand command = new SQLiteCommand(sqlQuery, connection);

            command.Parameters.AddWithValue("@ProjectPath", projectDescription.ProjectPath);
            command.Parameters.AddWithValue("@Customer", projectDescription.Customer);
            command.Parameters.AddWithValue("@Name", projectDescription.Name);
            command.Parameters.AddWithValue("@Number", projectDescription.Number);
            command.Parameters.AddWithValue("@ProjectStage", projectDescription.ProjectStage);
            // DataCreation is passed as the object's text and stored as given, with no date
            // parsing.
            command.Parameters.AddWithValue("@DataCreation", projectDescription.DataCreation);

            command.Parameters.AddWithValue("@ObjectName", projectDescription.ObjectName);
            command.Parameters.AddWithValue("@ObjectAddress", projectDescription.ObjectAddress);
            command.Parameters.AddWithValue("@CustomerAddress", projectDescription.CustomerAddress);
            command.Parameters.AddWithValue("@СontactPersonFamily", projectDescription.ContactPersonFamily);
            command.Parameters.AddWithValue("@СontactPersonPost", projectDescription.ContactPersonPost);
            command.Parameters.AddWithValue("@СontactPersonPhone", projectDescription.ContactPersonPhone);
            command.Parameters.AddWithValue("@СontactPersonEmail", projectDescription.ContactPersonEmail);

            command.Parameters.AddWithValue("@TechnicalInfo", projectDescription.TechnicalInfo);
            command.Parameters.AddWithValue("@IdentifierInfo", projectDescription.IdentifierInfo);

            command.Parameters.AddWithValue("@FilledFamily", projectDescription.FilledFamily);
            command.Parameters.AddWithValue("@FilledPost", projectDescription.FilledPost);
            command.Parameters.AddWithValue("@FilledCompani", projectDescription.FilledCompani);
            command.Parameters.AddWithValue("@FilledPhone", projectDescription.FilledPhone);
            command.Parameters.AddWithValue("@FilledEmail", projectDescription.FilledEmail);

            // Status is stored as given. This insert leaves other rows' Status untouched, so
            // making the new project current is up to the caller.
            command.Parameters.AddWithValue("@Status", projectDescription.Status);
            command.Parameters.AddWithValue("@NamePath", projectDescription.NamePath);
            // ProjectId is the text key that ProjectSectionsWorking rows point to, so it must be
            // set before sections are created for this project.
            command.Parameters.AddWithValue("@ProjectId", projectDescription.ProjectId);

            // The connection is opened only after the command is fully built. If ExecuteNonQuery
            // throws, the using declaration still disposes it.
            connection.Open();

            // The generated ID of the new row is not read back into projectDescription.
            command.ExecuteNonQuery();

            connection.Close();
        }


        /// <summary>
        /// Получаем описание проекта текущего проекта из базы данных
        /// </summary>
        public static ProjectDescription GetProjectCurrent()
        {
            using SQLiteConnection connection = new SQLiteConnection("Data Source=" + pathDB + ";Version=3;");

            // The connection stays open to the end, so the section query below can reuse it.
            connection.Open();

            //Метод возвращает тот проект где выделен какойто статус 1 или 0.(0 все проекты в базе, 1 текущий проект)
            string sqlQuery = "SELECT * FROM ProjectDescription WHERE Status = 1";

            DataTable dTable = new DataTable();

            SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlQuery, connection);

            adapter.Fill(dTable);

            //Если ничего не выбираем, проект не ыбран отдаем пустую ссылку
            if (dTable.Rows.Count == 0)
            {
                dTable.Dispose();
                connection.Close();
                // Null, not an exception, signals that no project is current, and callers must
                // check for it. The table and connection are released before returning.
                return null;
            }

            // With several Status 1 rows, only the first is used. The query has no ORDER BY, so
            // which row comes first is up to SQLite.
            DataRow row = dTable.Rows[0];

            // Same 24-column positional mapping as in GetProjectDescription.
            ProjectDescription items = new ProjectDescription()
            {
                ID = (long)row.ItemArray[0],
                ProjectPath = row.ItemArray[1]?.ToString(),
                Customer = row.ItemArray[2]?.ToString(),
                Name = row.ItemArray[3]?.ToString(),
                Number = row.ItemArray[4]?.ToString(),
                ProjectStage = row.ItemArray[5]?.ToString(),
                DataCreation = row.ItemArray[6]?.ToString(),
                ObjectName = row.ItemArray[7]?.ToString(),
                ObjectAddress = row.ItemArray[8]?.ToString(),
                CustomerAddress = row.ItemArray[9]?.ToString(),
                ContactPersonFamily = row.ItemArray[10]?.ToString(),
                ContactPersonPost = row.ItemArray[11]?.ToString(),
                ContactPersonPhone = row.ItemArray[12]?.ToString(),
                ContactPersonEmail = row.ItemArray[13]?.ToString(),
                TechnicalInfo = row.ItemArray[14]?.ToString(),
                IdentifierInfo = row.ItemArray[15]?.ToString(),
                FilledFamily = row.ItemArray[16]?.ToString(),
                FilledPost = row.ItemArray[17]?.ToString(),
                FilledCompani = row.ItemArray[18]?.ToString(),
                FilledPhone = row.ItemArray[19]?.ToString(),
                FilledEmail = row.ItemArray[20]?.ToString(),
                Status = (long)row.ItemArray[21],
                NamePath = row.ItemArray[22]?.ToString(),
                ProjectId = row.ItemArray[23]?.ToString(),
            };

            //Если проект получен, добавляем его разделы
            if (items != null)
            {
                // The project's sections are loaded on the same open connection, with a second
                // adapter and table.
                List<ProjectSectionsWorking> items1 = new List<ProjectSectionsWorking>();

                DataTable dTable2 = new DataTable();

                //Выбираем разделы в работе текущего проекта
                sqlQuery = "SELECT * FROM ProjectSectionsWorking WHERE ProjectId = @ProjectId";


                // The first adapter has already filled dTable, so the variable is reused for the
                // section query.
                adapter = new SQLiteDataAdapter(sqlQuery, connection);
                // Sections are matched on the text ProjectId, not the numeric ID. A project with
                // no sections gets an empty list, not null.
                adapter.SelectCommand.Parameters.AddWithValue("@ProjectId", items.ProjectId);

                adapter.Fill(dTable2);

                foreach (DataRow sectionRow in dTable2.Rows)
                {
                    items1.Add(new ProjectSectionsWorking()
                    {
                        ID = (long)sectionRow.ItemArray[0],
                        ProjectId = sectionRow.ItemArray[1]?.ToString(),
                        ShortName = sectionRow.ItemArray[2]?.ToString(),
                        Title = sectionRow.ItemArray[3]?.ToString()
                    });
                }

                items.ProjectSectionsWorkingCollection = items1;

                // Only the section table is disposed here; the main table and the connection are
                // released after the block.
                dTable2.Dispose();

            }

            dTable.Dispose();

            connection.Close();

            return items;

        }


        /// <summary>
        /// Получаем список разделов в работе текущего проекта
        /// </summary>
        public static List<ProjectSectionsWorking> GetProjectSectionsWorking(string ProjectId)
        {
            using SQLiteConnection connection = new SQLiteConnection("Data Source=" + pathDB + ";Version=3;");

            connection.Open();

            DataTable dTable = new DataTable();

            //выполняем выборку всех столбцов
            string sqlQuery = "SELECT * FROM ProjectSectionsWorking WHERE ProjectId = @ProjectId";

            SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlQuery, connection);
            // Same filter as in GetProjectCurrent; an unknown ProjectId gives an empty list.
            adapter.SelectCommand.Parameters.AddWithValue("@ProjectId", ProjectId);

            adapter.Fill(dTable);

            var items = new List<ProjectSectionsWorking>(dTable.Rows.Count);

            foreach (DataRow row in dTable.Rows)
            {
                // Columns in table order: ID, ProjectId, ShortName, Title. This mapping must stay
                // in step with the one in GetProjectCurrent.
                items.Add(new ProjectSectionsWorking
                {
                    ID = (long)row.ItemArray[0],
                    ProjectId = row.ItemArray[1]?.ToString(),
                    ShortName = row.ItemArray[2]?.ToString(),
                    Title = row.ItemArray[3]?.ToString()
                });

            }

            connection.Close();

            dTable.Dispose();

            return items;
        }

        /// <summary>
        /// Меняем поле выбора проекта на текущий, без этого ядро расшироения не может узнать какой проект текущий,
        /// 1 - выбранный проект
        /// 0 - не выбранный проект
        /// Перед этим необходимо сбросить все в 0 "ChangeProjectCurrent(0)"
        /// </summary>
        public static void ChangeProjectCurrent(string ProjectId, int Status)
        {
            using SQLiteConnection connection = new SQLiteConnection("Data Source=" + pathDB + ";Version=3;");

            //выполняем добавление строки в таблицу ProjectDescription в столбец Status -> данное значение
            string sqlQuery = string.Format("UPDATE ProjectDescription SET Status={0} WHERE ProjectId = @ProjectId", Status);

            // Status is written into the SQL text by string.Format, while ProjectId is bound as a
            // parameter. For Status 1 the command text is UPDATE ProjectDescription SET Status=1
            // WHERE ProjectId = @ProjectId. Every row with that ProjectId changes and other
            // projects keep their Status; an unmatched ProjectId changes nothing, without error.
            // Switching the current project therefore takes two calls: Status 0 for the old one,
            // then Status 1 for the new one.
            SQLiteCommand command = new SQLiteCommand(sqlQuery, connection);
            command.Parameters.AddWithValue("@ProjectId", ProjectId);

            connection.Open();

            command.ExecuteNonQuery();

            connection.Close();

        }


        /// <summary>
        /// Создаем список разделов в работе текущего проекта
        /// </summary>
        public static void ProjectSectionsCreate(ProjectDescription projectDescription)
        {
            using SQLiteConnection connection = new SQLiteConnection("Data Source=" + pathDB + ";Version=3;");

            //выполняем добавление строк в таблицу ProjectSectionsWorking
            string sqlQuery = "INSERT INTO [ProjectSectionsWorking] ([ProjectId],[ShortName],[Title])" +
                              "VALUES (@ProjectId, @ShortName, @Title)";

            // One connection is reused for all inserts; each section runs as its own statement
            // without a transaction, so a failure partway leaves the earlier rows saved. The
            // connection is disposed on leaving the method, also when an insert fails.
            connection.Open();

            // The collection must not be null. Nothing checks for existing rows, so calling this
            // twice stores every section twice. To replace the list, clear it first with
            // ProjectSectionsDelete.
            foreach (ProjectSectionsWorking section in projectDescription.ProjectSectionsWorkingCollection)
            {
                // A fresh command per section keeps parameters from piling up across iterations.
                SQLiteCommand command = new SQLiteCommand(sqlQuery, connection);

                // Every row takes projectDescription.ProjectId, not the section's own ProjectId.
                // Sections AB and CD of project P1 thus become rows with ProjectId P1 and
                // ShortName AB and CD.
                command.Parameters.AddWithValue("@ProjectId", projectDescription.ProjectId);
                command.Parameters.AddWithValue("@ShortName", section.ShortName);
                command.Parameters.AddWithValue("@Title", section.Title);

                command.ExecuteNonQuery();
            }

            connection.Close();
        }


        /// <summary>
        /// Удаляем список разделов в работе текущего проекта
        /// </summary>
        public static void ProjectSectionsDelete(ProjectDescription projectDescription)
        {
            using SQLiteConnection connection = new SQLiteConnection("Data Source=" + pathDB + ";Version=3;");

            // Removes every working section of the project in one statement; matching no rows is
            // not an error.
            string sqlQuery = "DELETE FROM ProjectSectionsWorking WHERE ProjectId = @ProjectId";

            SQLiteCommand command = new SQLiteCommand(sqlQuery, connection);
            command.Parameters.AddWithValue("@ProjectId", projectDescription.ProjectId);

            connection.Open();

            // This leaves the project row in place, so ProjectSectionsCreate can then write a new
            // section list.
            command.ExecuteNonQuery();

            connection.Close();
        }



        /// <summary>
        /// Удаление проекта в базе данных
        /// </summary>
        public static void ProjectDelete(ProjectDescription projectDescription)
        {
            using SQLiteConnection connection = new SQLiteConnection("Data Source=" + pathDB + ";Version=3;");

            // Only the ProjectDescription row is removed here. Its rows in ProjectSectionsWorking
            // go through ProjectSectionsDelete, and folders made by ProjectDirectory are left on
            // disk by this method.
            string sqlQuery = "DELETE FROM ProjectDescription WHERE ProjectId = @ProjectId";

            SQLiteCommand command = new SQLiteCommand(sqlQuery, connection);
            command.Parameters.AddWithValue("@ProjectId", projectDescription.ProjectId);

            connection.Open();

            // Deleting by ProjectId removes every row that carries it.
            command.ExecuteNonQuery();

            connection.Close();
        }

    }
}
