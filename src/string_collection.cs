/*
 * Holds a list of distinct strings and saves itself as XML, reporting success or failure through a
 * message instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneTro
{
    public class string_collection
    {
        public List<string> strings = new List<string>();

        public string_collection()
        {

        }
        public string_collection(string[] s)
        {
            // Duplicates are dropped and the first occurrence keeps its position; a null array
            // throws.
            foreach(var ss in s)
            {
                if (!strings.Contains(ss))
                {
                    strings.Add(ss);
                }
            }
        }

        public bool serialize_to_xml( System.IO.FileInfo f, out string msg)
        {
            try
            {
                // The folder is created first because SerializeToFile expects it to exist.
                if (!f.Directory.Exists)
                    f.Directory.Create();
            }
            catch
            {
                msg = "setting directory cannot be created";
                return false;
            };
            try
            {
                // The public strings field is what XmlSerializer writes for this object.
                Xml_Handler.SerializeToFile(this, f);
                msg = "Settings Saved Successfully.";
                return true;
            }
            catch (Exception ex)
            {
                msg = "Error : " + ex.Message;
                return false;
            }
        }

    }


}
