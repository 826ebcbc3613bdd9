using acad = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.DatabaseServices;

namespace FenneTro
{
    public class Database_Handler
    {
       /// <summary>
       /// Returns the total number of records purged across every pass, counting from the first
       /// pass on.
       /// </summary>
       public static int PurgeAll(Autodesk.AutoCAD.DatabaseServices.Database db)
        {
            int pgCount = 0;
            //Keep purging until there is nothing remains to be purged...
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                ObjectIdCollection ids = new ObjectIdCollection();
                // Get relevant table
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                LayerTable lt = tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
                RegAppTable rt = tr.GetObject(db.RegAppTableId, OpenMode.ForRead) as RegAppTable;
                DimStyleTable dimt = tr.GetObject(db.DimStyleTableId, OpenMode.ForRead) as DimStyleTable;
                LinetypeTable ltt = tr.GetObject(db.LinetypeTableId, OpenMode.ForRead) as LinetypeTable;
                TextStyleTable tst = tr.GetObject(db.TextStyleTableId, OpenMode.ForRead) as TextStyleTable;
                UcsTable ut = tr.GetObject(db.UcsTableId, OpenMode.ForRead) as UcsTable;
                // Query thru Block Table
                foreach (ObjectId btrId in bt)
                {
                    ids.Add(btrId);
                }
                // Query thru Layer Table
                foreach (ObjectId ltrId in lt)
                {
                    ids.Add(ltrId);
                }
                // Query thru RegApp Table
                foreach (ObjectId rtrId in rt)
                {
                    ids.Add(rtrId);
                }
                // Query thru Dimension Style Table
                foreach (ObjectId dimtrId in dimt)
                {
                    ids.Add(dimtrId);
                }
                // Query thru LineType Table
                foreach (ObjectId lttrId in ltt)
                {
                    ids.Add(lttrId);
                }
                // Query thru Text Style Table
                foreach (ObjectId tstrId in tst)
                {
                    ids.Add(tstrId);
                }
                // Query thru UCS Table
                foreach (ObjectId utrId in ut)
                {
                    ids.Add(utrId);
                }
                // Purge the ids
                pgCount = PurgeUnreferencedSymbolTable(ids);
                tr.Commit();
            }
            // Purging one record can leave another unreferenced, such as a layer that was used
            // only by a purged block, so the method repeats until a pass purges nothing.
            if (pgCount == 0)
            {
                // No record purged this iteration... Terminate...
                return 0;
            }
            else
            {
                // Something had been purged this iteration...
                // Call recursively until nothing left to purge
                return pgCount + PurgeAll(db);
            }
        }

        private static int PurgeUnreferencedSymbolTable( ObjectIdCollection idcollect)
        {
            // An empty collection has no first id from which to take the database.
            if(idcollect.Count == 0) return 0;
            Database db = idcollect[0].Database;
            int pgCount = 0;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Keep only the unreferenced records in the collection
                db.Purge(idcollect);
                // Purge filters the collection down to unreferenced ids, so this count is taken
                // after the call and not before it.
                pgCount = idcollect.Count;
                foreach (ObjectId btrId in idcollect)
                {
                    SymbolTableRecord symTblRec = tr.GetObject(btrId, OpenMode.ForWrite) as SymbolTableRecord;
                    try
                    {
                        // A failed erase is swallowed and taken off pgCount, so a record that
                        // can't be erased ends the passes instead of repeating them.
                        symTblRec.Erase(true);
                    }
                    catch { pgCount--; }                   
                }
                tr.Commit();
            }
            return pgCount;
        }
    }
}
