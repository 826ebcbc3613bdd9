/*
 * Works on entities of the working AutoCAD drawing. It fetches polylines, by id or by user pick,
 * as clones, and prompts for keywords. It selects model-space entities whose block name, attribute
 * value or handle matches, toggles highlighting, and moves entities. Each operation opens its own
 * transaction. The select methods pass the matched ids to Utils.SelectObjects and write the count
 * to the editor. MoveEntity builds a displacement matrix and hands it to TransformEntity, which
 * applies it to every id in one transaction.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Text.RegularExpressions;
using acad = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;

namespace FenneTro
{
    public class Entity_Handler
    {
        /// <summary>
        /// Returns a clone of the polyline, or null when the object is not a Polyline; the clone is
        /// made before commit and is not added to the database.
        /// </summary>
        public static Polyline GetPolyline(ObjectId id)
        {
            Polyline output_polyline = null;
            using (Transaction tx = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                Polyline pl = tx.GetObject(id, OpenMode.ForRead) as Polyline;
                if (pl != null)
                {
                    output_polyline = pl.Clone() as Polyline;
                }
                tx.Commit();
            }
            return output_polyline;
        }
        /// <summary>
        /// Prompts the user to pick a polyline and returns a clone of it, or null when the pick is
        /// cancelled or fails.
        /// </summary>
        public static Polyline GetPolyline(string msg, string reject_msg)
        {
            var ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            PromptEntityOptions entOptions = new PromptEntityOptions(msg);
            entOptions.AllowNone = false;
            entOptions.SetRejectMessage(reject_msg);
            // With exactMatch set to true, only Polyline itself is accepted, not classes derived
            // from it.
            entOptions.AddAllowedClass(typeof(Polyline), true);
            PromptEntityResult entResult = ed.GetEntity(entOptions);

            if (entResult.Status != PromptStatus.OK) return null;

            Polyline output_polyline = null;
            using (Transaction tx = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                Polyline pl = tx.GetObject(entResult.ObjectId, OpenMode.ForRead) as Polyline;
                // No null check is made here because the prompt only lets a Polyline through.
                output_polyline = pl.Clone() as Polyline;
                tx.Commit();
            }
            return output_polyline;
        }

        /// <summary>
        /// Returns the picked keyword, or defaults when the prompt does not end with OK; defaults
        /// need not be one of the options.
        /// </summary>
        public static string GetKeywords(string msg, string[] options, string defaults)
        {
            var ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            // Get key words
            PromptKeywordOptions pKeyOpts = new PromptKeywordOptions(msg);
            foreach (string item in options)
            {
                pKeyOpts.Keywords.Add(item);
            }
            pKeyOpts.AllowNone = false;

            PromptResult pKeyRes = ed.GetKeywords(pKeyOpts);
            if (pKeyRes.Status != PromptStatus.OK) return defaults;

            return pKeyRes.StringResult;
            
        }
      

     
        public void HighlightBlockByName(string partialName)
        {
            // Example: " door " becomes "DOOR", giving the pattern ".*DOOR.*", which matches a
            // block named "Main_Door_1".
            string filterName = partialName.Trim().ToUpper();
            // The name is escaped into the pattern, so characters such as "." or "(" inside it
            // match only themselves.
            Regex blockRegex = new Regex(".*" + Regex.Escape(filterName) + ".*", RegexOptions.IgnoreCase);
            Database db = HostApplicationServices.WorkingDatabase;
            Transaction tr = db.TransactionManager.StartTransaction();
            Editor ed = acad.DocumentManager.MdiActiveDocument.Editor;
            List<ObjectId> ids = new List<ObjectId>();
            try
            {
                // A null result from Get_MS_Blk_Refs is treated as no block references.
                foreach (var id in Block_Handler.Get_MS_Blk_Refs() ?? new ObjectId[0])
                {
                    if (blockRegex.IsMatch(Block_Handler.GetBlockName(id).ToUpper()))
                    {
                        ids.Add(id);
                    }
                }
                Utils.SelectObjects(ids.ToArray());
                ed.WriteMessage($"{ids.Count} Entity Selected.");
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                ed.WriteMessage("Error in Transaction : " + ex.ToString());
                // Only AutoCAD runtime exceptions are reported here; any other exception passes
                // straight up, with finally still running.
                throw ex;
            }
            finally
            {
                // The transaction is committed in finally even when a rethrow follows, then
                // disposed.
                tr.Commit();
                tr.Dispose();
            }
        }
        /// <summary>
        /// Selects model-space block references whose attribute attName equals attValue after
        /// trimming and upper-casing both, so " Yes" matches "YES ".
        /// </summary>
        public void HighlightBlockByATT(string attName, string attValue)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            Transaction tr = db.TransactionManager.StartTransaction();
            Editor ed = acad.DocumentManager.MdiActiveDocument.Editor;
            List<ObjectId> ids = new List<ObjectId>();
            try
            {
                foreach (var id in Block_Handler.Get_MS_Blk_Refs() ?? new ObjectId[0])
                {
                    
                        string targetValue = Block_Handler.GetAttribute(id, attName);
                        // Block references without that attribute return null and are skipped.
                        if (targetValue is null) continue;
                        targetValue = targetValue.Trim();

                        if (targetValue.ToUpper() == attValue.Trim().ToUpper())
                        {
                            ids.Add(id);
                        }
                    
                }
                Utils.SelectObjects(ids.ToArray());
                ed.WriteMessage($"{ids.Count} Entity Selected.");
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                ed.WriteMessage("Error in Transaction : " + ex.ToString());
                throw ex;
            }
            finally
            {
                tr.Commit();
                tr.Dispose();
            }
        }
        /// <summary>
        /// The handle is read as hexadecimal: "1A3" becomes 256 + 160 + 3 = 419 and is compared
        /// against each model-space entity's handle value.
        /// </summary>
        public void HighlightBlockByHandle(string handle)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            Transaction tr = db.TransactionManager.StartTransaction();
            Editor ed = acad.DocumentManager.MdiActiveDocument.Editor;
            ObjectId btrId = db.BlockTableId;
            List<ObjectId> ids = new List<ObjectId>();
            try
            {
                BlockTable block = tr.GetObject(btrId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord msRecord = tr.GetObject(block[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                foreach (ObjectId id in msRecord)
                {
                    Entity ent = tr.GetObject(id, OpenMode.ForRead) as Entity;
                    // A handle string that is not valid hex makes Convert throw FormatException at
                    // the first entity; that exception is not caught by the handler below.
                    if (ent.Handle.Value == Convert.ToInt64(handle, 16))
                    {
                        ids.Add(id);
                    }
                }
                Utils.SelectObjects(ids.ToArray());
                ed.WriteMessage($"{ids.Count} Entity Selected.");
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                ed.WriteMessage("Error in Transaction : " + ex.ToString());
                throw ex;
            }
            finally
            {
                tr.Commit();
                tr.Dispose();
            }
        }
        /// <summary>
        /// Highlights each entity in the array, skipping null ids and objects that are not
        /// entities; an empty array returns before a transaction is started.
        /// </summary>
        public void HightlightEntity(Autodesk.AutoCAD.DatabaseServices.ObjectId[] idList)
        {
            if (idList.Length == 0) return;
            using (Transaction tx = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                foreach (var id in idList)
                {
                    if (id == ObjectId.Null) continue;
                    Entity ent = tx.GetObject(id, OpenMode.ForWrite) as Entity;
                    if (ent != null)
                    {
                        ent.Highlight();
                    }
                }
                tx.Commit();
            }

        }
        /// <summary>
        /// Mirrors HightlightEntity, removing the highlight, with the same skipping of null ids and
        /// non-entities.
        /// </summary>
        public void UnhighlightEntity(Autodesk.AutoCAD.DatabaseServices.ObjectId[] idList)
        {
            if (idList.Length == 0) return;
            using (Transaction tx = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                foreach (var id in idList)
                {
                    if (id == ObjectId.Null) continue;
                    Entity ent = tx.GetObject(id, OpenMode.ForWrite) as Entity;
                    if (ent != null)
                    {
                        ent.Unhighlight();
                    }

                }
                tx.Commit();
            }
        }

        /// <summary>
        /// Applies one matrix to every id inside a single transaction. If any id is not an entity,
        /// the null cast throws before Commit, so the transaction is disposed uncommitted.
        /// </summary>
        public static void TransformEntity(ObjectId[] ids, Autodesk.AutoCAD.Geometry.Matrix3d transMat)
        {
            using (Transaction tx = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                foreach (var id in ids)
                {
                    Entity ent = tx.GetObject(id, OpenMode.ForWrite) as Entity;
                    ent.TransformBy(transMat);
                }
                tx.Commit();
            }
        }
        public static void MoveEntity(ObjectId[] ids, Vector3d v, double distance)
        {
            // The base unit vector of moving
            Vector3d nv = v.GetNormal();

            // v is normalised so only its direction counts: v = (3,4,0) and distance 10 give nv =
            // (0.6,0.8,0) and a displacement of (6,8,0).
            Matrix3d mat = Matrix3d.Displacement(nv.MultiplyBy(distance));
            TransformEntity(ids, mat);
        }



    }
}
