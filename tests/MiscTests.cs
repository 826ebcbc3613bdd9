/*
 * Tests the helpers that need no drawing: folder and file creation, input checks and JSON lists,
 * string fixes and lazy iteration, logging with a save to the desktop, and view model change
 * notices with list sorting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace FenneTro.Tests
{
    public class MiscTests
    {
        [Fact]
        public void Folders_and_files_are_made_and_cleared()
        {
            // A new Guid folder keeps runs apart; neither a nor b exists yet, so creating the file
            // is expected to make b as well.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "a");
            string file = Path.Combine(dir, "b", "c.txt");

            Assert.True(IO_Handler.try_create_a_directory(dir));
            Assert.True(Directory.Exists(dir));
            Assert.True(IO_Handler.try_create_a_file(file));
            File.WriteAllText(Path.Combine(dir, "top.txt"), "x");
            // Asking for a file that already exists still counts as success.
            Assert.True(IO_Handler.try_create_a_file(Path.Combine(dir, "top.txt")));

            // Emptying removes the files directly in dir but, as the next asserts show, leaves the
            // file inside subfolder b.
            Assert.True(IO_Handler.try_get_a_empty_directory(dir));
            Assert.Empty(Directory.GetFiles(dir));
            Assert.True(File.Exists(file));
            // The null character is not allowed in a path, so these calls are expected to return
            // false instead of throwing.
            Assert.False(IO_Handler.try_create_a_directory("bad\0path"));
            Assert.False(IO_Handler.try_create_a_file("bad\0path"));
            Assert.False(IO_Handler.try_clear_a_directory(Path.Combine(dir, "missing")));
        }

        [Fact]
        public void Input_is_checked_and_string_lists_go_to_json_and_back()
        {
            Assert.True(Input_Handler.validate_doubles("1", "-2"));
            Assert.False(Input_Handler.validate_doubles("1", "x"));
            Assert.True(Input_Handler.validate_alpha_numeric("Pump_2"));
            Assert.False(Input_Handler.validate_alpha_numeric("Pump 2"));
            Assert.False(Input_Handler.validate_alpha_numeric(""));

            string json = Input_Handler.serialize_string_list(new List<string> { "a", "b\"c" });
            Assert.Equal("[\"a\",\"b\\\"c\"]", json);
            Assert.Equal(new[] { "a", "b\"c" }, Input_Handler.deserialize_string_list(json));
        }

        [Fact]
        public void Strings_are_made_fixed_and_combined()
        {
            string guid = String_Handler.get_guid_string();
            // The expected value is 1 to 22 letters or digits, and two calls must differ.
            Assert.Matches("^[0-9A-Za-z]{1,22}$", guid);
            Assert.NotEqual(guid, String_Handler.get_guid_string());

            // Names in the second list are taken, so the first a skips a_0 and becomes a_1, the
            // repeat becomes a_2, and b is left alone.
            Assert.Equal(new[] { "a_1", "b", "a_2" }, String_Handler.fix_illegal_with_postfix(new[] { "a", "b", "a" }, new[] { "a", "a_0" }));
            Assert.Equal(new[] { "a" }, String_Handler.fix_illegal_with_postfix(new[] { "a" }));

            Assert.Equal(new[] { "a", "b", "b" }, String_Handler.combine_string_list(new[] { "a", "b" }, new[] { "b" }));
            int runs = 0;
            // DoEach is lazy: the action runs only as Assert.Equal enumerates the result, once per
            // element.
            var each = new[] { 1, 2 }.DoEach(x => runs++);
            Assert.Equal(0, runs);
            Assert.Equal(new[] { 1, 2 }, each);
            Assert.Equal(2, runs);
        }

        [Fact]
        public void Messages_are_logged_and_saved_to_the_desktop()
        {
            var logger = new Log_Handler(new[] { "first" });
            Assert.Equal("second", logger.log_msg("second"));
            var vm = new base_vm();
            // Only the message logged with true is expected in Message, while both go to the view
            // model's logger.
            vm.log_msg("shown", true);
            vm.log_msg("quiet");
            Assert.Equal("shown", vm.Message);
            logger.log_msgs(vm.logger);
            logger.log_msgs(new[] { "last" });

            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // The desktop folder may not exist for the test account, so it is created here and
            // removed afterwards only if this test made it.
            bool made = !Directory.Exists(desktop);
            Directory.CreateDirectory(desktop);
            string name = Guid.NewGuid() + ".log";
            string msg;
            try
            {
                Assert.True(logger.save_log_to_desktop(name, out msg));
                Assert.Equal(new[] { "first", "second", "shown", "quiet", "last" }, File.ReadAllLines(Path.Combine(desktop, name)));
            }
            finally
            {
                File.Delete(Path.Combine(desktop, name));
                if (made) Directory.Delete(desktop);
            }
            // The name points into a folder that does not exist, so saving fails and the message
            // reports it.
            Assert.False(logger.save_log_to_desktop(Path.Combine(Guid.NewGuid().ToString(), name), out msg));
            Assert.StartsWith("Saving Log Falied", msg);
        }

        private class Item : base_list_item
        {
            public Item(string full_name) : base(full_name)
            {
            }

            public override string Show_Name { get; set; }
        }

        [Fact]
        public void View_models_tell_of_their_changes()
        {
            var changed = new List<string>();
            var box = new basic_input_box_vm("10");
            var item = new Item("b");
            box.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            item.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            box.Saved_Value = "12";
            box.Progress = 50;
            box.IsSaveLog = true;
            box.log_msg("done", true);
            item.Is_Selected = true;
            item.Full_Name = "c";

            // Full_Name is set too but is absent from the list, so it is expected to raise no
            // notice.
            Assert.Equal(new[] { "Saved_Value", "Progress", "IsSaveLog", "Message", "Is_Selected" }, changed);
            var items = new List<base_list_item> { item, new Item("a"), new Item(null) };
            // The comparer is expected to order by Full_Name with null first.
            items.Sort(new base_list_item_compare());
            Assert.Equal(new[] { null, "a", "c" }, items.Select(i => i.Full_Name));
        }
    }
}
