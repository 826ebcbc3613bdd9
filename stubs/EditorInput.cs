// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.EditorInput): the command line reads the
// user's answers from standard input, one line an answer, and writes its prompts and messages to
// standard output. End of input answers Cancel. It is not AutoCAD.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        None = 5000,
        OK = 5100,
        Error = -5001,
        Cancel = -5002,
    }

    public class PromptOptions
    {
        public PromptOptions(string message)
        {
            Message = message;
        }

        internal string Message { get; }
        public bool AllowNone { get; set; }
    }

    public class PromptEntityOptions : PromptOptions
    {
        internal string RejectMessage = "";
        internal readonly List<Tuple<Type, bool>> AllowedClasses = new List<Tuple<Type, bool>>();

        public PromptEntityOptions(string message) : base(message)
        {
        }

        public void SetRejectMessage(string message)
        {
            RejectMessage = message;
        }

        public void AddAllowedClass(Type type, bool exactMatch)
        {
            AllowedClasses.Add(Tuple.Create(type, exactMatch));
        }
    }

    public class PromptKeywordOptions : PromptOptions
    {
        public PromptKeywordOptions(string message) : base(message)
        {
        }

        public List<string> Keywords { get; } = new List<string>();
    }

    public class PromptDoubleOptions : PromptOptions
    {
        public PromptDoubleOptions(string message) : base(message)
        {
        }

        public bool AllowArbitraryInput { get; set; }
    }

    public class PromptSelectionOptions
    {
        public bool SingleOnly { get; set; }
        public bool SinglePickInSpace { get; set; }
        public string MessageForAdding { get; set; }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult)
        {
            Status = status;
            StringResult = stringResult;
        }

        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value) : base(status, null)
        {
            Value = value;
        }

        public Point3d Value { get; }
    }

    public class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus status, double value) : base(status, null)
        {
            Value = value;
        }

        public double Value { get; }
    }

    public class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId objectId) : base(status, null)
        {
            ObjectId = objectId;
        }

        public ObjectId ObjectId { get; }
    }

    public class SelectionSet
    {
        private readonly ObjectId[] ids;

        internal SelectionSet(ObjectId[] ids)
        {
            this.ids = ids;
        }

        public ObjectId[] GetObjectIds()
        {
            return (ObjectId[])ids.Clone();
        }
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, ObjectId[] ids)
        {
            Status = status == PromptStatus.OK && ids.Length == 0 ? PromptStatus.Error : status;
            Value = Status == PromptStatus.OK ? new SelectionSet(ids) : null;
        }

        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public class SelectionFilter
    {
        internal readonly TypedValue[] Values;

        public SelectionFilter(TypedValue[] value)
        {
            Values = value;
        }
    }

    public class Editor
    {
        internal ObjectId[] selection = new ObjectId[0];

        internal Editor()
        {
        }

        public void WriteMessage(string message)
        {
            Console.Out.Write(message);
        }

        public PromptPointResult GetPoint(string message)
        {
            var point = new Point3d();
            var status = Ask(message, false, line =>
            {
                var xyz = line.Split(',').Select(Number).ToList();
                if (xyz.Count < 2 || xyz.Count > 3 || xyz.Contains(null)) return "Point needs x,y or x,y,z.";
                point = new Point3d(xyz[0].Value, xyz[1].Value, xyz.Count == 3 ? xyz[2].Value : 0);
                return null;
            });
            return new PromptPointResult(status, point);
        }

        public PromptDoubleResult GetDouble(PromptDoubleOptions options)
        {
            double? number = null;
            var status = Ask(options.Message, options.AllowNone, line => (number = Number(line)) == null ? "Requires a number." : null);
            return new PromptDoubleResult(status, number ?? 0);
        }

        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            string keyword = null;
            var status = Ask(options.Message + " [" + string.Join("/", options.Keywords) + "]", options.AllowNone, line =>
            {
                keyword = options.Keywords.FirstOrDefault(k => string.Equals(k, line, StringComparison.OrdinalIgnoreCase));
                return keyword == null ? "Invalid option keyword." : null;
            });
            return new PromptResult(status, keyword);
        }

        /// <summary>
        /// The answer is an entity's handle; an entity of a class that is not allowed writes the
        /// reject message and asks again.
        /// </summary>
        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            var id = ObjectId.Null;
            var status = Ask(options.Message, options.AllowNone, line =>
            {
                var entity = FindEntity(line);
                if (entity == null) return "No entity has handle " + line + ".";
                if (options.AllowedClasses.Count > 0
                    && !options.AllowedClasses.Any(c => c.Item2 ? entity.GetType() == c.Item1 : c.Item1.IsInstanceOfType(entity)))
                {
                    return options.RejectMessage;
                }
                id = entity.ObjectId;
                return null;
            });
            return new PromptEntityResult(status, id);
        }

        /// <summary>
        /// The answer is handles separated by spaces; those that name no entity are left out.
        /// </summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options)
        {
            var ids = new ObjectId[0];
            var status = Ask(options.MessageForAdding, false, line =>
            {
                // SingleOnly and SinglePickInSpace are not read: every handle on the line is kept,
                // whereas AutoCAD with SingleOnly ends the selection after one pick.
                ids = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(FindEntity).Where(e => e != null).Select(e => e.ObjectId).ToArray();
                return null;
            });
            return new PromptSelectionResult(status, ids);
        }

        public PromptSelectionResult SelectAll(SelectionFilter filter)
        {
            // Entities searches every entity in the working database, including those inside block
            // definitions and attribute references, unlike AutoCAD's SelectAll, which takes only
            // entities in layouts.
            var ids = Entities().Where(e => filter.Values.All(v => Matches(e, v))).Select(e => e.ObjectId).ToArray();
            return new PromptSelectionResult(PromptStatus.OK, ids);
        }

        private static bool Matches(Entity entity, TypedValue value)
        {
            switch ((DxfCode)value.TypeCode)
            {
                case DxfCode.Start:
                    // The class name is compared whole, so a wildcard or comma-separated list of
                    // names matches nothing, unlike AutoCAD filters, which accept both.
                    return string.Equals(entity.ObjectId.ObjectClass.DxfName, (string)value.Value, StringComparison.OrdinalIgnoreCase);
                case DxfCode.Visibility:
                    return Convert.ToInt32(value.Value) == 0;
                case DxfCode.LayoutName:
                    var record = entity.Owner as BlockTableRecord;
                    return string.Equals((string)value.Value, "Model", StringComparison.OrdinalIgnoreCase)
                        && record != null && record.Name == BlockTableRecord.ModelSpace;
                // Any other DXF code makes the whole filter match nothing, where AutoCAD would
                // apply it.
                default:
                    return false;
            }
        }

        private static IEnumerable<Entity> Entities()
        {
            return HostApplicationServices.WorkingDatabase.objects.OfType<Entity>().Where(e => !e.ObjectId.IsErased);
        }

        private static Entity FindEntity(string handle)
        {
            long value;
            if (!long.TryParse(handle, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value)) return null;
            return Entities().FirstOrDefault(e => e.Handle.Value == value);
        }

        private static double? Number(string text)
        {
            double value;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : (double?)null;
        }

        /// <summary>
        /// Writes the prompt and reads one line an answer until answer accepts it (returns null);
        /// otherwise writes what answer returned and asks again.
        /// </summary>
        private static PromptStatus Ask(string message, bool allowNone, Func<string, string> answer)
        {
            while (true)
            {
                Console.Out.WriteLine(message);
                var line = Console.In.ReadLine();
                if (line == null) return PromptStatus.Cancel;
                line = line.Trim();
                if (line.Length == 0 && allowNone) return PromptStatus.None;
                var error = answer(line);
                if (error == null) return PromptStatus.OK;
                Console.Out.WriteLine(error);
            }
        }
    }
}
