/*
 * These facts scan block data from the drawing into name and value lists, then write it to CSV and
 * read it back by header. They also round-trip objects through XML files. Each file lives in a
 * fresh GUID-named folder under the temp path, so facts never see each other's files. The asserts
 * fix column order, trimming, quoting, and what a missing or broken file gives.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

namespace FenneTro.Tests
{
    public class DataTests : Drawing
    {
        /// <summary>
        /// Only the folder is created; the returned path inside it does not exist yet.
        /// </summary>
        private static string TempFile(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        [Fact]
        public void Block_data_is_scanned_and_written_as_csv()
        {
            ObjectId brf = Insert(NewBlock("MARKER", "NO", "SIZE"), 1, 2);
            Attribute_Handler.set_attribute(brf, "NO", "7");
            ObjectId line = AddToModelSpace(NewLine(0, 0, 1, 0));

            var atts = Serialization_Handler.scan_block_attributes(db, brf).convert_to_dictionary();
            Assert.Equal("7", atts["NO"]);
            var props = Serialization_Handler.scan_block_properties(db, brf).convert_to_dictionary();
            // Properties hold the block name and the quoted, rounded insertion point.
            Assert.Equal("MARKER", props["BlockName"]);
            Assert.Equal("\"1,2,0\"", props["BlockLocation"]);
            // A non-reference gives null rather than an empty list.
            Assert.Null(Serialization_Handler.scan_block_attributes(db, line));
            ((LayerTableRecord)Open<LayerTable>(db.LayerTableId)["TELROLOR_BLK_ATT_NO"].GetObject(OpenMode.ForWrite)).IsLocked = true;
            // A locked attribute layer does not stop the attribute values from being read.
            Assert.Equal("7", Serialization_Handler.scan_block_attributes(db, brf).convert_to_dictionary()["NO"]);

            string path = TempFile("blocks.csv");
            Serialization_Handler.scan_database_for_block_info(db).write_csv(path);

            var row = Csv_Handler.build_dictionary_on_header(path).Single();
            // Each reference becomes a row whose columns are its attribute tags followed by Name.
            // The unset SIZE is written as an empty field.
            Assert.Equal(new[] { "NO", "SIZE", "Name" }, row.Keys);
            Assert.Equal(new[] { "7", "", "MARKER" }, row.Values);
        }

        [Fact]
        public void Csv_columns_are_every_name_in_the_order_first_seen()
        {
            var infos = new block_reference_info_collection();
            var first = new block_reference_info();
            first.add(Tuple.Create("A", "1"));
            first.add(Tuple.Create("B", "2, with comma"));
            // A name repeated within one record keeps its first value, so A stays "1" and
            // "repeated" is not written.
            first.add(Tuple.Create("A", "repeated"));
            var second = new block_reference_info();
            second.add(Tuple.Create("C", "3"));
            infos.add(first);
            infos.add(second);
            string path = TempFile("infos.csv");

            infos.write_csv(path);

            Assert.Equal(new[] { "A", "B", "C" }, Csv_Handler.get_headers(path));
            var rows = Csv_Handler.build_dictionary_on_header(path);
            // Columns are the union of names in first-seen order, and a record without a column
            // gets an empty field. The value containing a comma comes back whole.
            Assert.Equal(new[] { "1", "2, with comma", "" }, rows[0].Values);
            Assert.Equal(new[] { "", "", "3" }, rows[1].Values);
        }

        [Fact]
        public void Csv_rows_are_read_by_header_and_trimmed()
        {
            string path = TempFile("read.csv");
            File.WriteAllText(path, "Tag , Value\n NO , 7 \nSIZE,\"1,5\"\n");

            // Headers come back untrimmed, yet rows are keyed by trimmed names with trimmed
            // values, so " 7 " reads as "7". The quoted "1,5" stays one field.
            Assert.Equal(new[] { "Tag ", " Value" }, Csv_Handler.get_headers(path));
            var rows = Csv_Handler.build_dictionary_on_header(path);
            Assert.Equal("7", rows[0]["Value"]);
            Assert.Equal("1,5", rows[1]["Value"]);
        }

        [Fact]
        public void A_missing_csv_file_gives_no_headers_and_no_rows()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");

            // A missing file gives null headers but an empty row list.
            Assert.Null(Csv_Handler.get_headers(path));
            Assert.Empty(Csv_Handler.build_dictionary_on_header(path));
        }

        [Fact]
        public void Objects_are_written_to_and_read_from_xml()
        {
            var strings = new string_collection(new[] { "b", "a", "b" });
            // Duplicates are dropped and first-seen order is kept, so "b","a","b" becomes "b","a".
            Assert.Equal(new[] { "b", "a" }, strings.strings);
            Assert.Contains("<string>a</string>", strings.SerializeObjectToString());

            // TempFile creates only the parent folder, so the folder named dir does not exist yet.
            // serialize_to_xml must create it to return true.
            var file = new FileInfo(Path.Combine(TempFile("dir"), "settings.xml"));
            string msg;
            Assert.True(strings.serialize_to_xml(file, out msg));
            Assert.Equal(new[] { "b", "a" }, Xml_Handler.DeserializeXMLFileToObject<string_collection>(file).strings);

            var info = new block_reference_info();
            info.add(Tuple.Create("NO", "7"));
            var other = new FileInfo(TempFile("info.xml"));
            info.SerializeToFile(other);
            Assert.Equal("7", Xml_Handler.DeserializeXMLFileToObject<block_reference_info>(other).convert_to_dictionary()["NO"]);
        }

        [Fact]
        public void A_missing_or_broken_xml_file_throws()
        {
            var file = new FileInfo(TempFile("broken.xml"));
            // Both a missing file and truncated XML surface as ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => Xml_Handler.DeserializeXMLFileToObject<string_collection>(file));
            File.WriteAllText(file.FullName, "<string_collection><strings>");
            Assert.Throws<ArgumentNullException>(() => Xml_Handler.DeserializeXMLFileToObject<string_collection>(file));
        }
    }
}
