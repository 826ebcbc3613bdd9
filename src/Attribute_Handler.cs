/*
 * Reads and writes attribute values on AutoCAD block references by ObjectId. Each method starts
 * its own transaction from the reference's database and opens the block reference and its
 * attributes for reading. It then compares each attribute tag to a name or a regex. The writing
 * methods switch only the matching attributes to write mode, and they commit so the changes
 * persist.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System.Text.RegularExpressions;


namespace FenneTro {
    public class Attribute_Handler {
        /// <summary>
        /// Writes attValue into every attribute whose tag equals attName exactly and
        /// case-sensitively, not just the first one. A null value clears those attributes to an
        /// empty string, and with no matching tag nothing changes.
        /// </summary>
        public static void set_attribute(ObjectId blkRefId, string attName, string attValue) {
            string temp = "";
            if (attValue != null) { temp = attValue; }
            using (Transaction tr = blkRefId.Database.TransactionManager.StartTransaction()) {
                BlockReference blkRef = tr.GetObject(blkRefId, OpenMode.ForRead) as BlockReference;
                AttributeCollection attCol = blkRef.AttributeCollection;
                foreach (ObjectId attId in attCol) {
                    AttributeReference attRef = tr.GetObject(attId, OpenMode.ForRead) as AttributeReference;
                    if (attRef.Tag == attName) {
                        attRef.UpgradeOpen();
                        attRef.TextString = temp;
                        attRef.DowngradeOpen();
                    }
                }
                // Without Commit the transaction is aborted when disposed, and the new text
                // strings are discarded.
                tr.Commit();
            }
        }


        /// <summary>
        /// Every attribute whose tag matches name_pattern anywhere gets attValue, because IsMatch
        /// needs anchors to match whole tags only. Unlike the string overload, a null value leaves
        /// the attributes untouched.
        /// </summary>
        public static void set_attribute(ObjectId blkRefId, Regex name_pattern, string attValue) {
            if (attValue == null) return;
            using (Transaction tr = blkRefId.Database.TransactionManager.StartTransaction()) {
                BlockReference blkRef = tr.GetObject(blkRefId, OpenMode.ForRead) as BlockReference;
                AttributeCollection attCol = blkRef.AttributeCollection;
                foreach (ObjectId attId in attCol) {
                    AttributeReference attRef = tr.GetObject(attId, OpenMode.ForRead) as AttributeReference;
                    if (name_pattern.IsMatch(attRef.Tag)) {
                        attRef.UpgradeOpen();
                        attRef.TextString = attValue;
                        attRef.DowngradeOpen();
                    }
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Returns the text of the first attribute with tag att_name. It returns false, with
        /// att_value null, for a null id, an object other than a block reference, or no matching
        /// tag.
        /// </summary>
        public static bool try_get_attribute(ObjectId blkref_id, string att_name, out string att_value) {
            att_value = null;
            if (blkref_id == ObjectId.Null) return false;
            // INSERT is the DXF name of block references, so other entities are rejected before
            // any transaction opens.
            if (blkref_id.ObjectClass.DxfName != "INSERT") return false;
            using (Transaction tr = blkref_id.Database.TransactionManager.StartTransaction()) {
                BlockReference blkRef = tr.GetObject(blkref_id, OpenMode.ForRead) as BlockReference;
                if (blkRef == null) { tr.Commit(); return false; }
                AttributeCollection attCol = blkRef.AttributeCollection;
                foreach (ObjectId attId in attCol) {
                    AttributeReference attRef = tr.GetObject(attId, OpenMode.ForRead) as AttributeReference;
                    if (attRef.Tag == att_name) {
                        att_value = attRef.TextString;
                        tr.Commit();
                        return true;
                    }
                }
                tr.Commit();
            }
            return false;
        }


        /// <summary>
        /// Stops at the first matching tag and reports whether one was found. For example, with two
        /// attributes tagged NAME only the first changes and true is returned.
        /// </summary>
        public static bool try_set_attribute(ObjectId blkRefId, string attName, string attValue) {
            bool has_set = false;
            string temp = "";
            if (attValue != null) { temp = attValue; }
            using (Transaction tr = blkRefId.Database.TransactionManager.StartTransaction()) {
                BlockReference blkRef = tr.GetObject(blkRefId, OpenMode.ForRead) as BlockReference;
                AttributeCollection attCol = blkRef.AttributeCollection;
                foreach (ObjectId attId in attCol) {
                    AttributeReference attRef = tr.GetObject(attId, OpenMode.ForRead) as AttributeReference;
                    if (attRef.Tag == attName) {
                        attRef.UpgradeOpen();
                        attRef.TextString = temp;
                        attRef.DowngradeOpen();
                        has_set = true;
                        break;
                    }
                }
                tr.Commit();
            }
            return has_set;
        }
    }
}
