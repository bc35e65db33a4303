using Autodesk.AutoCAD.DatabaseServices;
using System;

namespace syvavel.Utilits
{
    /// <summary>
    /// Makes a database the working database for a using block and restores the previous one when
    /// disposed.
    /// </summary>
    public sealed class WorkingDatabaseSwitcher : IDisposable
    {
        private Database prevDb = null;

        public WorkingDatabaseSwitcher(Database db)
        {
            //Switch the working database to this database
            prevDb = HostApplicationServices.WorkingDatabase;
            HostApplicationServices.WorkingDatabase = db;
        }

        public void Dispose()
        {
            //Set the working database back to what it was before
            HostApplicationServices.WorkingDatabase = prevDb;
        }
    }

}
