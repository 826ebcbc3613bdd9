/*
 * Prompts the user in the active document's editor for a selection, a point, a number or one
 * entity of a given class. Every Try method returns false when the prompt does not end with OK
 * status. In that case its out value is left null or ObjectId.Null, so callers check the result
 * before using it.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Linq;
using static Autodesk.AutoCAD.ApplicationServices.Core.Application;
namespace FenneTro
{
    public class User_Handler
    {

       
        public static bool TrySelectEntities(string msg, out ObjectId[] ids)
        {
            ids = null;
            var ed = DocumentManager.MdiActiveDocument.Editor;

            PromptSelectionOptions opt = new PromptSelectionOptions();
            opt.SingleOnly = false;
            opt.SinglePickInSpace = true;
            opt.MessageForAdding = msg;

            var res = ed.GetSelection(opt);
            if (res.Status != PromptStatus.OK) return false;

            ids = res.Value.GetObjectIds();
            // A selection that succeeds but holds no ids also returns false, with ids set to the
            // empty array.
            return ids.Count() != 0;
        }

        public static bool TryGetPoint(string msg, out Point3d? pt)
        {
            pt = default(Point3d?);
            var ed = DocumentManager.MdiActiveDocument.Editor;

            var res = ed.GetPoint(msg);
            if (res.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK) return false;
            pt = res.Value;
            return true;
        }

        public static bool TryGetDouble(string msg, out double? number)
        {
            number = default(double?);
            var ed = DocumentManager.MdiActiveDocument.Editor;

            var ops = new PromptDoubleOptions(msg);
            ops.AllowArbitraryInput = true;
            // A bare Enter, allowed by AllowNone, and typed text, allowed by AllowArbitraryInput,
            // end with a status other than OK, so both yield false and number stays null.
            ops.AllowNone = true;
            var res = ed.GetDouble(ops);
            if (res.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK) return false;
            number = res.Value;
            return true;
        }

        public static bool TryGetEntity(string msg, Type t, out ObjectId id)
        {
            var ed = DocumentManager.MdiActiveDocument.Editor;
            id = ObjectId.Null;
            var peo = new PromptEntityOptions(msg);
            peo.SetRejectMessage("Please Select Block Reference Only.");
            // The true flag requires exactly class t, so objects of derived classes are rejected.
            peo.AddAllowedClass(t, true);
            // Enter alone does not end the prompt with an empty pick.
            peo.AllowNone = false;
            var per = ed.GetEntity(peo);
            if (per.Status != PromptStatus.OK) return false;
            id = per.ObjectId;

            return true;
        }
    }
}
