/*
 * String checks, and a JSON round-trip for string lists using Newtonsoft.Json.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace FenneTro
{
    public class Input_Handler
    {
        /// <summary>
        /// Stops at the first value that fails: ("1.5", "abc") returns false on "abc". An empty
        /// argument list returns true. Parsing follows the current culture.
        /// </summary>
        public static bool validate_doubles(params string[] list)
        {
            for (int i = 0; i < list.Length; i++)
            {
                double temp;
                if (!double.TryParse(list[i], out temp))
                {
                    return false;
                }

            }
            return true;
        }

        public static string serialize_string_list(List<string> strlst)
        {
            return JsonConvert.SerializeObject(strlst);

        }

        public static List<string> deserialize_string_list(string str )
        {
            // The JSON text "null" deserializes to a null list, not an empty one.
            return JsonConvert.DeserializeObject<List<string>>(str);
            
        }

        

        /// <summary>
        /// Accepts only letters, digits and underscore; the "+" makes an empty string fail.
        /// </summary>
        public static bool validate_alpha_numeric(string name)
        {
            Regex reg = new Regex("^[0-9a-zA-Z_]+$");
            return reg.IsMatch(name);
        }

    }
}
