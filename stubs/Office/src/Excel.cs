// Stand-in for Microsoft Office's Excel interop (Microsoft.Office.Interop.Excel), for running the
// add-in under Mono without Office. A workbook is a file the host opened and its custom
// document properties; the cells are not modelled, so Save leaves the file as it is.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();
        public Workbook ActiveWorkbook => Workbooks.Active;
        public CommandBars CommandBars { get; } = new CommandBars();
    }

    public class ApplicationClass : Application { }

    public class Workbooks
    {
        readonly List<Workbook> books = new List<Workbook>();
        internal Workbook Active;
        public int Count => books.Count;
        public Workbook this[int Index] => books[Index - 1];
        /// <summary>Opens an existing workbook file and makes it the active workbook.</summary>
        public Workbook Open(string Filename)
        {
            string path = System.IO.Path.GetFullPath(Filename);
            if (!File.Exists(path)) throw new FileNotFoundException("Workbook not found", path);
            Workbook b = new Workbook { FullName = path };
            books.Add(b);
            Active = b;
            return b;
        }
    }

    public class Workbook
    {
        public string FullName { get; internal set; }
        public string Name => System.IO.Path.GetFileName(FullName);
        public string Path => System.IO.Path.GetDirectoryName(FullName);
        public bool Saved { get; set; } = true;
        public object CustomDocumentProperties { get; } = new DocumentProperties();
        public void Save() { Saved = true; }
    }
}
