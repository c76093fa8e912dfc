// Stand-in for the script engine of Windows PowerShell (System.Management.Automation), written from
// its one caller, the script extension's host (037 ScriptExtension.cs): scripts given through
// AddScript run on the runspace's variables, which Set-Variable commands of the same pipeline set.
// Only a small part of the language is read: statements on their own lines (or split by ';'),
// '#' comments, assignments to $variables, to indexers ($x["a"] = ...) and to properties, 'throw',
// commands "Verb-Noun -Name value -Switch" (run by the in-memory shell of Shell.cs), and
// expressions of variables ($true, $false, $null), '...' and "..." strings ("$name" expanded),
// numbers, (...), '+', indexers, properties and method calls of .NET objects. Each statement's
// value goes to the output (an array item by item). The whole script is parsed before it runs,
// and a syntax error throws ParseException; a failing statement writes an error record and the
// script goes on, as PowerShell's statement-terminating errors do; 'throw' ends the script.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Reflection;
using System.Text.RegularExpressions;
using PowerShellStandIn;

namespace System.Management.Automation
{
    public class ParseException : RuntimeException
    {
        public ParseException(string message) : base(message) { }
    }

    /// <summary>A parsed script.</summary>
    public class ScriptBlock
    {
        internal ScriptBlock(string text, List<Action<ScriptRun>> statements) { Text = text; Statements = statements; }
        internal string Text { get; private set; }
        internal List<Action<ScriptRun>> Statements { get; private set; }
        public override string ToString() { return Text; }
    }

    public class CommandInvocationIntrinsics
    {
        public ScriptBlock NewScriptBlock(string scriptText) { return ScriptParser.Parse(scriptText); }
    }

    /// <summary>The value of $ExecutionContext.</summary>
    public class EngineIntrinsics
    {
        readonly CommandInvocationIntrinsics invokeCommand = new CommandInvocationIntrinsics();
        public CommandInvocationIntrinsics InvokeCommand { get { return invokeCommand; } }
    }
}

namespace System.Management.Automation.Runspaces
{
    /// <summary>The variables of a runspace, kept from one pipeline to the next.</summary>
    public class SessionStateProxy
    {
        readonly IDictionary<string, object> variables;
        internal SessionStateProxy(IDictionary<string, object> variables) { this.variables = variables; }
        public object GetVariable(string name) { object v; return variables.TryGetValue(name, out v) ? v : null; }
        public void SetVariable(string name, object value) { variables[name] = value; }
    }
}

namespace PowerShellStandIn
{
    /// <summary>One run of a script: the shell its commands go to, the variables, output and errors.</summary>
    internal sealed class ScriptRun
    {
        public Shell Shell;
        public IDictionary<string, object> Variables;
        public List<object> Output = new List<object>();
        public PSDataCollection<ErrorRecord> Errors;

        public static List<object> Run(ScriptBlock script, Shell shell, IDictionary<string, object> variables, List<object> input, PSDataCollection<ErrorRecord> errors)
        {
            var run = new ScriptRun { Shell = shell, Variables = variables, Errors = errors };
            variables["input"] = (input ?? new List<object>()).ToArray();
            foreach (var statement in script.Statements)
            {
                try { statement(run); }
                catch (ScriptThrow) { throw; }
                catch (Exception e)
                {
                    var inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    errors.Add(new ErrorRecord(inner, inner.GetType().Name, ErrorCategory.NotSpecified, null));
                }
            }
            return run.Output;
        }

        public void Write(object value)
        {
            if (value is object[]) Output.AddRange(((object[])value).Where(v => v != null));
            else if (value != null) Output.Add(value);
        }
    }

    internal sealed class ScriptThrow : RuntimeException
    {
        public ScriptThrow(string message) : base(message) { }
    }

    /// <summary>An expression; an assignable one also has Assign.</summary>
    internal sealed class Node
    {
        public Func<ScriptRun, object> Eval;
        public Action<ScriptRun, object> Assign;
    }

    internal sealed class ScriptParser
    {
        static readonly Regex token = new Regex(
            @"\G[ \t\r]*(?:(?<sep>[\n;])|#[^\n]*|\$(?<var>\w+)|'(?<sq>(?:[^']|'')*)'|""(?<dq>(?:[^""`]|`.|"""")*)""|(?<num>\d+(?:\.\d+)?)|-(?<par>[A-Za-z]\w*)|(?<word>[A-Za-z_][\w-]*)|(?<op>[=+()\[\].,])|(?<end>$))",
            RegexOptions.Compiled);

        readonly List<Match> tokens = new List<Match>();
        int pos;

        public static ScriptBlock Parse(string text)
        {
            var parser = new ScriptParser(text ?? string.Empty);
            var statements = new List<Action<ScriptRun>>();
            while (true)
            {
                while (parser.Is("sep")) parser.pos++;
                if (parser.Is("end")) return new ScriptBlock(text, statements);
                statements.Add(parser.Statement());
                if (!parser.Is("sep") && !parser.Is("end")) throw parser.Error("Unexpected token");
            }
        }

        ScriptParser(string text)
        {
            int at = 0;
            while (true)
            {
                var m = token.Match(text, at);
                if (!m.Success) throw new ParseException(string.Format("At char:{0}: Unexpected character '{1}'.", at + 1, text[at]));
                at = m.Index + m.Length;
                if (m.Groups["sep"].Success || m.Groups["var"].Success || m.Groups["sq"].Success || m.Groups["dq"].Success || m.Groups["num"].Success
                    || m.Groups["par"].Success || m.Groups["word"].Success || m.Groups["op"].Success || m.Groups["end"].Success)
                    tokens.Add(m);
                if (m.Groups["end"].Success) return;
            }
        }

        bool Is(string kind, string text = null)
        {
            var g = tokens[pos].Groups[kind];
            return g.Success && (text == null || string.Equals(g.Value, text, StringComparison.OrdinalIgnoreCase));
        }

        string Take(string kind) { return tokens[pos++].Groups[kind].Value; }

        ParseException Error(string what)
        {
            return new ParseException(string.Format("At char:{0}: {1} '{2}'.", tokens[pos].Index + 1, what, tokens[pos].Value.Trim()));
        }

        void Expect(string op)
        {
            if (!Is("op", op)) throw Error("Missing '" + op + "' before");
            pos++;
        }

        Action<ScriptRun> Statement()
        {
            if (Is("word", "throw"))
            {
                pos++;
                var message = Is("sep") || Is("end") ? null : Expression();
                return r => { throw new ScriptThrow(message == null ? "ScriptHalted" : Convert.ToString(message.Eval(r), CultureInfo.InvariantCulture)); };
            }
            if (Is("word")) return Command();
            var left = Expression();
            if (!Is("op", "=")) return r => r.Write(left.Eval(r));
            if (left.Assign == null) throw Error("The assignment expression is not valid at");
            pos++;
            var right = Expression();
            return r => left.Assign(r, right.Eval(r));
        }

        /// <summary>Name -Parameter value -Switch: run by the shell, its objects go to the output.</summary>
        Action<ScriptRun> Command()
        {
            string name = Take("word");
            var parameters = new List<KeyValuePair<string, Node>>();
            while (!Is("sep") && !Is("end"))
            {
                if (!Is("par")) throw Error("The stand-in takes named parameters only; unexpected");
                string parameter = Take("par");
                Node value = Is("par") || Is("sep") || Is("end") ? new Node { Eval = r => true }
                    : Is("word") ? Constant(Take("word")) : Postfix();
                parameters.Add(new KeyValuePair<string, Node>(parameter, value));
            }
            return r =>
            {
                var command = new Command(name);
                foreach (var p in parameters) command.Parameters.Add(p.Key, p.Value.Eval(r));
                foreach (var item in r.Shell.Run(new[] { command }, r.Errors, r.Variables)) r.Write(item.ImmediateBaseObject);
            };
        }

        Node Expression()
        {
            var left = Postfix();
            while (Is("op", "+"))
            {
                pos++;
                Node a = left, b = Postfix();
                left = new Node { Eval = r => Add(a.Eval(r), b.Eval(r)) };
            }
            return left;
        }

        Node Postfix()
        {
            var node = Primary();
            while (true)
            {
                Node target = node;
                if (Is("op", "["))
                {
                    pos++;
                    var index = Expression();
                    Expect("]");
                    node = new Node
                    {
                        Eval = r => Members.GetIndex(target.Eval(r), index.Eval(r)),
                        Assign = (r, v) => Members.SetIndex(target.Eval(r), index.Eval(r), v)
                    };
                }
                else if (Is("op", "."))
                {
                    pos++;
                    if (!Is("word")) throw Error("Missing property name after '.' at");
                    string member = Take("word");
                    if (Is("op", "("))
                    {
                        pos++;
                        var args = new List<Node>();
                        while (!Is("op", ")"))
                        {
                            if (args.Count > 0) Expect(",");
                            args.Add(Expression());
                        }
                        pos++;
                        node = new Node { Eval = r => Members.Call(target.Eval(r), member, args.Select(a => a.Eval(r)).ToArray()) };
                    }
                    else
                    {
                        node = new Node
                        {
                            Eval = r => Members.GetProperty(target.Eval(r), member),
                            Assign = (r, v) => Members.SetProperty(target.Eval(r), member, v)
                        };
                    }
                }
                else return node;
            }
        }

        Node Primary()
        {
            if (Is("var"))
            {
                string name = Take("var");
                if (string.Equals(name, "true", StringComparison.OrdinalIgnoreCase)) return Constant(true);
                if (string.Equals(name, "false", StringComparison.OrdinalIgnoreCase)) return Constant(false);
                if (string.Equals(name, "null", StringComparison.OrdinalIgnoreCase)) return Constant(null);
                return new Node { Eval = r => Variable(r, name), Assign = (r, v) => r.Variables[name] = v };
            }
            if (Is("sq")) return Constant(Take("sq").Replace("''", "'"));
            if (Is("dq"))
            {
                string text = Regex.Replace(Take("dq").Replace("\"\"", "\""), "`(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value);
                return new Node { Eval = r => Regex.Replace(text, @"\$(\w+)", m => Convert.ToString(Variable(r, m.Groups[1].Value), CultureInfo.InvariantCulture)) };
            }
            if (Is("num"))
            {
                string number = Take("num");
                if (number.Contains(".")) return Constant(double.Parse(number, CultureInfo.InvariantCulture));
                long value = long.Parse(number, CultureInfo.InvariantCulture);
                return Constant(value <= int.MaxValue ? (object)(int)value : value);
            }
            if (Is("op", "("))
            {
                pos++;
                var inner = Expression();
                Expect(")");
                return inner;
            }
            throw Error("Unexpected token");
        }

        static Node Constant(object value) { return new Node { Eval = r => value }; }

        static object Variable(ScriptRun run, string name)
        {
            object value;
            return run.Variables.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>A string on the left joins the right's text; numbers add; arrays join.</summary>
        static object Add(object a, object b)
        {
            if (a == null) return b;
            if (a is string) return (string)a + Convert.ToString(b, CultureInfo.InvariantCulture);
            if (a is object[]) return ((object[])a).Concat(b is object[] ? (object[])b : new[] { b }).ToArray();
            if ((a is int || a is long) && (b is int || b is long))
            {
                long sum = Convert.ToInt64(a) + Convert.ToInt64(b);
                return a is int && b is int && sum >= int.MinValue && sum <= int.MaxValue ? (object)(int)sum : sum;
            }
            if (a is IConvertible && b is IConvertible) return Convert.ToDouble(a, CultureInfo.InvariantCulture) + Convert.ToDouble(b, CultureInfo.InvariantCulture);
            throw new RuntimeException(string.Format("Method invocation failed because [{0}] does not contain a method named 'op_Addition'.", a.GetType()));
        }
    }

    /// <summary>Properties, indexers and methods of .NET objects, found by name without regard to case.</summary>
    internal static class Members
    {
        const BindingFlags Public = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;

        static object NotNull(object target, string what)
        {
            if (target == null) throw new RuntimeException(what);
            return target is PSObject && ((PSObject)target).BaseObject != target ? ((PSObject)target).BaseObject : target;
        }

        public static object GetProperty(object target, string name)
        {
            if (target == null) return null;
            var ps = target as PSObject;
            if (ps != null && ps.Properties[name] != null) return ps.Properties[name].Value;
            target = NotNull(target, null);
            var property = target.GetType().GetProperty(name, Public);
            if (property != null && property.GetIndexParameters().Length == 0) return property.GetValue(target, null);
            var dictionary = target as IDictionary;
            return dictionary != null && dictionary.Contains(name) ? dictionary[name] : null;
        }

        public static void SetProperty(object target, string name, object value)
        {
            target = NotNull(target, string.Format("The property '{0}' cannot be found on this object.", name));
            var property = target.GetType().GetProperty(name, Public);
            if (property != null && property.CanWrite) property.SetValue(target, Convert(value, property.PropertyType), null);
            else if (target is IDictionary) ((IDictionary)target)[name] = value;
            else throw new RuntimeException(string.Format("The property '{0}' cannot be found on this object.", name));
        }

        public static object GetIndex(object target, object index)
        {
            target = NotNull(target, "Cannot index into a null array.");
            if (target is IList && (index is int || index is long)) return ((IList)target)[System.Convert.ToInt32(index)];
            if (target is IDictionary) return ((IDictionary)target)[index];
            var indexer = Indexer(target, index);
            return indexer.GetValue(target, new[] { Convert(index, indexer.GetIndexParameters()[0].ParameterType) });
        }

        public static void SetIndex(object target, object index, object value)
        {
            target = NotNull(target, "Cannot index into a null array.");
            if (target is IList && (index is int || index is long)) ((IList)target)[System.Convert.ToInt32(index)] = value;
            else if (target is IDictionary) ((IDictionary)target)[index] = value;
            else
            {
                var indexer = Indexer(target, index);
                indexer.SetValue(target, Convert(value, indexer.PropertyType), new[] { Convert(index, indexer.GetIndexParameters()[0].ParameterType) });
            }
        }

        static PropertyInfo Indexer(object target, object index)
        {
            var indexers = target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 1).ToList();
            var indexer = indexers.FirstOrDefault(p => index != null && p.GetIndexParameters()[0].ParameterType.IsInstanceOfType(index)) ?? indexers.FirstOrDefault();
            if (indexer == null) throw new RuntimeException(string.Format("Unable to index into an object of type {0}.", target.GetType()));
            return indexer;
        }

        /// <summary>The method of the name and number of arguments whose parameter types fit the arguments best.</summary>
        public static object Call(object target, string name, object[] args)
        {
            target = NotNull(target, "You cannot call a method on a null-valued expression.");
            var best = target.GetType().GetMethods(Public)
                .Where(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) && !m.IsGenericMethodDefinition && m.GetParameters().Length == args.Length)
                .Select(m => new { Method = m, Score = m.GetParameters().Select((p, i) => Fit(args[i], p.ParameterType)).ToList() })
                .Where(m => m.Score.All(s => s >= 0))
                .OrderByDescending(m => m.Score.Sum())
                .FirstOrDefault();
            if (best == null)
                throw new RuntimeException(string.Format("Method invocation failed because [{0}] does not contain a method named '{1}' for {2} argument(s).", target.GetType(), name, args.Length));
            var parameters = best.Method.GetParameters();
            return best.Method.Invoke(target, args.Select((a, i) => Convert(a, parameters[i].ParameterType)).ToArray());
        }

        static int Fit(object arg, Type type)
        {
            if (arg == null) return type.IsValueType ? -1 : 1;
            if (arg.GetType() == type) return 3;
            if (type.IsInstanceOfType(arg)) return 2;
            return arg is IConvertible && typeof(IConvertible).IsAssignableFrom(type) ? 0 : -1;
        }

        static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (type.IsEnum && value is string) return Enum.Parse(type, (string)value, true);
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
