// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.ApplicationServices): one open drawing, made
// on first use, over HostApplicationServices.WorkingDatabase. It is not AutoCAD.
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class Document
    {
        public Database Database => HostApplicationServices.WorkingDatabase;
        public Editor Editor { get; } = new Editor();

        public DocumentLock LockDocument()
        {
            return new DocumentLock();
        }
    }

    public class DocumentLock : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; } = new Document();
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }
}
