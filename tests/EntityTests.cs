/*
 * Exercises the entity, block, attribute and prompt helpers against the fresh drawing. Selection
 * helpers are judged by the count message they write, and prompt helpers by what they return once
 * the typed answers are consumed, including answers that are rejected or run out.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace FenneTro.Tests
{
    public class EntityTests : Drawing
    {
        [Fact]
        public void Block_references_are_found_and_selected_by_name_attribute_and_handle()
        {
            var handler = new Entity_Handler();
            // On an empty drawing both searches are expected to report zero rather than fail.
            Assert.Equal("0 Entity Selected.", Typing("", () => handler.HighlightBlockByName("ark")));
            Assert.Equal("0 Entity Selected.", Typing("", () => handler.HighlightBlockByATT("NO", "A1")));
            ObjectId marker = NewBlock("MARKER", "NO");
            ObjectId first = Insert(marker, 0, 0);
            Insert(marker, 1, 0);
            // This PUMP reference goes inside the MARKER definition, not model space, so only the
            // two MARKER inserts and the VALVE insert make up the three model space references.
            AddTo("MARKER", new BlockReference(new Point3d(), NewBlock("PUMP")));
            Insert(NewBlock("VALVE"), 2, 0);
            Attribute_Handler.set_attribute(first, "NO", "a1 ");

            Assert.Equal(3, Block_Handler.Get_MS_Blk_Refs().Length);
            // The leading space and lower case still match both MARKER references, so the name is
            // expected to be trimmed and found case-insensitively as part of the block name; VALVE
            // does not contain it.
            Assert.Equal("2 Entity Selected.", Typing("", () => handler.HighlightBlockByName(" ark")));
            // The stored "a1 " and the searched " A1" differ only in spaces and case, yet one
            // reference is expected.
            Assert.Equal("1 Entity Selected.", Typing("", () => handler.HighlightBlockByATT("NO", " A1")));
            string handle = Open<Entity>(first).Handle.ToString();
            Assert.Equal("1 Entity Selected.", Typing("", () => handler.HighlightBlockByHandle(handle)));
        }

        [Fact]
        public void Entities_are_highlighted_and_moved()
        {
            ObjectId line = AddToModelSpace(NewLine(0, 0, 1, 0));
            var handler = new Entity_Handler();
            // A null id in the array is expected to be passed over without an error.
            handler.HightlightEntity(new[] { ObjectId.Null, line });
            handler.UnhighlightEntity(new[] { line });

            // The (3,4,0) direction has length 5 and the distance is 10, so the line moves by
            // (6,8): its start at (0,0) lands on (6,8).
            Entity_Handler.MoveEntity(new[] { line }, new Vector3d(3, 4, 0), 10);
            AssertNear(new Point3d(6, 8, 0), Open<Line>(line).StartPoint);

            // The matrix maps (x,y) to (1 - y, 1 + x), a quarter turn followed by a shift to
            // (1,1), so start (6,8) goes to (-7,7) and end (7,8) goes to (-7,8).
            Matrix3d turn = Matrix_Handler.BuildMatrix(new Vector3d(0, 1, 0), new Vector3d(-1, 0, 0), new Vector3d(0, 0, 1), new Point3d(1, 1, 0));
            Entity_Handler.TransformEntity(new[] { line }, turn);
            AssertNear(new Point3d(-7, 7, 0), Open<Line>(line).StartPoint);
            AssertNear(new Point3d(-7, 8, 0), Open<Line>(line).EndPoint);
        }

        [Fact]
        public void Prompts_read_the_typed_answers()
        {
            ObjectId pline = AddToModelSpace(NewPolyline(false, 0, 0, 5, 0));
            ObjectId line = AddToModelSpace(NewLine(0, 0, 1, 0));
            string ph = Open<Entity>(pline).Handle.ToString();
            string lh = Open<Entity>(line).Handle.ToString();

            Polyline picked = null;
            Typing(ph + "\n", () => picked = Entity_Handler.GetPolyline("Pick a route", "Polylines only."));
            // The returned polyline has no database, so the test expects a copy rather than the
            // resident object.
            Assert.Null(picked.Database);
            Assert.Equal(new Point2d(5, 0), picked.GetPoint2dAt(1));
            Assert.Null(Entity_Handler.GetPolyline(line));
            Assert.Equal(2, Entity_Handler.GetPolyline(pline).NumberOfVertices);

            string keyword = null;
            Typing("No\n", () => keyword = Entity_Handler.GetKeywords("Keep?", new[] { "Yes", "No" }, "Yes"));
            Assert.Equal("No", keyword);

            ObjectId[] ids = null;
            // Only the two typed handles are expected back, in typed order; the later test shows
            // FFFF on its own selects nothing.
            Typing(ph + " " + lh + " FFFF\n", () => Assert.True(User_Handler.TrySelectEntities("Select", out ids)));
            Assert.Equal(new[] { pline, line }, ids);
            Point3d? pt = null;
            Typing("1,2.5\n", () => Assert.True(User_Handler.TryGetPoint("Point", out pt)));
            Assert.Equal(new Point3d(1, 2.5, 0), pt);
            double? number = null;
            // The answer x is expected to be refused and the prompt asked again, which then takes
            // 2.5.
            Typing("x\n2.5\n", () => Assert.True(User_Handler.TryGetDouble("Spacing", out number)));
            Assert.Equal(2.5, number);
            ObjectId id = ObjectId.Null;
            Typing(lh + "\n", () => Assert.True(User_Handler.TryGetEntity("Pick", typeof(Line), out id)));
            Assert.Equal(line, id);
        }

        [Fact]
        public void A_keyword_in_other_case_is_taken_and_a_cancelled_prompt_gives_no_answer()
        {
            string keyword = null;
            // maybe is refused, and yES is taken and returned in the keyword's own spelling.
            Typing("maybe\nyES\n", () => keyword = Entity_Handler.GetKeywords("Keep?", new[] { "Yes", "No" }, "No"));
            Assert.Equal("Yes", keyword);
            // With no input left, the default keyword is returned.
            Typing("", () => keyword = Entity_Handler.GetKeywords("Keep?", new[] { "Yes", "No" }, "No"));
            Assert.Equal("No", keyword);

            // Starts at 1 so the assertion shows that the failed prompt clears it to null.
            double? number = 1;
            Typing("\n", () => Assert.False(User_Handler.TryGetDouble("Spacing", out number)));
            Assert.Null(number);
            Point3d? pt = null;
            ObjectId[] ids = null;
            Typing("", () => Assert.False(User_Handler.TryGetPoint("Point", out pt)));
            Typing("FFFF\n", () => Assert.False(User_Handler.TrySelectEntities("Select", out ids)));
            Assert.Null(pt);
            Assert.Null(ids);
        }

        [Fact]
        public void An_entity_of_another_class_is_rejected_when_a_polyline_is_asked()
        {
            ObjectId line = AddToModelSpace(NewLine(0, 0, 1, 0));
            ObjectId pline = AddToModelSpace(NewPolyline(true, 0, 0, 5, 0, 5, 5));
            string answers = Open<Entity>(line).Handle + "\n" + Open<Entity>(pline).Handle + "\n";

            Polyline picked = null;
            // The line is turned away with the message, and the closed three-vertex polyline is
            // taken from the second answer.
            string said = Typing(answers, () => picked = Entity_Handler.GetPolyline("Pick a route", "Polylines only."));

            Assert.Contains("Polylines only.", said);
            Assert.Equal(3, picked.NumberOfVertices);
            // After the rejection no answer is left, so null comes back.
            Typing(Open<Entity>(line).Handle + "\n", () => picked = Entity_Handler.GetPolyline("Pick a route", "Polylines only."));
            Assert.Null(picked);
        }
    }
}
