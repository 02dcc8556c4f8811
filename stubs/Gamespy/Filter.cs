// Stands in for the query language of GameSpy's servers: the SQL-like filter text that searches of
// cloud-storage records and of matchmaking hosts pass ("Level > 0", "hostname like '%GameSpy%'",
// "email = 'a' or uniqueNick = 'b'"), and the sort text of record searches ("Level desc").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Gamespy.Net
{
	/// <summary>
	/// A parsed filter: comparisons (=, ==, !=, &lt;&gt;, &lt;, &gt;, &lt;=, &gt;=), LIKE with % and _,
	/// IS [NOT] NULL, joined by AND, OR, NOT and parentheses. Names are looked up without regard to
	/// case; two values that both read as numbers compare as numbers, others as text without regard
	/// to case; a missing value matches no comparison.
	/// </summary>
	internal sealed class Filter
	{
		readonly Func<Func<string, string>, bool> test;

		Filter(Func<Func<string, string>, bool> test) { this.test = test; }

		/// <summary>Parses the filter; an empty one matches everything. Throws FormatException on bad text.</summary>
		internal static Filter Parse(string text)
		{
			if (string.IsNullOrWhiteSpace(text))
				return new Filter(values => true);
			Parser p = new Parser(Tokenize(text));
			Func<Func<string, string>, bool> root = p.Or();
			if (p.pos != p.tokens.Count)
				throw new FormatException("Unexpected '" + p.tokens[p.pos].text + "' in filter: " + text);
			return new Filter(root);
		}

		internal bool Matches(Func<string, string> values) { return test(values); }

		internal static int CompareValues(string a, string b)
		{
			if (a == null || b == null)
				return a == null ? (b == null ? 0 : -1) : 1;
			double x, y;
			if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out x) && double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out y))
				return x.CompareTo(y);
			return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Parses a sort: names, each with an optional "asc" or "desc", separated by commas.</summary>
		internal static Comparison<Func<string, string>> ParseSort(string text)
		{
			List<KeyValuePair<string, bool>> keys = new List<KeyValuePair<string, bool>>();
			if (!string.IsNullOrWhiteSpace(text))
			{
				foreach (string part in text.Split(','))
				{
					string[] words = part.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
					if (words.Length == 0 || words.Length > 2 || !Regex.IsMatch(words[0], "^[A-Za-z_][A-Za-z0-9_]*$"))
						throw new FormatException("Bad sort: " + text);
					bool descending = false;
					if (words.Length == 2)
					{
						if (words[1].Equals("desc", StringComparison.OrdinalIgnoreCase))
							descending = true;
						else if (!words[1].Equals("asc", StringComparison.OrdinalIgnoreCase))
							throw new FormatException("Bad sort: " + text);
					}
					keys.Add(new KeyValuePair<string, bool>(words[0], descending));
				}
			}
			return (a, b) =>
			{
				foreach (KeyValuePair<string, bool> key in keys)
				{
					int c = CompareValues(a(key.Key), b(key.Key));
					if (c != 0)
						return key.Value ? -c : c;
				}
				return 0;
			};
		}

		// ---- reading the text ----

		enum Kind { Name, Text, Number, Symbol }

		sealed class Token
		{
			public Kind kind;
			public string text;
			public bool Is(string word) { return (kind == Kind.Name || kind == Kind.Symbol) && text.Equals(word, StringComparison.OrdinalIgnoreCase); }
		}

		static List<Token> Tokenize(string s)
		{
			List<Token> tokens = new List<Token>();
			int i = 0;
			while (i < s.Length)
			{
				char c = s[i];
				if (char.IsWhiteSpace(c))
				{
					i++;
				}
				else if (c == '\'')
				{
					StringBuilder sb = new StringBuilder();
					i++;
					while (true)
					{
						if (i >= s.Length)
							throw new FormatException("Unclosed text in filter: " + s);
						if (s[i] == '\'')
						{
							if (i + 1 < s.Length && s[i + 1] == '\'')
							{
								sb.Append('\'');
								i += 2;
								continue;
							}
							i++;
							break;
						}
						sb.Append(s[i++]);
					}
					tokens.Add(new Token { kind = Kind.Text, text = sb.ToString() });
				}
				else if (char.IsDigit(c) || (c == '-' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
				{
					int start = i++;
					while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.'))
						i++;
					tokens.Add(new Token { kind = Kind.Number, text = s.Substring(start, i - start) });
				}
				else if (char.IsLetter(c) || c == '_')
				{
					int start = i++;
					while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_'))
						i++;
					tokens.Add(new Token { kind = Kind.Name, text = s.Substring(start, i - start) });
				}
				else
				{
					string two = i + 1 < s.Length ? s.Substring(i, 2) : null;
					if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "==")
					{
						tokens.Add(new Token { kind = Kind.Symbol, text = two });
						i += 2;
					}
					else if ("=<>()".IndexOf(c) >= 0)
					{
						tokens.Add(new Token { kind = Kind.Symbol, text = c.ToString() });
						i++;
					}
					else
					{
						throw new FormatException("Unexpected '" + c + "' in filter: " + s);
					}
				}
			}
			return tokens;
		}

		sealed class Parser
		{
			public readonly List<Token> tokens;
			public int pos;

			public Parser(List<Token> tokens) { this.tokens = tokens; }

			Token Peek { get { return pos < tokens.Count ? tokens[pos] : null; } }

			bool Accept(string word)
			{
				if (Peek != null && Peek.Is(word))
				{
					pos++;
					return true;
				}
				return false;
			}

			Token Next()
			{
				if (pos >= tokens.Count)
					throw new FormatException("The filter ends too soon");
				return tokens[pos++];
			}

			public Func<Func<string, string>, bool> Or()
			{
				Func<Func<string, string>, bool> left = And();
				while (Accept("or"))
				{
					Func<Func<string, string>, bool> l = left, r = And();
					left = v => l(v) || r(v);
				}
				return left;
			}

			Func<Func<string, string>, bool> And()
			{
				Func<Func<string, string>, bool> left = Not();
				while (Accept("and"))
				{
					Func<Func<string, string>, bool> l = left, r = Not();
					left = v => l(v) && r(v);
				}
				return left;
			}

			Func<Func<string, string>, bool> Not()
			{
				if (Accept("not"))
				{
					Func<Func<string, string>, bool> inner = Not();
					return v => !inner(v);
				}
				if (Accept("("))
				{
					Func<Func<string, string>, bool> inner = Or();
					if (!Accept(")"))
						throw new FormatException("A '(' is not closed in the filter");
					return inner;
				}
				return Comparison();
			}

			Func<Func<string, string>, string> Operand()
			{
				Token t = Next();
				if (t.kind == Kind.Name)
				{
					string name = t.text;
					return v => v(name);
				}
				if (t.kind == Kind.Text || t.kind == Kind.Number)
				{
					string text = t.text;
					return v => text;
				}
				throw new FormatException("Unexpected '" + t.text + "' in filter");
			}

			Func<Func<string, string>, bool> Comparison()
			{
				Func<Func<string, string>, string> left = Operand();
				if (Accept("is"))
				{
					bool negate = Accept("not");
					if (!Accept("null"))
						throw new FormatException("IS must be followed by NULL in the filter");
					return v => (left(v) == null) != negate;
				}
				bool not = Accept("not");
				if (Accept("like"))
				{
					Func<Func<string, string>, string> pattern = Operand();
					return v =>
					{
						string value = left(v), p = pattern(v);
						if (value == null || p == null)
							return false;
						string regex = "^" + Regex.Escape(p).Replace("%", ".*").Replace("_", ".") + "$";
						return Regex.IsMatch(value, regex, RegexOptions.IgnoreCase | RegexOptions.Singleline) != not;
					};
				}
				if (not)
					throw new FormatException("NOT must be followed by LIKE here in the filter");
				Token op = Next();
				Func<Func<string, string>, string> right = Operand();
				Func<int, bool> holds;
				switch (op.text)
				{
					case "=": case "==": holds = c => c == 0; break;
					case "!=": case "<>": holds = c => c != 0; break;
					case "<": holds = c => c < 0; break;
					case ">": holds = c => c > 0; break;
					case "<=": holds = c => c <= 0; break;
					case ">=": holds = c => c >= 0; break;
					default: throw new FormatException("Unexpected '" + op.text + "' in filter");
				}
				return v =>
				{
					string a = left(v), b = right(v);
					return a != null && b != null && holds(CompareValues(a, b));
				};
			}
		}
	}
}
