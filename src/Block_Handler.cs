/*
 * Manages AutoCAD block definitions and block references in a drawing database. It creates block
 * table records from entities and attribute tags, loads definitions from external drawing files,
 * inserts references into model space with a transform, and reads, copies, adds, removes and
 * resynchronizes attribute values. Each public method opens its own transaction on the database
 * that owns the given ObjectId and commits it before returning. Several methods call one another
 * while their own transaction is still open, so the inner transaction runs nested inside the outer
 * one. After a definition's attribute definitions are edited, SyncAttributeReference brings a
 * single reference's attribute references back in line with them.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FenneTro
{
    /// <summary>
    /// Holds only static methods and no fields, so every call works purely through the ObjectId or
    /// Database it is given.
    /// </summary>
    public class Block_Handler
    {
        #region CreateBlockTableRecord
        /// <summary>
        /// Returns the id of the new record, or the id of an existing record with the same name.
        /// The entities are appended first, then one attribute definition per tag, all inside one
        /// transaction that is committed at the end.
        /// </summary>
        public static ObjectId CreateBlockTableRecord(string name, Entity[] entities, string[] attributes)
        {
            ObjectId _btrId = ObjectId.Null;
            // An empty array yields ObjectId.Null.
            if (entities.Length == 0) return _btrId;

            // The record is made in the working database; the entities are new and in no database.
            Database db = HostApplicationServices.WorkingDatabase;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(HostApplicationServices.WorkingDatabase.BlockTableId, OpenMode.ForRead) as BlockTable;

                // An existing record of the same name wins: its id is returned, and the given
                // entities and tags are ignored, so this cannot be used to update a definition.
                if (bt.Has(name))
                {
                    BlockTableRecord btr = tr.GetObject(bt[name], OpenMode.ForRead) as BlockTableRecord;
                    return btr.ObjectId;
                }

                BlockTableRecord _btr = new BlockTableRecord();
                _btr.Name = name;

                // The block table was opened for read; Add needs it open for write.
                bt.UpgradeOpen();
                _btrId = bt.Add(_btr);

                // Registering the new record with the transaction lets the transaction close it on
                // commit, like every other object created here.
                tr.AddNewlyCreatedDBObject(_btr, true);

                foreach (var ent in entities)
                {
                    _btr.AppendEntity(ent);
                    tr.AddNewlyCreatedDBObject(ent, true);
                }
                foreach (var attname in attributes)
                {
                    // Only the tag and layer are set; position, prompt and default text are left
                    // at their defaults.
                    AttributeDefinition df = new AttributeDefinition();
                    df.Tag = attname;
                    // Each attribute definition gets a layer named from a fixed prefix plus its
                    // tag, so tag "NO" lands on layer "TELROLOR_BLK_ATT_NO".
                    df.Layer = LayerHandler.get_layer(db, "TELROLOR_BLK_ATT_" + attname);
                    _btr.AppendEntity(df);
                    tr.AddNewlyCreatedDBObject(df, true);
                }
                tr.Commit();
            }

            return _btrId;
        }
        #endregion

        #region InsertBlockReference
        /// <summary>
        /// Creates a reference to btrId in model space, places it by transMat and adds attribute
        /// references for the definition's non-constant attributes. Returns the new reference id,
        /// or ObjectId.Null if any step throws.
        /// </summary>
        public static ObjectId InsertBlockReference(ObjectId btrId, Matrix3d transMat)
        {
            ObjectId _brfid = ObjectId.Null;

            Database db = btrId.Database;
            Transaction tr = db.TransactionManager.StartTransaction();
            try
            {
                BlockTable bt = tr.GetObject(HostApplicationServices.WorkingDatabase.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead);

                // The reference starts at the origin and is then transformed, so the matrix
                // carries position, rotation and scale together. For example, a pure translation
                // by (10,5,0) puts the insertion point at (10,5,0).
                BlockReference br = new BlockReference(Point3d.Origin, btrId);
                br.TransformBy(transMat);
                btr.UpgradeOpen();
                _brfid = btr.AppendEntity(br);

                tr.AddNewlyCreatedDBObject(br, true);
                // SyncAttributeReferences starts a transaction nested in this one. That nested
                // transaction can open the reference appended just above.
                SyncAttributeReferences(_brfid);
            }
            catch
            {
                // The finally block still runs after this return, so the transaction is committed
                // and disposed on the failure path too.
                return ObjectId.Null;
            }
            finally
            {
                tr.Commit();
                tr.Dispose();
            }


            return _brfid;
        }
        #endregion

        #region SyncAttributeReferences
        /// <summary>
        /// Appends one attribute reference for every non-constant attribute definition, without
        /// looking at any existing ones. It suits a reference that has none yet, such as one just
        /// inserted; SyncAttributeReference is the variant that skips tags already present.
        /// </summary>
        public static void SyncAttributeReferences(ObjectId brfId)
        {
            Database db = brfId.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockReference br = tr.GetObject(brfId, OpenMode.ForWrite) as BlockReference;
                if (br == null)
                {
                    return;
                }
                RXClass cls = RXObject.GetClass(typeof(AttributeDefinition));

                BlockTableRecord btr = tr.GetObject(br.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                foreach (ObjectId id in btr)
                {
                    if (id.ObjectClass.IsDerivedFrom(cls))
                    {
                        DBObject obj = tr.GetObject(id, OpenMode.ForRead);
                        if (obj is AttributeDefinition)
                        {
                            AttributeDefinition ad = obj as AttributeDefinition;
                            // Constant attributes keep their value in the definition, so no
                            // reference is created for them.
                            if (!ad.Constant)
                            {
                                using (AttributeReference ar = new AttributeReference())
                                {
                                    // SetAttributeFromBlock copies the definition's properties
                                    // through the block transform. Position and text are then set
                                    // explicitly, so the reference starts with the definition's
                                    // default value.
                                    ar.SetAttributeFromBlock(ad, br.BlockTransform);
                                    ar.Position = ad.Position.TransformBy(br.BlockTransform);
                                    ar.TextString = ad.TextString;
                                    br.AttributeCollection.AppendAttribute(ar);
                                    tr.AddNewlyCreatedDBObject(ar, true);
                                }
                            }
                        }
                    }
                }
                tr.Commit();
            }
        }
        #endregion

        #region Copy Attribute Values
        /// <summary>
        /// Copies values tag by tag: tags present on both references are overwritten, and tags on
        /// only one side are left untouched. A null map means the source is not a block reference
        /// or could not be read, and then nothing is written.
        /// </summary>
        public static void CopyAttributeValue(ObjectId fromid, ObjectId toid)
        {
            Dictionary<string, string> _attDict = GetAttDict(fromid);
            if (_attDict == null) return;
            OverWriteAttDict(toid, _attDict);
        }
        private static void OverWriteAttDict(ObjectId id, Dictionary<string, string> attDict)
        {

            Database db = id.Database;
            // Ids that are not block references are ignored without being opened.
            if (id.ObjectClass.DxfName != "INSERT")
            {
                return;
            }

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockReference br = tr.GetObject(id, OpenMode.ForRead) as BlockReference;

                AttributeCollection atts = br.AttributeCollection;


                // Matching uses the default Dictionary comparer, so tags are compared
                // case-sensitively.
                foreach (ObjectId idx in atts)
                {
                    AttributeReference att = tr.GetObject(idx, OpenMode.ForRead) as AttributeReference;
                    if (attDict.ContainsKey(att.Tag.Trim()))
                    {
                        // Only attributes whose value changes are opened for write, and each is
                        // downgraded again right after.
                        att.UpgradeOpen();

                        att.TextString = attDict[att.Tag];
                        att.DowngradeOpen();
                    }

                }
                tr.Commit();
            }





        }
        /// <summary>
        /// Builds a map from tag to text for one block reference. It returns null for non-INSERT
        /// ids, and also when reading throws. Dictionary.Add throws on a repeated tag, so a
        /// reference carrying two attributes with the same tag also yields null.
        /// </summary>
        private static Dictionary<string, string> GetAttDict(ObjectId id)
        {
            Dictionary<string, string> _dict = new Dictionary<string, string>();

            Database db = id.Database;

            if (id.ObjectClass.DxfName != "INSERT")
            {
                return null;
            }
            try
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockReference br = tr.GetObject(id, OpenMode.ForRead) as BlockReference;

                    AttributeCollection atts = br.AttributeCollection;


                    foreach (ObjectId idx in atts)
                    {
                        AttributeReference att = tr.GetObject(idx, OpenMode.ForRead) as AttributeReference;
                        if (att != null)

                        { _dict.Add(att.Tag, att.TextString); }
                    }
                    tr.Commit();

                }
            }
            catch { return null; }
            return _dict;


        }
        #endregion

        #region Get Block Name
        /// <summary>
        /// For a dynamic block, the reference's own Name can be that of an anonymous record, so the
        /// name of the dynamic definition record is returned instead.
        /// </summary>
        public static string GetBlockName(ObjectId brfId)
        {
            string rtnstr = "";
            Database db = brfId.Database;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                BlockReference br = tr.GetObject(brfId, OpenMode.ForRead) as BlockReference;
                if (br == null)
                {
                    // Thrown when the id does not open as a block reference, not only when it is
                    // null.
                    throw new ArgumentNullException("blockreferenc id is not valid.");
                }
                rtnstr = br.IsDynamicBlock ? ((BlockTableRecord)br.DynamicBlockTableRecord.GetObject(OpenMode.ForRead)).Name : br.Name;

                tr.Commit();
            }
            return rtnstr;
        }
        #endregion

        #region Get Block Position
        /// <summary>
        /// Returns the insertion point, or null when the id is not a block reference.
        /// </summary>
        public static Point3d? GetBlockPosition(ObjectId id)
        {
            Point3d? rtnpt = null;

            Database db = id.Database;

            using (var tr = db.TransactionManager.StartTransaction())
            {
                BlockReference br = tr.GetObject(id, OpenMode.ForRead) as BlockReference;
                if (br != null) rtnpt = br.Position;
                tr.Commit();
            }
            return rtnpt;
        }

        public static string GetBlockPositionQuotedString(ObjectId id)
        {


            Point3d? pt = GetBlockPosition(id);

            if (pt == null) return "";
            else
            {
                Point3d p = (Point3d)pt;
                // Each coordinate is rounded to a whole number with Math.Round's default to-even
                // rule, then the three are wrapped in double quotes. For example, (12.6, -3.4,
                // 2.5) becomes "13,-3,2".
                return string.Format("\"{0},{1},{2}\"", Math.Round(p.X), Math.Round(p.Y), Math.Round(p.Z));

            }


        }
        #endregion

        #region Sync Attribute Reference in Block

        /// <summary>
        /// Makes one reference match its definition. First it collects the tags the reference
        /// already has. Then it appends references for non-constant definitions that are missing.
        /// Finally it erases references whose tag no longer matches any non-constant definition.
        /// Values of attributes that are kept are not changed.
        /// </summary>
        public static void SyncAttributeReference(ObjectId id)
        {
            if (id.ObjectClass.DxfName != "INSERT")
            {
                return;
            }

            Database db = id.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockReference blk = tr.GetObject(id, OpenMode.ForRead) as BlockReference;
                if (blk == null)
                {
                    return;
                }
                List<String> tags = new List<string>();
                foreach (ObjectId attId in blk.AttributeCollection)
                {
                    // The attribute collection can still list erased ids, so those are skipped
                    // here and in the erase pass.
                    if (!attId.IsErased)
                    {
                        AttributeReference taginstance = tr.GetObject(attId, OpenMode.ForRead) as AttributeReference;
                        if (taginstance == null)
                        {
                            continue;
                        }

                        tags.Add(taginstance.Tag);
                    }
                }

                // Collects every non-constant definition tag, whether or not it was already on the
                // reference; the erase pass keeps exactly these.
                List<string> refatts = new List<string>();

                BlockTableRecord blkdef = tr.GetObject(blk.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;

                if (blkdef.HasAttributeDefinitions)
                {
                    foreach (ObjectId attdefid in blkdef)
                    {
                        AttributeDefinition attdef = tr.GetObject(attdefid, OpenMode.ForRead) as AttributeDefinition;
                        if (attdef == null)
                        {
                            continue;
                        }
                        if (attdef.Constant)
                        {
                            continue;
                        }

                        // An existing tag is only recorded, so its current value survives the
                        // sync.
                        if (tags.Contains(attdef.Tag))
                        {
                            refatts.Add(attdef.Tag);
                            continue;
                        }
                        refatts.Add(attdef.Tag);
                        // A new attribute reference takes the definition's default text and the
                        // placement that SetAttributeFromBlock gives it.
                        using (AttributeReference atrf = new AttributeReference())
                        {

                            atrf.SetAttributeFromBlock(attdef, blk.BlockTransform);
                            atrf.TextString = attdef.TextString;
                            // The reference was opened for read and is upgraded only when
                            // something is actually appended.
                            blk.UpgradeOpen();
                            blk.AttributeCollection.AppendAttribute(atrf);
                            tr.AddNewlyCreatedDBObject(atrf, true);
                        }
                    }
                }


                // This pass also sees the attributes appended above; their tags are in refatts, so
                // they stay. For example, definition tags A and B against reference tags B and C
                // add A, keep B and erase C.
                foreach (ObjectId attId in blk.AttributeCollection)
                {
                    if (!attId.IsErased)
                    {

                        AttributeReference ins = (AttributeReference)tr.GetObject(attId, OpenMode.ForRead);
                        if (!refatts.Contains(ins.Tag))
                        {
                            // The attribute reference is opened for write only when it is about to
                            // be erased.
                            ins.UpgradeOpen();
                            ins.Erase();
                        }
                    }
                }
                tr.Commit();
            }
        }



        #endregion

        #region add & del attribute from BlockRef
        /// <summary>
        /// Adds an attribute definition to the block record behind this reference, then syncs only
        /// this reference. Other references of the same block get the new attribute only when they
        /// are synced themselves. Exceptions are swallowed, and the sync and commit in finally run
        /// either way.
        /// </summary>
        public static void addAttributeFromBlockRef(ObjectId id, string tagName, string layername = "0")
        {
            Database db = id.Database;
            var ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                try
                {
                    BlockReference br = tr.GetObject(id, OpenMode.ForRead) as BlockReference;
                    if (br == null) throw new ArgumentNullException("block in null");
                    addAttributeFromBlockRec(br.BlockTableRecord, tagName, layername);
                }
                catch { }
                finally
                {
                    SyncAttributeReference(id);
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Appends an attribute definition with the given tag and layer unless one already exists.
        /// Tags are compared upper-cased and trimmed, so " no " matches "NO". Needs an active
        /// document, since the editor is fetched to report refusals.
        /// </summary>
        public static void addAttributeFromBlockRec(ObjectId id, string tagName, string layername = "0")
        {
            Database db = id.Database;
            var ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {

                try
                {
                    BlockTableRecord blk = tr.GetObject(id, OpenMode.ForRead) as BlockTableRecord;

                    if (blk == null) throw new ArgumentNullException("block rec is null");

                    foreach (ObjectId objectId in blk)
                    {
                        AttributeDefinition attdef = tr.GetObject(objectId, OpenMode.ForRead) as AttributeDefinition;
                        if (attdef == null)
                        {
                            continue;
                        }
                        if (attdef.Tag.ToUpper().Trim() == tagName.ToUpper().Trim())
                            throw new ArgumentNullException("tag is existed in block rec");

                    }
                    AttributeDefinition newad = new AttributeDefinition();
                    newad.Tag = tagName;
                    newad.Layer = LayerHandler.get_layer(db, layername);
                    blk.UpgradeOpen();
                    blk.AppendEntity(newad);
                    tr.AddNewlyCreatedDBObject(newad, true);
                }
                catch (ArgumentNullException e)
                {
                    ed.WriteMessage("\n" + e.Message);

                }
                finally
                {
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Removes matching attribute definitions from the reference's block record, then syncs
        /// this reference, which erases its attribute reference with that tag. Other references of
        /// the block keep theirs until they are synced. All exceptions are swallowed.
        /// </summary>
        public static void delAttributeFromBlockRef(ObjectId id, string tagName)
        {
            Database db = id.Database;
            var ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                try
                {
                    BlockReference br = tr.GetObject(id, OpenMode.ForRead) as BlockReference;
                    if (br == null) throw new ArgumentNullException("blk ref is null");
                    delAttributeFromBlockRec(br.BlockTableRecord, tagName);
                    SyncAttributeReference(id);
                }
                catch { }
                finally
                {
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Erases every attribute definition whose tag matches case-insensitively after trimming,
        /// so repeated definitions of one tag all go. Failures are swallowed without any message.
        /// </summary>
        public static void delAttributeFromBlockRec(ObjectId id, string tagName)
        {

            Database db = id.Database;
            var ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                try
                {
                    BlockTableRecord blk = tr.GetObject(id, OpenMode.ForRead) as BlockTableRecord;

                    if (blk == null) throw new ArgumentNullException("block rec is null");

                    foreach (ObjectId objectId in blk)
                    {
                        AttributeDefinition attdef = tr.GetObject(objectId, OpenMode.ForRead) as AttributeDefinition;
                        if (attdef == null)
                        {
                            continue;
                        }
                        if (attdef.Tag.ToUpper().Trim() == tagName.ToUpper().Trim())
                        {
                            blk.UpgradeOpen();
                            attdef.UpgradeOpen();
                            attdef.Erase();
                            attdef.DowngradeOpen();
                            blk.DowngradeOpen();
                        }

                    }

                }
                catch
                {

                }
                finally
                {
                    tr.Commit();
                }
            }
        }
        #endregion

        #region Get Transformation Matrix
        /// <summary>
        /// Returns the reference's BlockTransform, or the identity matrix when the id is not a
        /// block reference.
        /// </summary>
        public static Matrix3d GetTransformationMatrix(ObjectId id)
        {
            Matrix3d rtnMat = Matrix3d.Identity;
            Database db = id.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockReference bref = tr.GetObject(id, OpenMode.ForRead) as BlockReference;

                if (bref != null)
                {
                    rtnMat = bref.BlockTransform;

                }
                tr.Commit();
            }
            return rtnMat;
        }
        #endregion
        #region Erase
        /// <summary>
        /// Ids that are not block references are left alone without error.
        /// </summary>
        public static void EraseBlockReference(ObjectId id)
        {
            Database db = id.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockReference bref = tr.GetObject(id, OpenMode.ForWrite) as BlockReference;

                if (bref != null)
                {
                    bref.Erase(true);

                }
                tr.Commit();
            }

        }

        #endregion

        #region Get Attribute Value
        /// <summary>
        /// Returns the text of the attribute whose tag equals attName exactly, case included. If
        /// several match, the last one in collection order wins. Returns null for ObjectId.Null or
        /// when nothing matches.
        /// </summary>
        public static string GetAttribute(ObjectId blkRefId, string attName)
        {
            string rtnstr = null;
            if (blkRefId == ObjectId.Null)
            {
                return rtnstr;
            }
            Database db = blkRefId.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {

                BlockReference br = tr.GetObject(blkRefId, OpenMode.ForRead) as BlockReference;

                AttributeCollection atts = br.AttributeCollection;

                foreach (ObjectId idx in atts)
                {
                    AttributeReference att = tr.GetObject(idx, OpenMode.ForRead) as AttributeReference;

                    if (att.Tag == attName)
                    {
                        rtnstr = att.TextString;
                    }
                }

                tr.Commit();
            }
            return rtnstr;
        }
        #endregion

        #region Get ModelSpace BlockReferences
        /// <summary>
        /// Selects, through the active editor, every INSERT entity whose visibility code is 0 and
        /// whose layout name is "model". Returns null when the selection status is not OK, which
        /// includes finding nothing.
        /// </summary>
        public static ObjectId[] Get_MS_Blk_Refs()
        {
            var ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

            TypedValue[] tvs = new TypedValue[] { new TypedValue((int)DxfCode.Start, "INSERT"), new TypedValue((int)DxfCode.Visibility, 0),
                new TypedValue((int)DxfCode.LayoutName, "model")};
            SelectionFilter filter = new SelectionFilter(tvs);

            PromptSelectionResult rst = ed.SelectAll(filter);
            if (rst.Status == PromptStatus.OK)
            {
                return rst.Value.GetObjectIds();
            }
            return null;
        }
        /// <summary>
        /// For each point and x direction, builds a frame with z fixed to world Z and y = Z × x.
        /// For example, x (1,0,0) gives y (0,1,0), and x (0,1,0) gives y (-1,0,0). The axes are
        /// only mutually perpendicular when x lies in the XY plane.
        /// </summary>
        public static ObjectId[] Insert_MS_Blk_Instances(Tuple<Point3d, Vector3d>[] pts, String fileName)
        {
            FileInfo fi = new FileInfo(fileName);
            List<ObjectId> rtnIdList = new List<ObjectId>();
            foreach (var pt in pts)
            {
                Point3d p = pt.Item1;
                Vector3d xAxis = pt.Item2;
                Vector3d zAxis = new Vector3d(0, 0, 1);




                //make matrix
                var yAxis = zAxis.CrossProduct(xAxis);
                Matrix3d mat = Matrix_Handler.BuildMatrix(xAxis, yAxis, zAxis, p);


                // The first call loads the definition from the file; later calls find the name
                // already in the block table and reuse it.
                ObjectId id = InsertBlock(fi, HostApplicationServices.WorkingDatabase, mat);
                rtnIdList.Add(id);
            }

            return rtnIdList.ToArray();
        }
        /// <summary>
        /// Same framing as the file-based overload, but it references an already loaded definition.
        /// Failed inserts show up in the list as ObjectId.Null entries.
        /// </summary>
        public static List<ObjectId> Insert_MS_Blk_Instances(Tuple<Point3d, Vector3d>[] pts, ObjectId id)
        {
            List<ObjectId> rtnIdList = new List<ObjectId>();
            foreach (var pt in pts)
            {
                Point3d p = pt.Item1;
                Vector3d xAxis = pt.Item2;
                Vector3d zAxis = new Vector3d(0, 0, 1);




                //make matrix
                var yAxis = zAxis.CrossProduct(xAxis);
                Matrix3d mat = Matrix_Handler.BuildMatrix(xAxis, yAxis, zAxis, p);


                ObjectId _id = InsertBlockReference(id, mat);
                rtnIdList.Add(_id);
            }

            return rtnIdList;
        }
        #endregion

        #region Insert Object
        /// <summary>
        /// The block is named after the file without its extension, so "door.dwg" becomes "door".
        /// If that name already exists, the file is not read and the existing definition is used.
        /// Otherwise the drawing is read into a side database and inserted as a new definition.
        /// Returns the new reference id, or ObjectId.Null when the file does not exist.
        /// </summary>
        public static ObjectId InsertBlock(FileInfo file, Database destDb, Matrix3d transMat)
        {
            ObjectId destDbbtr;
            using (Database extSource = new Database(false, true))
            {
                if (file.Exists)
                {
                    using (Transaction tr = destDb.TransactionManager.StartTransaction())
                    {
                        string blkname = Path.GetFileNameWithoutExtension(file.FullName);
                        BlockTable bt = (BlockTable)tr.GetObject(destDb.BlockTableId, OpenMode.ForRead);
                        if (bt.Has(blkname))
                        {
                            destDbbtr = bt[blkname];
                        }
                        else
                        {
                            extSource.ReadDwgFile(file.FullName, System.IO.FileShare.Read, true, null);
                            // Insert copies the side database's model space into destDb as a block
                            // named blkname, leaving the side database intact.
                            destDbbtr = destDb.Insert(blkname, extSource, true);
                        }


                        // destDbbtr is reused here to hold the reference id, which is what the
                        // method returns.
                        destDbbtr = InsertBlockReference(destDbbtr, transMat);
                        tr.Commit();
                    }
                }
                else
                {
                    return ObjectId.Null;
                }
            }
            return destDbbtr;
        }
        /// <summary>
        /// Same lookup-or-load logic as InsertBlock, but it only ensures the definition exists in
        /// the active document, which is locked while the block table may change. Returns the
        /// definition id, or ObjectId.Null when the file is missing.
        /// </summary>
        public static ObjectId LoadBlockDefinition(FileInfo file)
        {
            if (file.Exists)
            {
                ObjectId destDbbtr;
                Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                using (doc.LockDocument())
                {
                    Database destDb = doc.Database;
                    using (Database extSource = new Database(false, true))
                    {

                        using (Transaction tr = destDb.TransactionManager.StartTransaction())
                        {
                            string blkname = Path.GetFileNameWithoutExtension(file.FullName);
                            BlockTable bt = (BlockTable)tr.GetObject(destDb.BlockTableId, OpenMode.ForRead);
                            if (bt.Has(blkname))
                            {
                                destDbbtr = bt[blkname];
                            }
                            else
                            {
                                extSource.ReadDwgFile(file.FullName, FileOpenMode.OpenForReadAndAllShare, true, null);

                                // CloseInput reads the whole file into memory and releases it
                                // before the contents are copied.
                                extSource.CloseInput(true);
                                destDbbtr = destDb.Insert(blkname, extSource, true);
                            }


                            tr.Commit();
                        }

                    }
                }
                return destDbbtr;

            }
            else
            {
                return ObjectId.Null;
            }
        }

        #endregion

        #region Block units synchronize
        /// <summary>
        /// Reports the Units of the block record behind a reference. Millimeters is only the value
        /// left in the out parameter when the id is not a block reference and false is returned.
        /// </summary>
        public static bool try_get_block_units(ObjectId id, out UnitsValue units)
        {
            units = UnitsValue.Millimeters;
            Database db = id.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockReference br = tr.GetObject(id, OpenMode.ForRead) as BlockReference;
                if (br != null)
                {
                    BlockTableRecord btr = tr.GetObject(br.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                    units = btr.Units;
                    tr.Commit();
                    return true;
                }
                tr.Commit();
                return false;
            }
        }


        /// <summary>
        /// Sets the units on each distinct block definition used in model space, once per reference
        /// name. Scale factors are recorded beforehand and written back onto every reference
        /// afterwards, so the references keep the scale they had.
        /// </summary>
        public static void sync_ms_blockref_units(Database db, UnitsValue unit)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                Dictionary<ObjectId, Scale3d> idScales = new Dictionary<ObjectId, Scale3d>();
                foreach (var id in btr)
                {
                    if (id.ObjectClass.DxfName == "INSERT")
                    {

                        BlockReference br = tr.GetObject(id, OpenMode.ForRead) as BlockReference;
                        if (br == null) continue;
                        idScales.Add(id, br.ScaleFactors);
                    }
                }
                List<string> doneList = new List<string>();
                foreach (var key in idScales.Keys)
                {
                    BlockReference br = tr.GetObject(key, OpenMode.ForRead) as BlockReference;
                    // Definitions are tracked by reference name, so ten references of one block
                    // cause a single definition update.
                    if (doneList.Contains(br.Name))
                    {
                        continue;
                    }


                    sync_blockref_units(key, unit);
                    doneList.Add(br.Name);
                }
                foreach (var key in idScales.Keys)
                {
                    BlockReference br = tr.GetObject(key, OpenMode.ForRead) as BlockReference;
                    if (br == null)
                    {
                        continue;
                    }
                    br.UpgradeOpen();
                    br.ScaleFactors = idScales[key];
                }
                tr.Commit();
            }
        }
        public static void sync_blockref_units(ObjectId id, UnitsValue unit)
        {
            UnitsValue orgUnit;
            if (!try_get_block_units(id, out orgUnit)) return;
            var factor = UnitsConverter.GetConversionFactor(orgUnit, unit);
            if (orgUnit == UnitsValue.Undefined) factor = 1;
            Database db = id.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockReference br = tr.GetObject(id, OpenMode.ForRead) as BlockReference;
                BlockTableRecord btr = tr.GetObject(br.BlockTableRecord, OpenMode.ForWrite) as BlockTableRecord;
                // Only the definition's units property is changed; the geometry inside the record
                // is not rescaled here.
                btr.Units = unit;
                tr.Commit();
            }
        }
        #endregion

        /// <summary>
        /// Flattens nested blocks inside one block record. Each block reference found in the record
        /// is exploded recursively down to non-reference entities and erased, and the resulting
        /// entities are appended to the same record. Entities that fail to append are silently
        /// skipped.
        /// </summary>
        public static void explode_nest_block_reference(ObjectId recid)
        {
            Database db = recid.Database;
            using (var tr = db.TransactionManager.StartTransaction())
            {

                BlockTableRecord blkrec = tr.GetObject(recid, OpenMode.ForRead) as BlockTableRecord;
                if (blkrec == null)
                {
                    tr.Commit();
                    return;
                }
                DBObjectCollection col_objs = new DBObjectCollection();
                blkrec.UpgradeOpen();
                foreach (var id in blkrec)
                {
                    BlockReference blkref = tr.GetObject(id, OpenMode.ForRead) as BlockReference;
                    if (blkref == null) continue;
                    get_nested_ents_in_blockref(blkref, col_objs);
                    blkref.UpgradeOpen();
                    blkref.Erase();

                }
                foreach (var obj in col_objs)
                {
                    Entity ent = (Entity)obj;
                    try
                    {
                        blkrec.AppendEntity(ent);
                        tr.AddNewlyCreatedDBObject(ent, true);
                    }
                    catch { }


                }
                tr.Commit();
            }
        }
        /// <summary>
        /// Recurses through Explode until no block references remain. For example, reference A
        /// holding reference B holding a line yields just the line, carried through both
        /// transforms. Intermediate references produced by Explode are not added to the collection.
        /// </summary>
        private static void get_nested_ents_in_blockref(DBObject obj, DBObjectCollection col)
        {
            BlockReference bref = obj as BlockReference;
            if (bref == null)
            {
                col.Add(obj);
            }
            else
            {
                DBObjectCollection tmpcol = new DBObjectCollection();
                bref.Explode(tmpcol);
                foreach (DBObject ent in tmpcol)
                {
                    get_nested_ents_in_blockref(ent, col);
                }
            }

        }
        /// <summary>
        /// Takes a candidate name from String_Handler.get_guid_string. If the block table already
        /// has that name, it asks again recursively until an unused name comes back.
        /// </summary>
        public static string get_unique_block_name(Database db)
        {
            string rtnstr = String_Handler.get_guid_string();


            using (var tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                if (bt.Has(rtnstr))
                {
                    tr.Commit();
                    rtnstr = get_unique_block_name(db);
                }
                tr.Commit();
            }

            return rtnstr;
        }
    }
}
