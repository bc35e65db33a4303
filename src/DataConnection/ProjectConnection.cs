/*
 * Holds the current project record for the whole process. It is a singleton created on first use,
 * and it loads the record through SQL.GetProjectCurrent. Status changes are passed straight on to
 * SQL.
 */
using syvavel.Entity;
using System.Threading;
using syvavel.Helpers;

namespace syvavel.DataConnection
{
    public sealed class ProjectConnection
    {
        private static readonly object s_lock = new object();
        private static ProjectConnection instance = null;

        private ProjectConnection() { }
        public static ProjectConnection Instance
        {
            get
            {
                if(instance == null)
                {
                    // The instance is created while s_lock is held, the first time Instance is
                    // read.
                    Monitor.Enter(s_lock);
                    ProjectConnection temp = new ProjectConnection();
                    Interlocked.Exchange(ref instance, temp);
                    Monitor.Exit(s_lock);
                }
                return instance;
            }
        }

        /// <summary>
        /// Stays null until GetProjectCurrent runs. ChangeProjectCurrent does not reload it.
        /// </summary>
        public ProjectDescription ProjectCurrent { get; private set; }

        public void GetProjectCurrent()
        {
            ProjectCurrent = SQL.GetProjectCurrent();
        }

        public void ChangeProjectCurrent(string ProjectId, int Status)
        {
            SQL.ChangeProjectCurrent(ProjectId, Status);
        }
    }
}
