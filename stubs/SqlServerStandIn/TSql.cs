// Stand-in for Microsoft SQL Server: reads the T-SQL that the server sends (tokens, statements) and
// rewrites one statement into PostgreSQL, with its @variables turned into positional parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    enum TokKind { Ws, Word, QId, Str, Var, Global, Num, Op, LParen, RParen, Comma, Semi, Dot }

    sealed class Tok
    {
        public TokKind Kind;
        public string Text;     // identifier / string value / operator
        public Tok(TokKind kind, string text) { Kind = kind; Text = text; }
        public bool Is(string word) => Kind == TokKind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        public bool IsName => Kind == TokKind.Word || Kind == TokKind.QId;
        public override string ToString() => Text;
    }

    static class TSql
    {
        public static List<Tok> Tokenize(string sql)
        {
            var list = new List<Tok>();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                if (char.IsWhiteSpace(c)) { int s = i; while (i < n && char.IsWhiteSpace(sql[i])) i++; list.Add(new Tok(TokKind.Ws, " ")); continue; }
                if (c == '-' && i + 1 < n && sql[i + 1] == '-') { while (i < n && sql[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < n && sql[i + 1] == '*') { int e = sql.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? n : e + 2; continue; }
                if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\''))
                {
                    if (c != '\'') i++;
                    var sb = new StringBuilder();
                    i++;
                    while (i < n)
                    {
                        if (sql[i] == '\'') { if (i + 1 < n && sql[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; }
                        sb.Append(sql[i++]);
                    }
                    list.Add(new Tok(TokKind.Str, sb.ToString()));
                    continue;
                }
                if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    var sb = new StringBuilder();
                    i++;
                    while (i < n)
                    {
                        if (sql[i] == close) { if (i + 1 < n && sql[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; }
                        sb.Append(sql[i++]);
                    }
                    list.Add(new Tok(TokKind.QId, sb.ToString()));
                    continue;
                }
                if (c == '@')
                {
                    bool global = i + 1 < n && sql[i + 1] == '@';
                    int s = i;
                    i += global ? 2 : 1;
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '#' || sql[i] == '$' || sql[i] == '@')) i++;
                    list.Add(new Tok(global ? TokKind.Global : TokKind.Var, sql.Substring(s, i - s)));
                    continue;
                }
                if (char.IsDigit(c))
                {
                    int s = i;
                    while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    list.Add(new Tok(TokKind.Num, sql.Substring(s, i - s)));
                    continue;
                }
                if (char.IsLetter(c) || c == '_' || c == '#')
                {
                    int s = i;
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '#' || sql[i] == '$')) i++;
                    list.Add(new Tok(TokKind.Word, sql.Substring(s, i - s)));
                    continue;
                }
                switch (c)
                {
                    case '(': list.Add(new Tok(TokKind.LParen, "(")); i++; continue;
                    case ')': list.Add(new Tok(TokKind.RParen, ")")); i++; continue;
                    case ',': list.Add(new Tok(TokKind.Comma, ",")); i++; continue;
                    case ';': list.Add(new Tok(TokKind.Semi, ";")); i++; continue;
                    case '.': list.Add(new Tok(TokKind.Dot, ".")); i++; continue;
                }
                if (i + 1 < n && (sql.Substring(i, 2) is "<>" or "<=" or ">=" or "!=" or "::")) { list.Add(new Tok(TokKind.Op, sql.Substring(i, 2))); i += 2; continue; }
                list.Add(new Tok(TokKind.Op, c.ToString()));
                i++;
            }
            return Clean(list);
        }

        /// <summary>Drops hints and owner prefixes that PostgreSQL has no use for: with(nolock), dbo., master.</summary>
        static List<Tok> Clean(List<Tok> t)
        {
            var r = new List<Tok>();
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].Is("with"))
                {
                    int j = Next(t, i);
                    if (j < t.Count && t[j].Kind == TokKind.LParen)
                    {
                        int k = Next(t, j);
                        if (k < t.Count && (t[k].Is("nolock") || t[k].Is("rowlock") || t[k].Is("updlock") || t[k].Is("holdlock") || t[k].Is("readpast")))
                        {
                            while (i < t.Count && t[i].Kind != TokKind.RParen) i++;
                            continue;
                        }
                    }
                }
                if (t[i].IsName && (t[i].Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) || t[i].Text.Equals("master", StringComparison.OrdinalIgnoreCase))
                    && i + 1 < t.Count && t[i + 1].Kind == TokKind.Dot)
                { i++; continue; }
                if (t[i].Kind == TokKind.Dot && r.Count > 0 && r[^1].Kind == TokKind.Dot) continue;
                if (t[i].Kind == TokKind.Dot && (r.Count == 0 || r[^1].Kind == TokKind.Ws || r[^1].Kind == TokKind.Dot)) continue;
                r.Add(t[i]);
            }
            return r;
        }

        public static int Next(List<Tok> t, int i)
        {
            i++;
            while (i < t.Count && t[i].Kind == TokKind.Ws) i++;
            return i;
        }

        static readonly HashSet<string> starters = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "select", "insert", "update", "delete", "declare", "set", "exec", "execute", "if", "else", "create", "drop",
            "alter", "begin", "commit", "rollback", "truncate", "while", "return", "print", "use", "merge"
        };

        /// <summary>Splits a batch into statements; T-SQL needs no semicolons between them.</summary>
        public static List<List<Tok>> Split(List<Tok> toks)
        {
            var all = new List<List<Tok>>();
            var cur = new List<Tok>();
            int depth = 0;
            Tok prev = null;
            foreach (var t in toks)
            {
                if (t.Kind == TokKind.LParen) depth++;
                if (t.Kind == TokKind.RParen) depth--;
                if (depth == 0 && t.Kind == TokKind.Semi) { Flush(all, ref cur); prev = null; continue; }
                if (depth == 0 && t.Kind == TokKind.Word && starters.Contains(t.Text) && cur.Any(x => x.Kind != TokKind.Ws) && !Continues(cur, prev, t))
                    Flush(all, ref cur);
                cur.Add(t);
                if (t.Kind != TokKind.Ws) prev = t;
            }
            Flush(all, ref cur);
            return all;
        }

        static bool Continues(List<Tok> cur, Tok prev, Tok t)
        {
            var first = cur.First(x => x.Kind != TokKind.Ws);
            if (prev != null && prev.Is("on") && (t.Is("delete") || t.Is("update"))) return true;
            if (prev != null && (prev.Is("union") || prev.Is("all") || prev.Is("except") || prev.Is("intersect"))) return true;
            if (prev != null && (prev.Is("delete") || prev.Is("update")) && t.Is("set")) return true;
            if (first.Is("begin") && (t.Is("tran") || t.Is("transaction"))) return true;
            if (t.Is("select") && first.Is("insert") && !cur.Any(x => x.Is("values") || x.Is("select"))) return true;
            if (t.Is("set") && first.Is("update") && !cur.Any(x => x.Is("set"))) return true;
            if (first.Is("alter") && (t.Is("drop") || t.Is("set"))) return true;
            if (first.Is("create") && t.Is("select") && cur.Any(x => x.Is("view"))) return true;
            return false;
        }

        static void Flush(List<List<Tok>> all, ref List<Tok> cur)
        {
            if (cur.Any(x => x.Kind != TokKind.Ws)) all.Add(cur);
            cur = new List<Tok>();
        }

        static readonly Dictionary<string, string> types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["uniqueidentifier"] = "uuid", ["xml"] = "text", ["ntext"] = "text", ["text"] = "text", ["nvarchar"] = "varchar",
            ["nchar"] = "char", ["datetime"] = "timestamp(3)", ["datetime2"] = "timestamp", ["smalldatetime"] = "timestamp(0)",
            ["bit"] = "smallint", ["tinyint"] = "smallint", ["image"] = "bytea", ["varbinary"] = "bytea", ["binary"] = "bytea",
            ["money"] = "numeric(19,4)", ["smallmoney"] = "numeric(10,4)", ["sysname"] = "varchar(128)", ["float"] = "double precision",
            ["datetimeoffset"] = "timestamptz", ["clustered"] = "", ["nonclustered"] = ""
        };

        /// <summary>Rewrites one statement to PostgreSQL. Each @name found in <paramref name="resolve"/> becomes $n and
        /// its value is added to <paramref name="args"/>.</summary>
        public static string ToPg(List<Tok> t, Func<string, object> resolve, List<object> args, Func<string, string> global, bool ddl)
        {
            t = new List<Tok>(XmlValue(t));
            for (int i = 0; i + 2 < t.Count; i++)
                if (t[i].Is("object_id") && t[i + 1].Kind == TokKind.LParen && t[i + 2].Kind == TokKind.Str)
                {
                    // OBJECT_ID(N'[dbo].[name]') => the name as the table was made
                    var name = Tokenize(t[i + 2].Text).LastOrDefault(x => x.IsName);
                    if (name != null) t[i + 2] = new Tok(TokKind.Str, Shorten(name.Text.ToLowerInvariant()));
                }
            var sb = new StringBuilder();
            var parens = new Stack<string>();           // what opened each paren level
            var limits = new Stack<(int depth, string n)>();
            var slots = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            string lastWord = null;
            for (int i = 0; i < t.Count; i++)
            {
                var k = t[i];
                switch (k.Kind)
                {
                    case TokKind.Ws: sb.Append(' '); continue;
                    case TokKind.QId: sb.Append(Quote(k.Text)); break;
                    case TokKind.Str: sb.Append('\'').Append(k.Text.Replace("'", "''")).Append('\''); break;
                    case TokKind.Global: sb.Append(global(k.Text)); break;
                    case TokKind.Var:
                        {
                            if (!slots.TryGetValue(k.Text, out int slot))
                            {
                                var v = resolve(k.Text);
                                args.Add(v);
                                slot = args.Count;
                                slots[k.Text] = slot;
                            }
                            sb.Append('$').Append(slot);
                            break;
                        }
                    case TokKind.LParen:
                        parens.Push(lastWord ?? "");
                        sb.Append('(');
                        break;
                    case TokKind.RParen:
                        while (limits.Count > 0 && limits.Peek().depth == parens.Count) sb.Append(" limit ").Append(limits.Pop().n).Append(' ');
                        string owner = parens.Count > 0 ? parens.Pop() : "";
                        sb.Append(')');
                        if (owner.Equals("count", StringComparison.OrdinalIgnoreCase)) sb.Append("::int");
                        break;
                    case TokKind.Word:
                        {
                            int j = Next(t, i);
                            var next = j < t.Count ? t[j] : null;
                            if (k.Is("top") && lastWord != null && (lastWord.Equals("select", StringComparison.OrdinalIgnoreCase) || lastWord.Equals("distinct", StringComparison.OrdinalIgnoreCase)))
                            {
                                // select top n ... => select ... limit n, at the end of the same query level
                                string n;
                                if (next.Kind == TokKind.LParen) { int a = Next(t, j); n = t[a].Text; i = Next(t, a); }
                                else { n = next.Text; i = j; }
                                limits.Push((parens.Count, n));
                                continue;
                            }
                            if (k.Is("identity") && ddl && next?.Kind == TokKind.LParen)
                            {
                                while (t[i].Kind != TokKind.RParen) i++;
                                sb.Append("generated by default as identity");
                                break;
                            }
                            bool typePos = ddl || (parens.Count > 0 && parens.Peek().Equals("cast", StringComparison.OrdinalIgnoreCase) && lastWord != null && lastWord.Equals("as", StringComparison.OrdinalIgnoreCase));
                            if (typePos && types.TryGetValue(k.Text, out var pg))
                            {
                                bool drop = pg == "bytea" || pg == "text" || pg.Contains('(');
                                if (next?.Kind == TokKind.LParen)
                                {
                                    int a = Next(t, j);
                                    if (t[a].Is("max")) { pg = "text"; drop = true; }
                                    if (drop) i = Next(t, a);
                                }
                                sb.Append(pg);
                                break;
                            }
                            if (k.Is("count_big")) { sb.Append("count"); break; }
                            if (k.Text.Length > 63) { sb.Append(Quote(k.Text)); break; }
                            sb.Append(k.Text);
                            break;
                        }
                    default: sb.Append(k.Text); break;
                }
                if (k.Kind == TokKind.Word) lastWord = k.Text;
                else if (k.Kind != TokKind.LParen) lastWord = null;
            }
            while (limits.Count > 0) sb.Append(" limit ").Append(limits.Pop().n);
            return sb.ToString();
        }

        public static string Quote(string name) => "\"" + Shorten(name.ToLowerInvariant()).Replace("\"", "\"\"") + "\"";

        /// <summary>PostgreSQL keeps 63 bytes of a name; longer ones (SQL Server takes 128) get a stable short form.</summary>
        public static string Shorten(string name)
        {
            if (Encoding.UTF8.GetByteCount(name) <= 63) return name;
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            return name.Substring(0, 50) + "_" + h.ToString("x8");
        }

        /// <summary>col.value('xpath', 'type') => tds_xml_value(col, 'xpath')</summary>
        static List<Tok> XmlValue(List<Tok> t)
        {
            for (int i = 1; i < t.Count; i++)
            {
                if (!(t[i].Is("value") && t[i - 1].Kind == TokKind.Dot && i + 1 < t.Count && t[i + 1].Kind == TokKind.LParen)) continue;
                int start = i - 1;
                while (start > 0 && t[start - 1].IsName) { start--; if (start > 0 && t[start - 1].Kind == TokKind.Dot) start--; else break; }
                int close = i + 1, depth = 0;
                for (; close < t.Count; close++) { if (t[close].Kind == TokKind.LParen) depth++; if (t[close].Kind == TokKind.RParen && --depth == 0) break; }
                var path = t.Skip(i + 2).First(x => x.Kind == TokKind.Str);
                var repl = new List<Tok> { new Tok(TokKind.Word, "tds_xml_value"), new Tok(TokKind.LParen, "(") };
                repl.AddRange(t.GetRange(start, i - 1 - start));
                repl.Add(new Tok(TokKind.Comma, ","));
                repl.Add(path);
                repl.Add(new Tok(TokKind.RParen, ")"));
                t = t.Take(start).Concat(repl).Concat(t.Skip(close + 1)).ToList();
                i = start + repl.Count - 1;
            }
            return t;
        }

        /// <summary>SQL Server takes a table constraint right after the last column, with no comma before it; PostgreSQL
        /// needs the comma.</summary>
        public static List<Tok> ConstraintCommas(List<Tok> t)
        {
            var r = new List<Tok>();
            int depth = 0;
            Tok prev = null;
            for (int i = 0; i < t.Count; i++)
            {
                var k = t[i];
                if (depth == 1 && k.Is("constraint") && prev != null && prev.Kind != TokKind.Comma && prev.Kind != TokKind.LParen && TableConstraint(t, i))
                    r.Add(new Tok(TokKind.Comma, ","));
                if (k.Kind == TokKind.LParen) depth++;
                if (k.Kind == TokKind.RParen) depth--;
                r.Add(k);
                if (k.Kind != TokKind.Ws) prev = k;
            }
            return r;
        }

        /// <summary>CONSTRAINT name PRIMARY KEY|UNIQUE|FOREIGN KEY [CLUSTERED] ( : a table's constraint, not a column's.</summary>
        static bool TableConstraint(List<Tok> t, int i)
        {
            int j = Next(t, Next(t, i));
            if (j >= t.Count) return false;
            if (t[j].Is("primary") || t[j].Is("foreign")) j = Next(t, j);
            else if (!t[j].Is("unique")) return false;
            j = Next(t, j);
            while (j < t.Count && (t[j].Is("clustered") || t[j].Is("nonclustered"))) j = Next(t, j);
            return j < t.Count && t[j].Kind == TokKind.LParen;
        }

        /// <summary>Column definitions of a CREATE TABLE: (name, T-SQL type), in order.</summary>
        public static List<(string name, string type)> Columns(List<Tok> t)
        {
            var cols = new List<(string, string)>();
            int open = t.FindIndex(x => x.Kind == TokKind.LParen);
            if (open < 0) return cols;
            int depth = 0;
            var item = new List<Tok>();
            for (int i = open; i < t.Count; i++)
            {
                var k = t[i];
                if (k.Kind == TokKind.LParen && depth++ == 0) continue;
                if (k.Kind == TokKind.RParen && --depth == 0) { Add(cols, item); break; }
                if (k.Kind == TokKind.Comma && depth == 1) { Add(cols, item); item = new List<Tok>(); continue; }
                if (k.Kind != TokKind.Ws) item.Add(k);
            }
            return cols;
        }

        static void Add(List<(string, string)> cols, List<Tok> item)
        {
            if (item.Count < 2 || !item[0].IsName || !item[1].IsName) return;
            if (item[0].Kind == TokKind.Word && (item[0].Is("constraint") || item[0].Is("primary") || item[0].Is("foreign") || item[0].Is("unique") || item[0].Is("check") || item[0].Is("index"))) return;
            cols.Add((item[0].Text, item[1].Text.ToLowerInvariant()));
        }
    }
}
