/*
 * String helpers: a short random identifier made from a GUID, renaming of names that clash with a
 * forbidden list, and joining of two string sequences.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneTro
{
    public class String_Handler
    {
        public static string get_guid_string()
        {
            Guid gid = Guid.NewGuid();
            // A GUID's 16 bytes encode to 24 Base64 characters ending in "=="; removing '=', '+'
            // and '/' leaves at most 22 letters and digits, so the length can vary.
            var ss = Convert.ToBase64String(gid.ToByteArray());
            ss = ss.Replace("=", "");
            ss = ss.Replace("+", "");
            ss = ss.Replace("/", "");
            return ss;
        }

        /// <summary>
        /// This function is used to fix illegal char. it adds postfix.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="illegals"></param>
        /// <returns></returns>
        public static List<string> fix_illegal_with_postfix(string[] data, string[] illegals = null)
        {
            var ret = new List<string>();
            if (data == null) return ret;
            // With no illegal list, the input comes back unchanged as a new list.
            if (illegals == null) return data.ToList();
            
            foreach (var s in data)
            {
                if (!illegals.Contains(s))
                {
                    ret.Add(s);
                    continue;
                }
                else
                {
                    int i = 0;
                    var s2 = string.Format("{0}_{1}", s, i);
                    // The suffix counts up until it clashes with neither the illegal list nor
                    // names already produced. For data ["a","a"] and illegals ["a"] this gives a_0
                    // then a_1. With illegals ["a","a_0"], "a" becomes a_1.
                    while (illegals.Contains(s2) || ret.Contains(s2))
                    {
                        s2 = string.Format("{0}_{1}", s, ++i);
                    }
                    ret.Add(s2);
                }
            }
            return ret;
        }




        /// <summary>
        /// Items of ls1 come first, then ls2, and duplicates are kept.
        /// </summary>
        public static List<string> combine_string_list(IEnumerable<string> ls1, IEnumerable<string> ls2)
        {
            var ret = new List<string>();
            // DoEach is lazy, so ToList enumerates it to run the adds.
            ls1.DoEach(x => ret.Add(x)).ToList();
            ls2.DoEach(x => ret.Add(x)).ToList();
            return ret;
        }

    }
}
