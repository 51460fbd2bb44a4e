// Stand-in for Microsoft Office's MSProject, PowerPoint and Visio interop
// (Microsoft.Office.Interop.MSProject, .PowerPoint, .Visio), for running the add-in under Mono
// without Office. Only the documents whose custom properties the add-in reads are modelled.
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.MSProject
{
    public class Project
    {
        public object CustomDocumentProperties { get; } = new DocumentProperties();
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    public class Presentation
    {
        public object CustomDocumentProperties { get; } = new DocumentProperties();
    }
}

namespace Microsoft.Office.Interop.Visio
{
    public class Document { }
}
