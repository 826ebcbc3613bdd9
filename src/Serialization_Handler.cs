/*
 * Gathers name/value pairs from block references and writes them out as CSV. The pairs are
 * attributes, dynamic properties, block name and location, stored in block_reference_info records.
 * Each scan opens its own transaction on the given database and returns null for ids that are not
 * INSERT entities. scan_database_for_block_info runs the attribute and dynamic-property scans for
 * every block reference in model space and appends a Name entry. write_csv flattens the resulting
 * collection into a table with one column per distinct name. Serializable_Tuple is a pair with
 * public settable properties that converts implicitly to and from Tuple.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using CsvHelper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;

namespace FenneTro
{
    public static class Serialization_Handler{
        public static block_reference_info scan_block_dynamic_properties(Database db, ObjectId id)
        {
            var ret = new block_reference_info();

            // INSERT is the DXF name of block references; callers must handle the null returned
            // for any other entity.
            if (id.ObjectClass.DxfName != "INSERT") return null;

            using (var trans = db.TransactionManager.StartTransaction())
            {
                var bref = trans.GetObject(id, OpenMode.ForRead) as BlockReference;

                if(bref != null)
                {
                    if (bref.IsDynamicBlock)
                    {
                        var prop_list = bref.DynamicBlockReferencePropertyCollection;

                        foreach (DynamicBlockReferenceProperty prop in prop_list)
                        {
                            // The implicit conversion from Tuple builds the Serializable_Tuple;
                            // each value is stored as its ToString text.
                            Serializable_Tuple<string, string> att =  new Tuple<string, string>(prop.PropertyName, prop.Value.ToString());
                            ret.add(att);
                        }
                    }
                }
                // Nothing is modified, so committing just ends the read.
                trans.Commit();
            }
            return ret;
        }

        public static block_reference_info scan_block_attributes(Database db, ObjectId id)
        {
            var ret = new block_reference_info();

            if (id.ObjectClass.DxfName != "INSERT") return null;


            using (var trans = db.TransactionManager.StartTransaction())
            {

                var bref = trans.GetObject(id, OpenMode.ForRead) as BlockReference;

                if(bref != null)
                {
                    var attcol = bref.AttributeCollection;

                    foreach(ObjectId attId in attcol)
                    {
                        // Each attribute is opened through its own id inside the same transaction.
                        var attr = trans.GetObject(attId, OpenMode.ForRead) as AttributeReference;
                        Serializable_Tuple<string, string> att = new Tuple<string, string>(attr.Tag, attr.TextString);
                        ret.add(att);
                    }



                }
                trans.Commit();
            }

            return ret;
        }

        public static block_reference_info scan_block_properties(Database db, ObjectId id)
        {
            var ret = new block_reference_info();

            if (id.ObjectClass.DxfName != "INSERT") return null;

            using (var trans = db.TransactionManager.StartTransaction())
            {
                var bref = trans.GetObject(id, OpenMode.ForRead) as BlockReference;

                if (bref != null)
                {
                    Serializable_Tuple<string, string> att = new Tuple<string, string>("BlockName", bref.Name);
                    ret.add(att);

                    // Called while this transaction is still open.
                    Serializable_Tuple<string, string> att1 = new Tuple<string, string>("BlockLocation", Block_Handler.GetBlockPositionQuotedString(id));
                    ret.add(att1);
                }
                trans.Commit();
            }
            return ret;
        }

        public static block_reference_info_collection scan_database_for_block_info(Database db)
        {
            var infos = new block_reference_info_collection();

            using (var trans = db.TransactionManager.StartTransaction())
            {
                var btab = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                // Only model space is scanned; entities in paper space layouts are not included.
                var modelspace = trans.GetObject(btab[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;

                foreach (var id in modelspace)
                {
                    // Non-block entities are skipped here, so the nested scans below never return
                    // null.
                    if (id.ObjectClass.DxfName != "INSERT") continue;
                    // These scans start their own transactions while this one is open, so they
                    // nest inside it.
                    var atts =scan_block_attributes(db, id);
                    var dyns = scan_block_dynamic_properties(db, id);
                    // Dynamic properties go after attributes, so when a name appears in both,
                    // convert_to_dictionary keeps the attribute's value.
                    atts.bring_in(dyns);

                    Serializable_Tuple<string, string> att = new Tuple<string, string>("Name", Block_Handler.GetBlockName(id));
                    // Name is appended last, so an attribute or dynamic property already called
                    // Name takes precedence in the dictionary.
                    atts.tuple_list.Add(att);


                    infos.add(atts);
                }
                trans.Commit();
            }

            return infos;
        }

        public static Dictionary<string, string> convert_to_dictionary(this block_reference_info info)
        {
            var ret = new Dictionary<string, string>();
            foreach (var item in info.tuple_list)
            {
                // Only the first value for a name is kept, e.g. ("A","1") then ("A","2") gives A =
                // 1.
                if (!ret.ContainsKey(item.Item1))
                {
                    ret.Add(item.Item1, item.Item2);
                }
            }
            return ret;
        }

        /// <summary>
        /// Writes a header row of every name in the infos, in the order first seen, then one row
        /// per info with its dictionary value for each name, empty where it has none.
        /// </summary>
        public static void write_csv(this block_reference_info_collection infos, string path)
        {
            // Headers are gathered from all infos first so every row can share one column layout.
            var headers = new List<string>();
            foreach (var info in infos.info_list)
            {
                foreach (var item in info.tuple_list)
                {
                    if (!headers.Contains(item.Item1)) headers.Add(item.Item1);
                }
            }

            // StreamWriter overwrites an existing file at path; the invariant culture keeps
            // formatting independent of the machine's locale.
            using (var fw = new StreamWriter(path))
            using (var csv = new CsvWriter(fw, CultureInfo.InvariantCulture))
            {
                foreach (var header in headers) csv.WriteField(header);
                csv.NextRecord();
                foreach (var info in infos.info_list)
                {
                    var dict = info.convert_to_dictionary();
                    foreach (var header in headers)
                    {
                        string value;
                        // Missing names become empty fields, so every row has as many fields as
                        // the header.
                        csv.WriteField(dict.TryGetValue(header, out value) ? value : "");
                    }
                    csv.NextRecord();
                }
            }
        }





    }

    /// <summary>
    /// A two-value pair with public get/set properties, convertible to and from Tuple in both
    /// directions.
    /// </summary>
    public class Serializable_Tuple<T1,T2>
    {
        public T1 Item1 {get;set;}
        public T2 Item2 { get; set; }

        public static implicit operator Serializable_Tuple<T1, T2>(Tuple<T1,T2> t)
        {
            var ret = new Serializable_Tuple<T1, T2>();
            ret.Item1 = t.Item1;
            ret.Item2 = t.Item2;
            return ret;
        }
        public static implicit operator Tuple<T1, T2>(Serializable_Tuple<T1,T2> t)
        {
            return Tuple.Create(t.Item1, t.Item2);
        }
    }

    /// <summary>
    /// An ordered list of name/value pairs for one block reference; duplicate names are allowed
    /// here.
    /// </summary>
    public class block_reference_info
    {
        public List<Serializable_Tuple<string, string>> tuple_list;

        public block_reference_info()
        {
            tuple_list = new List<Serializable_Tuple<string, string>>();
        }

        public void add(Serializable_Tuple<string,string> att)
        {
            // The round trip through Tuple means the list stores a new Serializable_Tuple, not the
            // caller's instance.
            Tuple<string,string>  ss = att;
            tuple_list.Add(ss);
        }

        /// <summary>
        /// Copies every pair of info onto the end of this list; info must not be null.
        /// </summary>
        public void bring_in(block_reference_info info)
        {
            foreach(var att in info.tuple_list)
            {
                add(att);
            }
        }
    }

    /// <summary>
    /// Holds one block_reference_info per scanned block reference, in scan order.
    /// </summary>
    public class block_reference_info_collection
    {
        public List<block_reference_info> info_list;
        public block_reference_info_collection()
        {
            info_list = new List<block_reference_info>();
        }

        public void add(block_reference_info info)
        {
            info_list.Add(info);
        }


    }

}
