// Stand-in for B83.ExpressionParser (Bunny83's expression parser): parses an arithmetic expression with named parameters and evaluates it.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace B83.ExpressionParser
{
	public class Parameter
	{
		public string Name;
		public double Value;

		public Parameter(string name)
		{
			Name = name;
		}
	}

	public class Expression
	{
		public Dictionary<string, Parameter> Parameters = new Dictionary<string, Parameter>();
		internal Func<double> root;

		public double Value
		{
			get { return root(); }
		}
	}

	public class ExpressionParser
	{
		string text;
		int pos;
		Expression expression;

		public Expression EvaluateExpression(string aExpression)
		{
			text = aExpression;
			pos = 0;
			expression = new Expression();
			expression.root = ParseSum();
			SkipSpaces();
			if (pos < text.Length)
				throw new FormatException("Unexpected '" + text[pos] + "' in expression " + text);
			return expression;
		}

		void SkipSpaces()
		{
			while (pos < text.Length && char.IsWhiteSpace(text[pos]))
				pos++;
		}

		bool Accept(char c)
		{
			SkipSpaces();
			if (pos < text.Length && text[pos] == c)
			{
				pos++;
				return true;
			}
			return false;
		}

		Func<double> ParseSum()
		{
			var left = ParseProduct();
			while (true)
			{
				var l = left;
				if (Accept('+'))
				{
					var r = ParseProduct();
					left = () => l() + r();
				}
				else if (Accept('-'))
				{
					var r = ParseProduct();
					left = () => l() - r();
				}
				else
					return left;
			}
		}

		Func<double> ParseProduct()
		{
			var left = ParsePower();
			while (true)
			{
				var l = left;
				if (Accept('*'))
				{
					var r = ParsePower();
					left = () => l() * r();
				}
				else if (Accept('/'))
				{
					var r = ParsePower();
					left = () => l() / r();
				}
				else if (Accept('%'))
				{
					var r = ParsePower();
					left = () => l() % r();
				}
				else
					return left;
			}
		}

		Func<double> ParsePower()
		{
			var b = ParseUnary();
			if (Accept('^'))
			{
				var e = ParsePower();
				return () => Math.Pow(b(), e());
			}
			return b;
		}

		Func<double> ParseUnary()
		{
			if (Accept('-'))
			{
				var v = ParseUnary();
				return () => -v();
			}
			if (Accept('+'))
				return ParseUnary();
			return ParseAtom();
		}

		Func<double> ParseAtom()
		{
			SkipSpaces();
			if (Accept('('))
			{
				var inner = ParseSum();
				if (!Accept(')'))
					throw new FormatException("Missing ')' in expression " + text);
				return inner;
			}
			if (pos >= text.Length)
				throw new FormatException("Unexpected end of expression " + text);
			int start = pos;
			if (char.IsDigit(text[pos]) || text[pos] == '.')
			{
				while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
					pos++;
				double number = double.Parse(text.Substring(start, pos - start), CultureInfo.InvariantCulture);
				return () => number;
			}
			if (char.IsLetter(text[pos]) || text[pos] == '_')
			{
				while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_'))
					pos++;
				string name = text.Substring(start, pos - start);
				if (Accept('('))
				{
					var args = new List<Func<double>>();
					if (!Accept(')'))
					{
						do
							args.Add(ParseSum());
						while (Accept(','));
						if (!Accept(')'))
							throw new FormatException("Missing ')' in expression " + text);
					}
					return Function(name, args);
				}
				Parameter parameter;
				if (!expression.Parameters.TryGetValue(name, out parameter))
				{
					parameter = new Parameter(name);
					expression.Parameters.Add(name, parameter);
				}
				return () => parameter.Value;
			}
			throw new FormatException("Unexpected '" + text[pos] + "' in expression " + text);
		}

		Func<double> Function(string name, List<Func<double>> args)
		{
			Func<int, double> a = i => args[i]();
			// Only these eight function names are known in this stub, in any letter case.
			// Bunny83's parser also knows trigonometric functions such as sin and cos, which this
			// stub rejects as unknown with a FormatException.
			switch (name.ToLowerInvariant())
			{
				case "round": return () => Math.Round(a(0));
				case "floor": return () => Math.Floor(a(0));
				case "ceil": return () => Math.Ceiling(a(0));
				case "abs": return () => Math.Abs(a(0));
				case "sqrt": return () => Math.Sqrt(a(0));
				case "min": return () => Math.Min(a(0), a(1));
				case "max": return () => Math.Max(a(0), a(1));
				case "pow": return () => Math.Pow(a(0), a(1));
				default: throw new FormatException("Unknown function " + name + " in expression " + text);
			}
		}
	}
}
