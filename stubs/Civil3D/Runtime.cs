// A plain stand-in for the AutoCAD Civil 3D API (Autodesk.AutoCAD.Runtime, .Colors, .GraphicsSystem), used because the host cannot run here.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class LispFunctionAttribute : Attribute
    {
        public LispFunctionAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; }
    }

    // What the host throws when it refuses a call.
    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }
    }
}

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod
    {
        ByAci = 195
    }

    public sealed class Color
    {
        private Color(ColorMethod method, short index)
        {
            ColorMethod = method;
            ColorIndex = index;
        }

        public ColorMethod ColorMethod { get; }
        public short ColorIndex { get; }

        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex)
        {
            if (colorIndex < 0 || colorIndex > 256)
            {
                throw new Runtime.Exception("eInvalidInput");
            }
            return new Color(colorMethod, colorIndex);
        }
    }
}

namespace Autodesk.AutoCAD.GraphicsSystem
{
    // SMTools names this namespace; nothing of it is called.
    internal static class Namespace
    {
    }
}
