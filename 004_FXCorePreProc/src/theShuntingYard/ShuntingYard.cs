using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace theShuntingYard {

    /// <summary>Provides tokenize and parse mechanisms for general expressions.</summary>
    class ShuntingYard {
        /// <summary>
        /// Static, so calling set_bloud on any instance turns on tracing for every instance, and
        /// nothing turns it off again.
        /// </summary>
        static bool bloud = false;

        /// <summary>A lexical token.</summary>
        public struct Token {

            /// <summary>Gets or sets the token type.</summary>
            public TokenType Type { get; set; }

            /// <summary>Gets or sets the token value.</summary>
            public string Value { get; set; }

            /// <summary>Outputs a readable version of this token.</summary>
            public override string ToString() => $"{Type}: {Value}";

            /// <summary>Constructor.</summary>
            public Token(TokenType type, string value) { Type = type; Value = value; }

        }
		/// <summary>Basic lexical element types.</summary>
		public enum TokenType { /// <summary>Constant number.</summary>
			/// <summary>
			/// The Number and Variable types can span several characters; the other types are
			/// emitted one character per token.
			/// </summary>
			Number, /// <summary>Variable designation starts with a letter and has letters and numbers only.</summary>
			Variable, /// <summary>Open paren</summary>
			OpenParen, /// <summary>Close paren</summary>
			CloseParen, /// <summary>Operator single char.</summary>
			Operator, /// <summary>Comma whitespace.</summary>
			Comma, /// <summary>Blank space.</summary>
			WhiteSpace, /// <summary>Unary minus to help parse the difference between it and binary minus.</summary>
			UnaryMin,
			/// <summary>Not a type it is a placeholder for invalid characters in the stream.</summary>
			Invalid
		};

		/// <summary>Retrieves a character's token type.</summary>
		/// <param name="ch">The character.</param>
		/// <returns>The type.</returns>
		private TokenType DetermineType(char ch) {
            if (char.IsLetter(ch))			return TokenType.Variable;
			if (var_ext.Contains(ch))		return TokenType.Variable;
			if (char.IsDigit(ch))			return TokenType.Number;
			if (ch.Equals('.'))				return TokenType.Number;
            if (char.IsWhiteSpace(ch))		return TokenType.WhiteSpace;
			if (ch.Equals(','))				return TokenType.Comma;
			if (ch.Equals('('))				return TokenType.OpenParen;
			if (ch.Equals(')'))				return TokenType.CloseParen;
			// Operators are single characters looked up in the operators table, so an operator
			// made of two characters becomes two tokens.
			if (operators.ContainsKey(Convert.ToString(ch))) return TokenType.Operator;
			return TokenType.Invalid;
        }

		/// <summary> Sets a boolean forcing the system to be noisy about analysis progress.</summary>
		public bool set_bloud() {
			bloud = true;
			return true;
		}

		/// <summary>Converts a text stream into its lexical elements.</summary>
		/// <param name="reader">The <see cref="TextReader"/>.</param>
		/// <returns>Enumerable of <see cref="Token"/> elements.</returns>
		public IEnumerable<Token> Tokenize(TextReader reader) {

			var token = new StringBuilder();
			// The start of input counts as whitespace, so a leading '-' is read as unary minus.
			var lastType = TokenType.WhiteSpace;
			int i;
			while ((i = reader.Read()) != -1) {
				var ch = (char)i;
				if (bloud) { Console.WriteLine("T Checking " + ch + Environment.NewLine); }
				var currType = DetermineType(ch);
				// Whitespace and commas are never appended; they only end the token being
				// collected.
				if (!currType.Equals(TokenType.WhiteSpace) && !currType.Equals(TokenType.Comma)) {
					//These will collect multiple characters into tokens, others are processed below 
					if (currType.Equals(TokenType.Number) && (lastType.Equals(TokenType.Variable) || lastType.Equals(TokenType.Number))) { currType = lastType; }
					if (bloud) { Console.WriteLine("T Appending " + ch + " : " + currType + Environment.NewLine); }
					token.Append(ch);
					var peek = reader.Peek();
					// End of input counts as whitespace, so the last collected token is still
					// emitted.
					var last = ((peek != -1) ? DetermineType((char)peek) : TokenType.WhiteSpace);
					// A digit following a name is treated as part of the name, so the token is not
					// cut before the digit.
					if (currType.Equals(TokenType.Variable) && last.Equals(TokenType.Number)) { last = currType; }
					if (ch.Equals('-')) { // Single out unary minus
						if (bloud) { Console.WriteLine("T Found a - " + token + " : " + currType + Environment.NewLine); }
						// lastType holds the last non-space type, so "a - b" is binary minus while
						// "(-b", "*-b" or a leading "-b" give UnaryMin.
						if (lastType.Equals(TokenType.Operator) || lastType.Equals(TokenType.WhiteSpace) || lastType.Equals(TokenType.OpenParen)) {
							currType = TokenType.UnaryMin;
						}
					}
					lastType = currType;
					// A token is emitted as soon as the next character has a different type; for
					// "12+3", '1' is held, "12" is emitted before '+', and then '+' and "3"
					// follow.
					if (!currType.Equals(last)) {
						if (currType.Equals(TokenType.Number) && last.Equals(TokenType.Variable)) {
							currType = TokenType.Variable;
							lastType = TokenType.Variable;
						} else { //Variable names may have numbers
							if (bloud) { Console.WriteLine("T Returning " + token + " : " + currType + Environment.NewLine); }
							yield return new Token(currType, token.ToString());
							token.Clear();
						}
					} else {
						// Parens and operators are emitted even when the next character has the
						// same type, so "((" yields two tokens.
						if (currType.Equals(TokenType.OpenParen) || currType.Equals(TokenType.CloseParen)) { // Always a single element token
							if (bloud) { Console.WriteLine("T Returning " + token + " : " + currType + Environment.NewLine); }
							yield return new Token(currType, token.ToString());
							token.Clear();
						}
						if (currType.Equals(TokenType.Operator)) { // Always a single element token
							yield return new Token(currType, token.ToString());
							token.Clear();
						}
					}

				}
			}

		}


		/// <summary> Operator definition, precedence and right associativity.</summary>
		struct Operator { 
			public string Name { get; set; }
			public int Precedence { get; set; }
			public bool RightAssociative { get; set; }
		}

		/// <summary>
		/// '|' and '&amp;' bind loosest, so "1+2&amp;3" is evaluated as (1+2)&amp;3.
		/// </summary>
		IDictionary<string, Operator> operators = new Dictionary<string, Operator>() {
			{"|",  new Operator { Name = "|", Precedence = 0 } },
			{"&",  new Operator { Name = "&", Precedence = 0 } },
			{"+",  new Operator { Name = "+", Precedence = 1 } },
			{"-",  new Operator { Name = "-", Precedence = 1 } },
			{"*",  new Operator { Name = "*", Precedence = 2 } },
			{"/",  new Operator { Name = "/", Precedence = 2 } },
			{"^",  new Operator { Name = "/", Precedence = 3, RightAssociative = true } }
		};

		/// <summary>
		/// These characters may start or extend a variable name just like letters.
		/// </summary>
		List<char> var_ext = new List<char>(){'!','#','_'};

		/// <summary>
		/// True when the stacked operator op2 must be output before op1 is pushed; left-associative
		/// ops pop equal precedence ("2-3-4" gives 2 3 - 4 -), while '^' pops only higher, so
		/// "2^3^2" groups to the right.
		/// </summary>
		bool CompareOperators(Operator op1, Operator op2) =>
			op1.RightAssociative
			? op1.Precedence < op2.Precedence
			: op1.Precedence <= op2.Precedence;

		bool CompareOperators(string op1, string op2) => CompareOperators(operators[op1], operators[op2]);


		/// <summary>Given a list of tokens from Tokenize, place them into Polish order for easy analysis.</summary>
		/// <param name="tokens">The tokens from Tokenize.</param>
		/// <returns>Enumerable of tokens in polish order.</returns>
		public IEnumerable<Token> ShuntingYardParse(IEnumerable<Token> tokens) {

			var stack = new Stack<Token>();
			StringBuilder equ_line = new StringBuilder();

			foreach (var tok in tokens) {
				equ_line.Append(tok.Value.ToString());
				switch(tok.Type) {
					// Invalid tokens are passed through unchanged; Solve acts only on Number,
					// UnaryMin and Operator tokens and skips the rest.
					case TokenType.Number: case TokenType.Variable: case TokenType.Invalid:
						if (bloud) { Console.WriteLine("P Returning " + tok.Value + Environment.NewLine); }
						yield return tok;
						break;
					case TokenType.UnaryMin:
						stack.Push(tok);
						break;
					case TokenType.Operator:
						// A pending unary minus on top is output first; stacked operators below it
						// are then compared as usual.
						if (stack.Any() && stack.Peek().Type.Equals(TokenType.UnaryMin)) {
							yield return stack.Pop();
						}
						// The loop stops at any non-operator, so an open paren shields the
						// operators beneath it.
						while (stack.Any() && stack.Peek().Type.Equals(TokenType.Operator) && CompareOperators(tok.Value, stack.Peek().Value)) {
							if (bloud) { Console.WriteLine("P Popping " + stack.Peek().Value + Environment.NewLine); }
							yield return stack.Pop();
						}
						if (bloud) { Console.WriteLine("P Pushing " + tok.Value + Environment.NewLine); }
						stack.Push(tok);
						break;
					case TokenType.OpenParen:
						if (bloud) { Console.WriteLine("P Pushing " + tok.Value + Environment.NewLine); }
						stack.Push(tok);
						break;
					case TokenType.CloseParen:
						if (bloud) { Console.WriteLine("P Got a closing ) tossing it and now popping stack" + Environment.NewLine); }
						// Everything back to the matching "(" is output; the paren itself is
						// discarded and never reaches the output.
						while (stack.Any() && !stack.Peek().Value.Equals("(")) {
							if (bloud) { Console.WriteLine("P Popping " + stack.Peek().Value + Environment.NewLine); }
							yield return stack.Pop();
						}
						if (stack.Any()) {
							if (bloud) { Console.WriteLine("P Popping should be an opening ( " + stack.Peek().Value  + Environment.NewLine); }
							stack.Pop();
						} else {
							// A ')' with no "(" on the stack ends the whole process with exit code
							// 1.
							Console.WriteLine(Environment.NewLine + "Mismatched parentheses, missing open parenthesis in " + equ_line.ToString());
							System.Environment.Exit(1);
						}
						break;
					default:
						Console.WriteLine(Environment.NewLine + "Equation parse error on token " + tok.Value.ToString() + " in " + equ_line.ToString());
						System.Environment.Exit(1);
						break;

				}
			}

			while (stack.Any()) {
				if (bloud) { Console.WriteLine("Popping remaining stack " + stack.Peek().Value + Environment.NewLine); }	
				var ret = stack.Pop();
				// Any paren still on the stack at the end means a "(" was never closed.
				if (ret.Type.Equals(TokenType.OpenParen) || ret.Type.Equals(TokenType.CloseParen)) {
					Console.WriteLine(Environment.NewLine + "Mismatched parentheses in " + equ_line.ToString());
					System.Environment.Exit(1);
				}
				yield return ret;
			}
		}

		/// <summary>Solves a polish-ordered stack of tokens.</summary>
		/// <param name="thelist">The list of tokens in polish order.</param>
		/// <returns>a decimal solution.</returns>
		public decimal Solve(List<Token> thelist) { 

			var stack = new Stack<decimal>();
			decimal token;

			foreach(var tok in thelist) {
				if (tok.Type.Equals(TokenType.Number)) {
					if (bloud) { Console.WriteLine("S Decimal parsing " + tok.Value); }
					// decimal.Parse follows the invariant number format and throws on text
					// it cannot read.
					stack.Push(decimal.Parse(tok.Value, System.Globalization.CultureInfo.InvariantCulture));
					if (bloud) { Console.WriteLine("S Pushing " + tok.Value + Environment.NewLine); }
				}
				if (tok.Type.Equals(TokenType.UnaryMin)) {
					if (bloud) { Console.WriteLine("S Evaluating " + tok.Type.ToString()); }
					if (bloud) { Console.WriteLine("S Popping x "); }
					decimal y = stack.Pop();
					if (bloud) { Console.WriteLine("S Popped " + y.ToString()); }
					token = -y;
					stack.Push(token);
				}
				if (tok.Type.Equals(TokenType.Operator)) {
					if (bloud) { Console.WriteLine("S Evaluating Operator " + tok.Value.ToString()); }
					if (tok.Value.Equals("|")) {
						if (bloud) { Console.WriteLine("S Evaluating " + tok.Value.ToString()); }
						// Bitwise operators drop any fraction; a value outside the int range
						// throws OverflowException.
						int x = (int)stack.Pop();
						int y = (int)stack.Pop();
						token = (decimal)(x | y);
						stack.Push(token);
					}
					if (tok.Value.Equals("&")) {
						int x = (int)stack.Pop();
						int y = (int)stack.Pop();
						token = (decimal)(x & y);
						stack.Push(token);
					}
					if (tok.Value.Equals("+")) {
						decimal x = stack.Pop();
						decimal y = stack.Pop();
						token = x + y;
						stack.Push(token);
					}
					if (tok.Value.Equals("-")) {
						decimal x = stack.Pop();
						decimal y = stack.Pop();
						// The right operand is popped first, so "8 2 -" gives 8 - 2 = 6 and "8 2
						// /" gives 4.
						token = y - x;
						stack.Push(token);
					}
					if (tok.Value.Equals("*")) {
						decimal x = stack.Pop();
						decimal y = stack.Pop();
						token = x * y;
						stack.Push(token);
					}
					if (tok.Value.Equals("/")) {
						decimal x = stack.Pop();
						decimal y = stack.Pop();
						token = y / x;
						stack.Push(token);
					}
					if (tok.Value.Equals("^")) {
						if (bloud) { Console.WriteLine("S Popping x "); }
						decimal x = stack.Pop();
						if (bloud) { Console.WriteLine("S Popped " + x.ToString()); }
						
						if (bloud) { Console.WriteLine("S Popping y "); }
						decimal y = stack.Pop();
						if (bloud) { Console.WriteLine("S Popped " + y.ToString()); }
						
						// Power is computed in double, so decimal precision is lost; a result
						// outside the decimal range or NaN throws OverflowException.
						token = (decimal)Math.Pow((double)y, (double)x);
						stack.Push(token);
					}
					
				}
			}
			// The result is the top of the stack; an empty stack throws InvalidOperationException.
			return stack.Peek();
		}

    }

}
