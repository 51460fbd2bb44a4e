// Stand-in for Microsoft Office's Access interop (Microsoft.Office.Interop.Access and its DAO
// part Microsoft.Office.Interop.Access.Dao), for running the add-in under Mono without Office.
// The current database is the file the host opened; its properties are kept in memory.
using System;
using System.IO;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Access
{
    public class Application
    {
        Dao.Database db;
        public CurrentProject CurrentProject { get; private set; }
        public CommandBars CommandBars { get; } = new CommandBars();

        /// <summary>Opens the database file as the current project.</summary>
        public void OpenCurrentDatabase(string filepath)
        {
            string path = System.IO.Path.GetFullPath(filepath);
            if (!File.Exists(path)) throw new FileNotFoundException("Database not found", path);
            CurrentProject = new CurrentProject { FullName = path };
            db = new Dao.Database { Name = path };
        }

        public Dao.Database CurrentDb() => db ?? throw new InvalidOperationException("No database is open.");
    }

    public class ApplicationClass : Application { }

    public class CurrentProject
    {
        public string FullName { get; internal set; }
        public string Name => System.IO.Path.GetFileName(FullName);
        public string Path => System.IO.Path.GetDirectoryName(FullName);
    }
}

namespace Microsoft.Office.Interop.Access.Dao
{
    public class Database
    {
        public string Name { get; internal set; }
        public Properties Properties { get; } = new Properties();
    }

    /// <summary>The database's properties: Item(name) and Add as for document properties.</summary>
    public class Properties : DocumentProperties { }
}
