/*
 * Reads and sets entity layers, creating a missing layer on demand, and recolors or unlocks layers
 * across a drawing. Each set_layer validates the name with SymbolUtilityServices and then calls
 * the name-based get_layer, which adds the layer record if needed and returns the same name. Only
 * after that is the name assigned to the entity.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;
using System.Text.RegularExpressions;

namespace FenneTro
{
    public class LayerHandler
    {
        /// <summary>
        /// Returns the entity's layer name, or null when the id is not an entity.
        /// </summary>
        public static string get_layer(Database db, ObjectId id)
        {
            string result = null;
            using (Transaction tx = db.TransactionManager.StartTransaction())
            {
                Entity ent = tx.GetObject(id, OpenMode.ForRead) as Entity;
                if (ent != null)
                {
                    result = ent.Layer;
                }
                tx.Commit();
            }
            return result;
        }

        /// <summary>
        /// An invalid layer name returns false before any transaction starts; false is also
        /// returned when the id is not an entity.
        /// </summary>
        public static bool set_layer(ObjectId id, string layer)
        {
            Database db = id.Database;
            bool retVal = false;
            // Validate layer name first.
            try
            {
                SymbolUtilityServices.ValidateSymbolName(layer, false);
            }
            catch
            {
                return false;
            }
            using (Transaction tx = db.TransactionManager.StartTransaction())
            {
                Entity ent = tx.GetObject(id, OpenMode.ForWrite) as Entity;
                if (ent != null)
                {
                    // The layer must exist before the name is assigned; get_layer creates it in
                    // its own transaction, nested inside this one.
                    ent.Layer = get_layer(db, layer);
                    retVal = true;
                }
                tx.Commit();
            }
            return retVal;
        }
        /// <summary>
        /// Assigning Layer needs the entity open for write by the caller; if it isn't, or the name
        /// is invalid, the exception is caught and false is returned.
        /// </summary>
        public static bool set_layer(Entity ent, string layer)
        {
            try
            {
                Database db = ent.Database;
                SymbolUtilityServices.ValidateSymbolName(layer, false);
                ent.Layer = get_layer(db, layer);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Always returns the name passed in; a layer that does not exist yet is added with default
        /// properties.
        /// </summary>
        public static string get_layer(Database db, string layername)
        {
            // Start a transaction...
            using (Transaction tx = db.TransactionManager.StartTransaction())
            {
                // Access the Layer table...
                LayerTable lt = tx.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;

                if (!lt.Has(layername))
                {
                    LayerTableRecord ltr = new LayerTableRecord();

                    ltr.Name = layername;

                    // The table was opened for read, so it must be upgraded before Add.
                    lt.UpgradeOpen();
                    lt.Add(ltr);
                    tx.AddNewlyCreatedDBObject(ltr, true);
                }

                tx.Commit();
            }
            // Return the layer name passed in
            return layername;
        }

        public static void paint_all_layer(Database db, Regex layerPattern, Color color)
        {
            using (Transaction tx = db.TransactionManager.StartTransaction())
            {
                // Access the Layer table...
                LayerTable lt = tx.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;

                foreach (ObjectId item in lt)
                {
                    LayerTableRecord ltr = tx.GetObject(item, OpenMode.ForRead) as LayerTableRecord;
                    // The pattern is matched anywhere in the name unless it is anchored: "WALL"
                    // matches "A-WALL-1".
                    if (layerPattern.IsMatch(ltr.Name))
                    {
                        ltr.UpgradeOpen();
                        ltr.Color = color;
                        // The record is returned to read mode once its color is set.
                        ltr.DowngradeOpen();
                    }

                }

                tx.Commit();
            }
        }

        public static void unlock_all_layer(Database db)
        {
            using (Transaction tx = db.TransactionManager.StartTransaction())
            {
                // Access the Layer table...
                LayerTable lt = tx.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;

                foreach (ObjectId item in lt)
                {
                    LayerTableRecord ltr = tx.GetObject(item, OpenMode.ForRead) as LayerTableRecord;
                    // Only locked layers are opened for write; the others are just read.
                    if (ltr.IsLocked == true)
                    {
                        ltr.UpgradeOpen();
                        ltr.IsLocked = false;
                    }

                }

                tx.Commit();
            }
        }


    }
    
}
