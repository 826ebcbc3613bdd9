/*
 * Covers creating, reading, assigning, colouring and unlocking layers, the refusal of bad names,
 * and the purging of unused layers and blocks. Layer reopens a layer record by name for the
 * assertions.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

namespace FenneTro.Tests
{
    public class LayerTests : Drawing
    {
        private LayerTableRecord Layer(string name)
        {
            return Open<LayerTableRecord>(Open<LayerTable>(db.LayerTableId)[name]);
        }

        [Fact]
        public void Layers_are_made_set_painted_and_unlocked()
        {
            ObjectId line = AddToModelSpace(NewLine(0, 0, 1, 0));
            var text = new AttributeDefinition();
            AddToModelSpace(text);

            // get_layer is expected to create PIPES and return its name, since later steps colour
            // and lock that record.
            Assert.Equal("PIPES", LayerHandler.get_layer(db, "PIPES"));
            Assert.True(LayerHandler.set_layer(line, "PIPES"));
            Assert.Equal("PIPES", LayerHandler.get_layer(db, line));
            var side = new Database(true, true);
            var sideSpace = (BlockTableRecord)((BlockTable)side.BlockTableId.GetObject(OpenMode.ForRead))[BlockTableRecord.ModelSpace].GetObject(OpenMode.ForWrite);
            // The entity lives in a second database, so its layer is expected to be read from the
            // database passed in, not from the working one.
            Assert.Equal("SIDE", LayerHandler.get_layer(side, sideSpace.AppendEntity(new Line { Layer = "SIDE" })));
            // Setting the layer through the entity object creates PUMPS, which the painting step
            // later finds.
            Assert.True(LayerHandler.set_layer(text, "PUMPS"));
            Assert.Equal("PUMPS", text.Layer);

            LayerHandler.paint_all_layer(db, new Regex("^P"), Color.FromColorIndex(ColorMethod.ByAci, 1));
            Assert.Equal(1, Layer("PIPES").Color.ColorIndex);
            Assert.Equal(1, Layer("PUMPS").Color.ColorIndex);
            // Layer 0 does not match ^P and keeps its default index 7.
            Assert.Equal(7, Layer("0").Color.ColorIndex);

            Layer("PIPES").IsLocked = true;
            LayerHandler.unlock_all_layer(db);
            Assert.False(Layer("PIPES").IsLocked);
        }

        [Fact]
        public void A_layer_name_that_is_not_valid_is_refused()
        {
            ObjectId line = AddToModelSpace(NewLine(0, 0, 1, 0));

            Assert.False(LayerHandler.set_layer(line, "A*B"));
            Assert.False(LayerHandler.set_layer(Open<Entity>(line), "A|B"));
            // A line that is in no database is refused too.
            Assert.False(LayerHandler.set_layer(new Line(), "C"));
            Assert.Equal("0", Open<Entity>(line).Layer);
            // Only layer 0 remains, so no refused call created a layer.
            Assert.Equal(new[] { "0" }, Open<LayerTable>(db.LayerTableId).Cast<ObjectId>().Select(id => Open<LayerTableRecord>(id).Name));
        }

        [Fact]
        public void Purge_removes_what_nothing_uses()
        {
            LayerHandler.get_layer(db, "OLD");
            LayerHandler.set_layer(AddToModelSpace(NewLine(0, 0, 1, 0)), "USED");
            Insert(NewBlock("MARKER"), 0, 0);
            NewBlock("SPARE");

            // OLD and SPARE are unused and go; USED holds the line and MARKER is inserted, so both
            // stay, and a second purge finds nothing.
            Assert.Equal(2, Database_Handler.PurgeAll(db));

            Assert.False(Open<LayerTable>(db.LayerTableId).Has("OLD"));
            Assert.False(Open<BlockTable>(db.BlockTableId).Has("SPARE"));
            Assert.True(Open<LayerTable>(db.LayerTableId).Has("USED"));
            Assert.True(Open<BlockTable>(db.BlockTableId).Has("MARKER"));
            Assert.Equal(0, Database_Handler.PurgeAll(db));
        }

        [Fact]
        public void A_layer_used_only_by_a_purged_block_goes_in_a_later_pass()
        {
            Block_Handler.CreateBlockTableRecord("SPARE", new Entity[] { new Line { Layer = LayerHandler.get_layer(db, "SPARE_LAYER") } }, new[] { "NO" });

            // SPARE_LAYER stays in use while the SPARE definition holds its line, so it can go
            // only after the block is purged; the count covers every pass.
            Assert.Equal(3, Database_Handler.PurgeAll(db));

            Assert.False(Open<BlockTable>(db.BlockTableId).Has("SPARE"));
            Assert.Equal(new[] { "0" }, Open<LayerTable>(db.LayerTableId).Cast<ObjectId>().Select(id => Open<LayerTableRecord>(id).Name));
        }
    }
}
