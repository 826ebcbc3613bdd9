/*
 * XML helpers built on XmlSerializer: an object to a string, an object to a file, and a file back
 * to a T. Writing uses the object's runtime type while reading uses T, so the two must match for a
 * round trip.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace FenneTro
{
    public static class Xml_Handler
    {
        public static string SerializeObjectToString<T>(this T toSerialize)
        {
            // A null toSerialize throws here, since GetType is called on it.
            XmlSerializer xmlSerializer = new XmlSerializer(toSerialize.GetType());
            using (TextWriter textWriter = new StringWriter())
            {
                xmlSerializer.Serialize(textWriter, toSerialize);
                return textWriter.ToString();
            }
        }

        public static T  DeserializeXMLFileToObject<T>(System.IO.FileInfo XmlFile)
        {
            T returnObject = default(T);

            if (!XmlFile.Exists)
            {
                // A missing file is reported as ArgumentNullException.
                throw new ArgumentNullException("File not exists");
            }

            try
            {
                using (StreamReader rd = new StreamReader(XmlFile.FullName))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    returnObject = (T)serializer.Deserialize(rd);
                }
            }
            catch
            {
                // Any error while reading or parsing is replaced by an ArgumentNullException, and
                // the original exception is not attached.
                throw new ArgumentNullException("XML file correupted, not able to deserialize.");
            }
            
            return returnObject;
        }

        //This function for helping user deliver generic Serialization needs
        public static void SerializeToFile<T>(this T toSerialize, System.IO.FileInfo file)
        {
            var xmlSerializer = new XmlSerializer(toSerialize.GetType());

            // StreamWriter overwrites an existing file, and the folder must already exist;
            // string_collection creates it before calling this.
            using (TextWriter textWriter = new StreamWriter(file.FullName))
            {
                xmlSerializer.Serialize(textWriter, toSerialize);
            }
        }
    }
}
