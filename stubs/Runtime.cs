// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.Runtime, Colors and Internal): only the
// members FenneTro calls, working on the in-memory drawing of this folder. It is not AutoCAD.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>
    /// Runtime, color and selection types are given over the in-memory drawing: RXClass answers
    /// from the .NET type, and selecting objects only stores the ids on the active editor.
    /// </summary>
    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }
    }

    public class RXClass
    {
        private static readonly Dictionary<Type, string> dxfNames = new Dictionary<Type, string>
        {
            { typeof(BlockReference), "INSERT" }, { typeof(AttributeDefinition), "ATTDEF" },
            { typeof(AttributeReference), "ATTRIB" }, { typeof(Polyline), "LWPOLYLINE" },
            { typeof(Polyline3d), "POLYLINE" }, { typeof(Line), "LINE" },
            { typeof(Region), "REGION" }, { typeof(Solid3d), "3DSOLID" },
        };

        private readonly Type type;

        internal RXClass(Type type)
        {
            this.type = type;
        }

        public string DxfName
        {
            get
            {
                string name;
                return dxfNames.TryGetValue(type, out name) ? name : null;
            }
        }

        public bool IsDerivedFrom(RXClass other)
        {
            return other.type.IsAssignableFrom(type);
        }
    }

    public class RXObject
    {
        public static RXClass GetClass(Type type)
        {
            return new RXClass(type);
        }
    }
}

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod
    {
        ByAci = 195,
    }

    public class Color
    {
        public short ColorIndex { get; private set; }

        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex)
        {
            return new Color { ColorIndex = colorIndex };
        }
    }
}

namespace Autodesk.AutoCAD.Internal
{
    public static class Utils
    {
        public static void SelectObjects(ObjectId[] selection)
        {
            ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.selection = selection;
        }
    }
}
