/*
 * Collects, once at construction, the methods of the assembly holding SMTools that carry a command
 * or LISP-function attribute, then answers one typed line at a time through Run. Run redirects
 * standard output for the call so that editor messages are captured. Execute separates a bare name
 * from a parenthesised call. The reader methods turn a call's arguments into a flat list of
 * TypedValues, where nested lists are bracketed by ListBegin and ListEnd markers. Invoke calls the
 * method, and Print walks the returned buffer with a stack to rebuild the nesting and render LISP
 * text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace VellaVo.C3DTools.Example
{
    // Plays the host's command line: a typed NAME runs a [CommandMethod], a typed (name arg ...)
    // calls a [LispFunction] with the arguments as a ResultBuffer and prints its value as LISP.
    public class CommandLine
    {
        /// <summary>
        /// Both tables are keyed by the attribute's GlobalName, ignoring case, so smtest and SMTEST
        /// find the same method. A later method with the same name replaces the earlier one.
        /// </summary>
        private readonly Dictionary<string, MethodInfo> commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, MethodInfo> functions = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);

        public CommandLine()
        {
            BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
            foreach (MethodInfo method in typeof(SMTools).Assembly.GetTypes().SelectMany(t => t.GetMethods(all)))
            {
                CommandMethodAttribute command = method.GetCustomAttribute<CommandMethodAttribute>();
                if (command != null)
                {
                    commands[command.GlobalName] = method;
                }
                LispFunctionAttribute function = method.GetCustomAttribute<LispFunctionAttribute>();
                if (function != null)
                {
                    functions[function.GlobalName] = method;
                }
            }
        }

        // Runs one line and returns what it printed: the editor's messages, then the value.
        public string Run(string line)
        {
            // Editor.WriteMessage writes to Console.Out, so swapping the writer collects
            // everything the call prints. The finally block puts the real writer back even when
            // the call throws.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            string value;
            try
            {
                value = Execute(line.Trim());
            }
            catch (TargetInvocationException e)
            {
                // Exceptions thrown by the invoked method, or by its class's constructor through
                // Activator, arrive wrapped in TargetInvocationException and become a LISP-style
                // error line. Any other exception propagates after output is restored.
                value = "; error: " + e.InnerException.Message;
            }
            finally
            {
                Console.SetOut(console);
            }
            string text = output.ToString();
            if (value != null)
            {
                text += "\n" + value;
            }
            // When nothing was printed, the text starts with the newline added before the value,
            // and TrimStart removes it, so a bare result such as nil comes back alone.
            return text.TrimStart('\n');
        }

        private string Execute(string line)
        {
            if (line == "")
            {
                return null;
            }
            MethodInfo method;
            // The whole trimmed line, spaces included, is the command name, so "SMTEST extra" is
            // reported as unknown.
            if (!line.StartsWith("("))
            {
                if (!commands.TryGetValue(line, out method))
                {
                    return "Unknown command \"" + line.ToUpperInvariant() + "\".";
                }
                Invoke(method, null);
                return null;
            }
            int pos = 1;
            string name = ReadAtom(line, ref pos);
            // The arguments are read before the lookup, with quoted false, so top-level
            // parenthesised pairs and triples of numbers become points.
            List<TypedValue> args = ReadList(line, ref pos, false);
            if (!functions.TryGetValue(name, out method))
            {
                return "; error: no function definition: " + name.ToUpperInvariant();
            }
            return Print(Invoke(method, args.Count == 0 ? null : new ResultBuffer(args.ToArray())));
        }

        // A new instance of the declaring class for each call, as the host does.
        private static object Invoke(MethodInfo method, ResultBuffer args)
        {
            object target = method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType, true);
            // Instance methods get a fresh object, built through a non-public constructor if need
            // be. Parameterless methods get no arguments, and others receive the ResultBuffer,
            // which is null when there were no arguments.
            return method.Invoke(target, method.GetParameters().Length == 0 ? null : new object[] { args });
        }

        // Reads values up to the closing parenthesis.
        private static List<TypedValue> ReadList(string s, ref int pos, bool quoted)
        {
            List<TypedValue> values = new List<TypedValue>();
            while (true)
            {
                while (pos < s.Length && char.IsWhiteSpace(s[pos]))
                {
                    pos++;
                }
                // Running off the end of the line counts as a closing parenthesis, so a missing
                // ')' closes every open list there, and pos ends one past the end.
                if (pos >= s.Length || s[pos] == ')')
                {
                    pos++;
                    return values;
                }
                char c = s[pos];
                if (c == '"')
                {
                    values.Add(new TypedValue((int)LispDataType.Text, ReadString(s, ref pos)));
                }
                else if (c == '\'')
                {
                    // A quote reads the following list with quoted true, which nested lists
                    // inherit, so number pairs inside stay plain lists. A quote before anything
                    // but '(' is dropped, and 'abc is read as the atom abc, which becomes Nil.
                    pos++;
                    if (pos < s.Length && s[pos] == '(')
                    {
                        pos++;
                        AddList(values, ReadList(s, ref pos, true));
                    }
                }
                else if (c == '(')
                {
                    pos++;
                    List<TypedValue> inner = ReadList(s, ref pos, quoted);
                    // For example, (f (1 2.5)) passes Point2d(1, 2.5) and (f (1 2 3)) passes a
                    // Point3d, while (f '(1 2)) and (f (1 2 3 4)) pass lists between ListBegin and
                    // ListEnd.
                    if (!quoted && (inner.Count == 2 || inner.Count == 3) && inner.All(IsNumber))
                    {
                        double[] n = inner.Select(v => Convert.ToDouble(v.Value)).ToArray();
                        values.Add(n.Length == 2 ? new TypedValue((int)LispDataType.Point2d, new Point2d(n[0], n[1]))
                                                 : new TypedValue((int)LispDataType.Point3d, new Point3d(n[0], n[1], n[2])));
                    }
                    else
                    {
                        AddList(values, inner);
                    }
                }
                else
                {
                    values.Add(Atom(ReadAtom(s, ref pos)));
                }
            }
        }

        private static void AddList(List<TypedValue> values, List<TypedValue> inner)
        {
            values.Add(new TypedValue((int)LispDataType.ListBegin));
            values.AddRange(inner);
            values.Add(new TypedValue((int)LispDataType.ListEnd));
        }

        private static bool IsNumber(TypedValue v)
        {
            return v.TypeCode == (int)LispDataType.Double || v.TypeCode == (int)LispDataType.Int16 || v.TypeCode == (int)LispDataType.Int32;
        }

        private static string ReadAtom(string s, ref int pos)
        {
            int start = pos;
            while (pos < s.Length && !char.IsWhiteSpace(s[pos]) && s[pos] != '(' && s[pos] != ')' && s[pos] != '"')
            {
                pos++;
            }
            return s.Substring(start, pos - start);
        }

        private static string ReadString(string s, ref int pos)
        {
            string text = "";
            for (pos++; pos < s.Length && s[pos] != '"'; pos++)
            {
                // A backslash takes the next character literally: \" gives a quote, \\ a
                // backslash, and \n the letter n. A missing closing quote ends the string at the
                // end of the line.
                text += s[pos] == '\\' && pos + 1 < s.Length ? s[++pos] : s[pos];
            }
            pos++;
            return text;
        }

        // Whole numbers are Int16 (Int32 past its range), other numbers Double; nil, T; an unbound symbol is nil.
        private static TypedValue Atom(string atom)
        {
            long whole;
            double real;
            // For example, 100 gives Int16 and 40000 gives Int32. 3000000000 parses as a long
            // beyond Int32 and falls through to Double, as do 2.5 and 1e3.
            if (long.TryParse(atom, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out whole))
            {
                if (short.MinValue <= whole && whole <= short.MaxValue)
                {
                    return new TypedValue((int)LispDataType.Int16, (short)whole);
                }
                if (int.MinValue <= whole && whole <= int.MaxValue)
                {
                    return new TypedValue((int)LispDataType.Int32, (int)whole);
                }
            }
            if (double.TryParse(atom, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
            {
                return new TypedValue((int)LispDataType.Double, real);
            }
            if (atom.Equals("T", StringComparison.OrdinalIgnoreCase))
            {
                return new TypedValue((int)LispDataType.T_atom);
            }
            return new TypedValue((int)LispDataType.Nil);
        }

        // The value as LISP prints it.
        private static string Print(object value)
        {
            if (value == null || value is false)
            {
                return "nil";
            }
            if (value is true)
            {
                return "T";
            }
            if (value is string text)
            {
                return Quote(text);
            }
            List<string> top = new List<string>();
            Stack<List<string>> open = new Stack<List<string>>();
            // Any other return value is cast to ResultBuffer. Another type throws
            // InvalidCastException here, which the catch in Run does not handle.
            foreach (TypedValue v in (ResultBuffer)value)
            {
                if (v.TypeCode == (int)LispDataType.ListBegin)
                {
                    open.Push(top);
                    top = new List<string>();
                }
                else if (v.TypeCode == (int)LispDataType.ListEnd)
                {
                    // ListEnd turns the current level into one string, with an empty list printing
                    // as nil, and adds it to the level that ListBegin saved on the stack.
                    string list = top.Count == 0 ? "nil" : "(" + string.Join(" ", top) + ")";
                    top = open.Pop();
                    top.Add(list);
                }
                else
                {
                    top.Add(PrintAtom(v));
                }
            }
            // One top-level value prints bare, and several are wrapped in a list. For example,
            // Int16 1 and Int16 2 print as (1 2), and an empty buffer prints as nil.
            return top.Count == 0 ? "nil" : top.Count == 1 ? top[0] : "(" + string.Join(" ", top) + ")";
        }

        private static string PrintAtom(TypedValue v)
        {
            switch ((LispDataType)v.TypeCode)
            {
                case LispDataType.Double:
                    // The format keeps one to six decimals: 2 prints as 2.0, and 1.23456789 rounds
                    // to 1.234568.
                    return Real((double)v.Value);
                case LispDataType.Text:
                    return Quote((string)v.Value);
                case LispDataType.Point2d:
                    Point2d p2 = (Point2d)v.Value;
                    return "(" + Real(p2.X) + " " + Real(p2.Y) + ")";
                case LispDataType.Point3d:
                    Point3d p3 = (Point3d)v.Value;
                    return "(" + Real(p3.X) + " " + Real(p3.Y) + " " + Real(p3.Z) + ")";
                case LispDataType.Nil:
                    return "nil";
                case LispDataType.T_atom:
                    return "T";
                default:
                    return Convert.ToString(v.Value, CultureInfo.InvariantCulture);
            }
        }

        private static string Real(double d)
        {
            return d.ToString("0.0#####", CultureInfo.InvariantCulture);
        }

        private static string Quote(string s)
        {
            // Backslashes are doubled before quotes are escaped, so the backslash added for a
            // quote is not doubled again: a"b prints as "a\"b".
            return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }
}
