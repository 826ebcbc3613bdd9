/*
 * These xUnit facts exercise the block, attribute, matrix and dynamic-property handlers against
 * the in-memory drawing that the Drawing base class holds. Each fact builds block records and
 * references through the base helpers, calls one or more handler methods, and then reads the
 * tables back. The asserts check record and layer contents, attribute values by tag, and points
 * pushed through the matrices the handlers return. The asserts also pin edge cases: what a missing
 * file, a missing tag, a non-reference id or an empty model space gives.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace FenneTro.Tests
{
    public class BlockTests : Drawing
    {
        [Fact]
        public void CreateBlockTableRecord_defines_the_entities_and_a_layer_for_each_tag()
        {
            ObjectId id = NewBlock("MARKER", "NO");

            var bt = Open<BlockTable>(db.BlockTableId);
            Assert.Equal(id, bt["MARKER"]);
            // Entities are read in record order, so the casts below expect the line first and the
            // attribute definition second.
            var ents = Open<BlockTableRecord>(id).Cast<ObjectId>().Select(Open<Entity>).ToList();
            Assert.IsType<Line>(ents[0]);
            var def = Assert.IsType<AttributeDefinition>(ents[1]);
            Assert.Equal("NO", def.Tag);
            // The definition's layer is a fixed prefix plus the tag, and that layer must also
            // exist in the layer table.
            Assert.Equal("TELROLOR_BLK_ATT_NO", def.Layer);
            Assert.True(Open<LayerTable>(db.LayerTableId).Has("TELROLOR_BLK_ATT_NO"));
        }

        [Fact]
        public void An_existing_block_name_is_reused_as_it_is()
        {
            ObjectId id = NewBlock("MARKER", "NO");
            // The name lookup ignores case, so "marker" returns the first record and its new tag
            // is not applied, because the record still holds only its two entities.
            Assert.Equal(id, NewBlock("marker", "OTHER"));
            Assert.Equal(2, Open<BlockTableRecord>(id).Cast<ObjectId>().Count());

            var file = new FileInfo(Path.Combine(Path.GetTempPath(), "MARKER.dwg"));
            // The empty file is never parsed here: both calls below resolve to the MARKER record
            // already in the table because the file is named after it.
            File.WriteAllText(file.FullName, "");
            ObjectId brf = Block_Handler.InsertBlock(file, db, Matrix3d.Identity);
            Assert.Equal(id, Open<BlockReference>(brf).BlockTableRecord);
            Assert.Equal(id, Block_Handler.LoadBlockDefinition(file));
        }

        [Fact]
        public void InsertBlockReference_places_a_reference_with_its_attributes()
        {
            ObjectId block = NewBlock("MARKER", "NO");

            ObjectId brf = Insert(block, 5, 0);
            Assert.Equal(new Point3d(5, 0, 0), Block_Handler.GetBlockPosition(brf));
            // A tag whose value was never set reads as an empty string, not null.
            Assert.Equal("", Block_Handler.GetAttribute(brf, "NO"));

            // With point (10,0,0) and vector (0,1,0), the block's x axis (1,0,0) is turned a
            // quarter turn onto (0,1,0) and moved by (10,0,0), giving (10,1,0).
            var pts = new[] { Tuple.Create(new Point3d(10, 0, 0), new Vector3d(0, 1, 0)) };
            ObjectId placed = Block_Handler.Insert_MS_Blk_Instances(pts, block).Single();
            var br = Open<BlockReference>(placed);
            Assert.Equal(new Point3d(10, 1, 0), new Point3d(1, 0, 0).TransformBy(br.BlockTransform));
            var att = Open<AttributeReference>(br.AttributeCollection.Cast<ObjectId>().Single());
            Assert.Equal(new Point3d(10, 0, 0), att.Position);
            // Model space now holds two references: the one from Insert and the one just placed.
            Assert.Equal(2, Block_Handler.Get_MS_Blk_Refs().Length);

            // A reference built directly has no attribute references, and SyncAttributeReferences
            // creates them from the definition with empty values.
            ObjectId bare = AddToModelSpace(new BlockReference(new Point3d(), block));
            Block_Handler.SyncAttributeReferences(bare);
            Assert.Equal("", Block_Handler.GetAttribute(bare, "NO"));
        }

        [Fact]
        public void A_drawing_file_is_inserted_as_a_block_named_after_it()
        {
            var file = new FileInfo(Path.Combine(Path.GetTempPath(), "PUMP.dwg"));
            File.WriteAllText(file.FullName, "");

            // The block is named after the file without its extension, and a displacement of
            // (1,2,0) becomes the insertion point.
            ObjectId brf = Block_Handler.InsertBlock(file, db, Matrix3d.Displacement(new Vector3d(1, 2, 0)));
            Assert.Equal("PUMP", Block_Handler.GetBlockName(brf));
            Assert.Equal(new Point3d(1, 2, 0), Block_Handler.GetBlockPosition(brf));
            var pts = new[] { Tuple.Create(new Point3d(3, 0, 0), new Vector3d(1, 0, 0)) };
            Assert.Equal("PUMP", Block_Handler.GetBlockName(Block_Handler.Insert_MS_Blk_Instances(pts, file.FullName)[0]));
            // Loading the same file again returns the PUMP record already in the table rather than
            // adding a copy.
            Assert.Equal(Open<BlockTable>(db.BlockTableId)["PUMP"], Block_Handler.LoadBlockDefinition(file));
        }

        [Fact]
        public void A_missing_drawing_file_gives_a_null_id()
        {
            var file = new FileInfo(Path.Combine(Path.GetTempPath(), "NO_SUCH_FILE.dwg"));
            var pts = new[] { Tuple.Create(new Point3d(), new Vector3d(1, 0, 0)) };

            // A missing file gives ObjectId.Null, and the list form returns one Null per point. No
            // record named after the file is left behind.
            Assert.Equal(ObjectId.Null, Block_Handler.LoadBlockDefinition(file));
            Assert.Equal(ObjectId.Null, Block_Handler.Insert_MS_Blk_Instances(pts, file.FullName).Single());
            Assert.False(Open<BlockTable>(db.BlockTableId).Has("NO_SUCH_FILE"));
        }

        [Fact]
        public void Attribute_values_are_set_and_read_by_tag_and_by_pattern()
        {
            ObjectId block = NewBlock("MARKER", "NO", "NAME_A", "NAME_B");
            ObjectId brf = Insert(block, 0, 0);
            ObjectId other = Insert(block, 1, 0);

            Attribute_Handler.set_attribute(brf, "NO", "7");
            // The pattern sets every matching tag, so NAME_A and NAME_B both become "x" before
            // NAME_B is overwritten with "y".
            Attribute_Handler.set_attribute(brf, new System.Text.RegularExpressions.Regex("^NAME_"), "x");
            Assert.True(Attribute_Handler.try_set_attribute(brf, "NAME_B", "y"));
            // Setting by tag is case-sensitive here, so "no" fails even though NO exists.
            Assert.False(Attribute_Handler.try_set_attribute(brf, "no", "8"));

            string value;
            Assert.True(Attribute_Handler.try_get_attribute(brf, "NO", out value));
            Assert.Equal("7", value);
            // A block table record id is not a reference, so reading an attribute from it fails.
            Assert.False(Attribute_Handler.try_get_attribute(block, "NO", out value));
            Assert.Equal("x", Block_Handler.GetAttribute(brf, "NAME_A"));
            // An absent tag gives null, which tells it apart from an existing empty value.
            Assert.Null(Block_Handler.GetAttribute(brf, "MISSING"));

            // Values are copied by tag from the first reference to the second, so other gets
            // NAME_B = "y".
            Block_Handler.CopyAttributeValue(brf, other);
            Assert.Equal("y", Block_Handler.GetAttribute(other, "NAME_B"));
        }

        [Fact]
        public void Attribute_tags_follow_their_definition()
        {
            ObjectId block = NewBlock("MARKER", "NO");
            ObjectId brf = Insert(block, 0, 0);
            ObjectId other = Insert(block, 1, 0);

            // Adding a tag through one reference also adds the definition to the record. The
            // sibling reference lacks it until it is synced.
            Block_Handler.addAttributeFromBlockRef(brf, "SIZE");
            Assert.Equal("", Block_Handler.GetAttribute(brf, "SIZE"));
            Assert.Null(Block_Handler.GetAttribute(other, "SIZE"));
            Block_Handler.SyncAttributeReference(other);
            Assert.Equal("", Block_Handler.GetAttribute(other, "SIZE"));

            Block_Handler.delAttributeFromBlockRef(brf, "SIZE");
            Assert.Null(Block_Handler.GetAttribute(brf, "SIZE"));
            Assert.Equal("", Block_Handler.GetAttribute(brf, "NO"));
        }

        [Fact]
        public void A_tag_added_twice_is_refused_and_a_deleted_tag_leaves_the_references()
        {
            ObjectId block = NewBlock("MARKER", "NO");
            ObjectId brf = Insert(block, 0, 0);
            Attribute_Handler.set_attribute(brf, "NO", "7");

            // The new tag is trimmed and compared without case, so " no " clashes with NO. Only
            // the message is written, and the existing attribute and its value stay.
            string said = Typing("", () => Block_Handler.addAttributeFromBlockRef(brf, " no "));
            Assert.Contains("tag is existed in block rec", said);
            Assert.Single(Open<BlockReference>(brf).AttributeCollection.Cast<ObjectId>());
            Assert.Equal("7", Block_Handler.GetAttribute(brf, "NO"));

            // The definition is found without regard to case. The reference's collection is
            // checked only after syncing, which drops attributes whose definition is gone.
            Block_Handler.delAttributeFromBlockRec(block, "No");
            Assert.False(Open<BlockTableRecord>(block).HasAttributeDefinitions);
            Block_Handler.SyncAttributeReference(brf);
            Assert.Empty(Open<BlockReference>(brf).AttributeCollection);
        }

        [Fact]
        public void Facts_of_a_reference_are_read_and_it_is_erased()
        {
            ObjectId brf = Insert(NewBlock("MARKER"), 1.25, 2.75);
            ObjectId line = AddToModelSpace(NewLine(0, 0, 1, 1));

            Assert.Equal("MARKER", Block_Handler.GetBlockName(brf));
            // Coordinates are rounded before quoting: 1.25 gives 1 and 2.75 gives 3. A
            // non-reference gives an empty string.
            Assert.Equal("\"1,3,0\"", Block_Handler.GetBlockPositionQuotedString(brf));
            Assert.Equal("", Block_Handler.GetBlockPositionQuotedString(line));
            // The unit x point lands at (1,0,0) plus the insertion point (1.25,2.75,0), which is
            // (2.25,2.75,0).
            Assert.Equal(new Point3d(2.25, 2.75, 0), new Point3d(1, 0, 0).TransformBy(Block_Handler.GetTransformationMatrix(brf)));
            Matrix3d mat;
            Assert.True(Matrix_Handler.TryGetTransMat(brf, out mat));
            Assert.Equal(new Point3d(1.25, 2.75, 0), Point3d.Origin.TransformBy(mat));
            // A line has no block transform, so TryGetTransMat reports false.
            Assert.False(Matrix_Handler.TryGetTransMat(line, out mat));

            Block_Handler.EraseBlockReference(brf);
            Assert.True(brf.IsErased);
            // With no reference left in model space, the result is null rather than an empty
            // array; the line does not count.
            Assert.Null(Block_Handler.Get_MS_Blk_Refs());
        }

        [Fact]
        public void A_dynamic_reference_gives_its_defining_name_and_properties()
        {
            ObjectId definition = NewBlock("VALVE");
            // An anonymous record is given a dynamic definition, and the name reported is the
            // definition's, VALVE, not *U1.
            ObjectId brf = Insert(NewBlock("*U1"), 0, 0);
            var br = Open<BlockReference>(brf);
            br.DynamicBlockTableRecord = definition;
            br.DynamicBlockReferencePropertyCollection.Add(new DynamicBlockReferenceProperty("Width", 2.5));

            Assert.Equal("VALVE", Block_Handler.GetBlockName(brf));
            var props = Serialization_Handler.scan_block_dynamic_properties(db, brf).convert_to_dictionary();
            // The double 2.5 is reported as the string "2.5".
            Assert.Equal("2.5", props["Width"]);
            // A reference to a plain record has no dynamic properties, so the list is empty rather
            // than null.
            Assert.Empty(Serialization_Handler.scan_block_dynamic_properties(db, Insert(definition, 0, 0)).tuple_list);
        }

        [Fact]
        public void Block_units_are_synced_and_scales_kept()
        {
            ObjectId block = NewBlock("MARKER");
            ObjectId brf = Insert(block, 0, 0);
            Open<BlockReference>(brf).ScaleFactors = new Scale3d(2, 2, 2);
            UnitsValue units;
            // A new record reports Undefined units through its reference. For a record id the call
            // fails and leaves Millimeters in the out value.
            Assert.True(Block_Handler.try_get_block_units(brf, out units));
            Assert.Equal(UnitsValue.Undefined, units);
            Assert.False(Block_Handler.try_get_block_units(block, out units));
            Assert.Equal(UnitsValue.Millimeters, units);

            Block_Handler.sync_blockref_units(brf, UnitsValue.Inches);
            Assert.Equal(UnitsValue.Inches, Open<BlockTableRecord>(block).Units);
            // The model-space form applies the units to the record of each reference there. The
            // reference's scale stays 2, so a change of units does not rescale it.
            Block_Handler.sync_ms_blockref_units(db, UnitsValue.Meters);
            Assert.Equal(UnitsValue.Meters, Open<BlockTableRecord>(block).Units);
            Assert.Equal(2, Open<BlockReference>(brf).ScaleFactors.X, 9);
        }

        [Fact]
        public void Nested_references_are_flattened()
        {
            ObjectId inner = NewBlock("INNER");
            ObjectId mid = NewBlock("MID");
            AddTo("MID", new BlockReference(new Point3d(10, 0, 0), inner));
            ObjectId outer = NewBlock("OUTER");
            AddTo("OUTER", new BlockReference(new Point3d(0, 5, 0), mid));

            // OUTER holds a reference to MID at (0,5,0), and MID holds one to INNER at (10,0,0).
            Block_Handler.explode_nest_block_reference(outer);

            var lines = Open<BlockTableRecord>(outer).Cast<ObjectId>().Select(Open<Entity>).ToList();
            Assert.All(lines, e => Assert.IsType<Line>(e));
            // The asserts expect each record's own line to start at its origin. OUTER's line stays
            // at (0,0), MID's moves by (0,5), and INNER's moves by (10,0) then (0,5) to (10,5).
            Assert.Equal(new[] { 0.0, 0, 10 }, lines.Select(e => ((Line)e).StartPoint.X));
            Assert.Equal(new[] { 0.0, 5, 5 }, lines.Select(e => ((Line)e).StartPoint.Y));
        }

        [Fact]
        public void A_unique_block_name_is_not_in_the_table()
        {
            string name = Block_Handler.get_unique_block_name(db);
            Assert.NotEmpty(name);
            Assert.False(Open<BlockTable>(db.BlockTableId).Has(name));
            // Two calls differ even though nothing was added to the table between them.
            Assert.NotEqual(name, Block_Handler.get_unique_block_name(db));
        }
    }
}
