using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace theLineParse {
    internal class LineParse {
        /// <summary>
        /// Pairs a token kind with its text; ToString renders it as, for example, "Param: x".
        /// </summary>
        public struct Token {
            public TokenType Type { get; set;}
            public string Value { get; set;}

            public override string ToString() {
                return $"{Type}: {Value}";
            }

            public Token(TokenType type, string value) {
                this.Type = type;
                this.Value = value;

            }
        }

        /// <summary>
        /// Tokenize only yields tokens of type Mnemonic, Param, Directive, Label, LibCall,
        /// FuncCall, LineComment and BlockComment; several other members are character classes
        /// returned by DetermineType or values Tokenize keeps in lastType.
        /// </summary>
        public enum TokenType {
           Character,
           WhiteSpace,
           OpenParen,
           CloseParen,
           Semicolon,
           LibCall,
           Period,
           FuncCall,
           Param,
           Slash,
           Aster,
           Comment,
           LineComment,
           BlockComment,
           Directive,
           Mnemonic,
           Colon,
           Label,
           Empty,
           EOL,
        }

        /// <summary>
        /// Checks run in order, so letters, digits and the var_ext characters are word characters,
        /// a comma counts as whitespace so it separates parameters, and any unlisted character such
        /// as '$' falls through to Character.
        /// </summary>
        TokenType DetermineType(Char ch) {

            if(Char.IsLetter(ch)) {
                return TokenType.Character;
            }
            
            if(var_ext.Contains(ch)) {
                return TokenType.Character;
            }

            if(Char.IsDigit(ch)) {
                return TokenType.Character;
            }

            if(ch == '@') {
                return TokenType.LibCall;
            }
 
            if(ch == '.') {
                return TokenType.Period;
            }

            if(Char.IsWhiteSpace(ch)) {
                return TokenType.WhiteSpace;
            }

            if(ch == ',') {
                return TokenType.WhiteSpace;
            }

            if(ch == ';') {
                return TokenType.Semicolon;
            }

            if(ch == ':') {
                return TokenType.Colon;
            }

            if(ch == '(') {
                return TokenType.OpenParen;
            }

            if(ch == ')') {
                return TokenType.CloseParen;
            }

            if(ch == '/') {
                return TokenType.Slash;
            }

            if(ch == '*') {
                return TokenType.Aster;
            }

            if(ch.ToString().Length == 0) {
                return TokenType.Empty;
            }

            return TokenType.Character;
        }

        /// <summary>
        /// Static trace switch: once set_bloud turns it on, every instance writes its per-character
        /// decisions to the console, and nothing in this class sets it back to false.
        /// </summary>
        private static bool bloud = false;
        /// <summary>
        /// Static, so a comment left open when one input ends is still open when the next Tokenize
        /// run starts.
        /// </summary>
        private static bool InComment = false;
        private static string CommentToken = "";
        /// <summary>
        /// Extra characters that DetermineType treats as part of a word.
        /// </summary>
        private List<Char> var_ext = ['!', '#', '_'];

        public bool set_bloud() {
            bloud = true;
            return true;
        } 

        /// <summary>
        /// This is a lazy iterator: characters are read and the static comment state changes only
        /// as the caller enumerates, and tokens are yielded in input order.
        /// </summary>
        public IEnumerable<Token> Tokenize(TextReader reader) {
            StringBuilder token = new StringBuilder();
            // Starting as WhiteSpace makes the first word a fresh word rather than a continuation
            // of a mnemonic, directive or call.
            TokenType lastType = TokenType.WhiteSpace;
            // Stays true until the first bare word is taken as the mnemonic or a leading period is
            // seen; a label does not clear it, so "loop: MOV a" still gives Mnemonic "MOV".
            bool first = true;
            int nextCh;
            while((nextCh = reader.Read()) != -1) {
                int pc = reader.Peek();
                // EOL here only marks that Peek found no further character; DetermineType never
                // returns it, so npType == EOL means the current character is the last one.
                TokenType npType = pc != -1 ? DetermineType((char)pc) : TokenType.EOL;
                char ch = (char)nextCh;
                if(bloud) {
                    Console.WriteLine("P Checking " + ch.ToString());
                }
                TokenType currType = DetermineType(ch);
                if(bloud) {
                    Console.WriteLine("Type " + currType.ToString());
                }
                if(bloud) {
                    Console.WriteLine("Next Type " + npType.ToString());
                }
                // Fast path: word characters, including '@' and '*', go into the buffer unless
                // they are the last character or a comment is open, so the branches below see only
                // delimiters, the final character, or comment text.
                if(currType != TokenType.WhiteSpace && currType != TokenType.Period &&
                    currType != TokenType.OpenParen && currType != TokenType.CloseParen &&
                    currType != TokenType.Slash && currType != TokenType.Semicolon && 
                    currType != TokenType.Colon && npType != TokenType.EOL && 
                    !InComment) {
                    token.Append(ch);
                    continue ;
                }
                if(!InComment) {
                    // A period after "@name" ends a library name; otherwise it stays inside the
                    // word.
                    if(currType == TokenType.Period) {
                        if(token.Length > 0) {
                            // Example "@lib.func(x)": the buffer "@lib" is yielded as LibCall
                            // "lib" with the '@' stripped.
                            if(token[0].ToString() == "@") {
                                yield return new Token(TokenType.LibCall,
                                    token.ToString().Substring(1, token.Length-1));
                                if(bloud) {
                                    Console.WriteLine("Returning libcall " + token.ToString());
                                }
                                token.Clear();
                                lastType = TokenType.LibCall;
                            } else if(lastType == TokenType.FuncCall || lastType == TokenType.Mnemonic || lastType == TokenType.Directive) {
                                token.Append(ch);
                                continue;
                            } else {
                                token.Append(ch);
                                lastType = currType;
                            }
                        } else {
                            // An empty buffer means the word starts with a period, which the
                            // whitespace branch later turns into a Directive or a numeric Param;
                            // clearing first stops a later bare word from becoming a mnemonic.
                            if(bloud) {
                                Console.WriteLine("First char period " + token.ToString());
                            }
                            token.Append(ch);
                            first = false;
                            if(lastType != TokenType.FuncCall) {
                                lastType = currType;
                            }
                        }
                    } else if(currType == TokenType.Slash) {
                        // A second consecutive slash opens a line comment that runs to the end of
                        // the input.
                        if(lastType == TokenType.Slash) {
                            token.Append(ch);
                            InComment = true;
                            lastType = TokenType.LineComment;
                        } else if(npType == TokenType.Aster) {
                            token.Append(ch);
                            CommentToken += ch.ToString();
                            InComment = true;
                            lastType = TokenType.BlockComment;
                        } else {
                            token.Append(ch);
                            lastType = currType;
                        }
                    } else if(currType == TokenType.Semicolon) {
                        token.Append(ch);
                        InComment = true;
                        lastType = TokenType.LineComment;
                        // When ';' is the last character the comment branch will never see it, so
                        // it is yielded here as LineComment ";".
                        if(npType == TokenType.EOL) {
                            yield return new Token(TokenType.LineComment, token.ToString());
                            if(bloud) {
                                Console.WriteLine("Returning comment " + token.ToString());
                            }
                            token.Clear();
                            lastType = TokenType.WhiteSpace;
                            InComment = false;
                        }
                    } else if(currType == TokenType.Aster) {
                        token.Append(ch);
                        if(lastType == TokenType.Slash) {
                            InComment = true;
                            lastType = TokenType.BlockComment;
                        } else {
                            lastType = currType;
                        }
                    } else if(currType == TokenType.OpenParen) {
                        // Continuing "@lib.func(x)": with lastType LibCall, the buffer "func" is
                        // yielded as FuncCall and the parenthesis itself is dropped.
                        if(lastType == TokenType.LibCall) {
                            yield return new Token(TokenType.FuncCall,
                                token.ToString());
                            if(bloud) {
                                Console.WriteLine("Returning funccall " + token.ToString());
                            }
                            token.Clear();
                            lastType = TokenType.FuncCall;
                        } else {
                            lastType = currType;
                            token.Append(ch);
                        }
                    } else if(currType == TokenType.CloseParen) {
                        // Inside a call, ')' yields the pending argument, so "(x)" gives Param
                        // "x"; "()" yields nothing, and lastType returns to WhiteSpace.
                        if(lastType == TokenType.FuncCall) {
                            if(token.Length > 0) {
                                yield return new Token(TokenType.Param,
                                    token.ToString());
                                if(bloud) {
                                    Console.WriteLine("Returning param " + token.ToString());
                                }
                            } else {
                                if(bloud) {
                                    Console.WriteLine("No parameters");
                                }
                            }
                            token.Clear();
                            lastType = TokenType.WhiteSpace;

                        } else {    
                            lastType = currType;
                            token.Append(ch);
                        }
                    } else if(currType == TokenType.Colon) {
                        // The colon stays in the text, so "loop:" is yielded as Label "loop:".
                        token.Append(ch);
                        yield return new Token(TokenType.Label, token.ToString());
                        if(bloud) {
                            Console.WriteLine("Returning label " + token.ToString());
                        }
                        token.Clear();
                        lastType = TokenType.WhiteSpace;
                   } else if(currType == TokenType.WhiteSpace ||
                        npType == TokenType.EOL) {
                        // On the last character of a word, the character belongs to the word, so
                        // it is appended before the word is classified.
                        if(currType != TokenType.WhiteSpace) {
                            token.Append(ch);
                        }
                        if(token.Length > 0) {
                            // Words that are not inside a call and not after a mnemonic or
                            // directive are classified by their shape: period-led words are
                            // directives or numbers, and bare words are the mnemonic or a
                            // parameter.
                            if(lastType != TokenType.FuncCall && 
                                lastType != TokenType.Mnemonic &&
                                lastType != TokenType.Directive) {
                                if(token[0].ToString() == ".") {
                                    // A token starting with a period and then a digit is numeric and becomes a
                                    // Param; otherwise it is a Directive.
                                    if(token.Length > 1 && char.IsDigit(token[1])) {
                                        yield return new Token(TokenType.Param,
                                            token.ToString());
                                        if(bloud) {
                                            Console.WriteLine("Returning parameter " + token.ToString());
                                        }
                                        token.Clear();
                                        lastType = TokenType.Param;
                                    } else {
                                        yield return new Token(TokenType.Directive,
                                            token.ToString());
                                        if(bloud) {
                                            Console.WriteLine("Returning directive " + token.ToString());
                                        }
                                        token.Clear();
                                        lastType = TokenType.Directive;
                                    }
                                } else {    
                                    // Only the first bare word of an input becomes the Mnemonic;
                                    // any later bare word reaching here is a Param.
                                    if(first) {
                                        currType = TokenType.Mnemonic;
                                        first = false;
                                    } else {
                                        currType = TokenType.Param;
                                    }
                                    yield return new Token(currType,
                                        token.ToString());
                                        if(bloud) {
                                            Console.WriteLine("Returning " + currType.ToString() + " " + token.ToString());
                                        }
                                    token.Clear();
                                    lastType = currType;
                                }
                            } else {
                                // lastType is left unchanged, so every further word after a
                                // mnemonic, directive or call is a Param; since commas arrive as
                                // whitespace, "@lib.f(x, y)" yields Params "x" and "y".
                                yield return new Token(TokenType.Param,
                                    token.ToString());
                                if(bloud) {
                                    Console.WriteLine("Returning param " + token.ToString());
                                }
                                token.Clear();
                            }
                        } 
                    } else {
                        token.Append(ch);
                    }
                } else {
                    if(bloud) {
                        Console.WriteLine("In comment block <<<<<<<<<<<<<<<<");
                    }
                    if(currType != TokenType.EOL) {
                        token.Append(ch);
                        CommentToken += ch.ToString();
                    }
                    if(npType == TokenType.EOL) {
                        if(bloud) {
                            Console.WriteLine("Comment checking <<<<<<<<<<<<<<<<");
                        }
                        if(bloud) {
                            Console.WriteLine("token[0] " + token[0]);
                        }
                        if(currType == TokenType.Empty && token.Length == 0) {
                            CommentToken += Environment.NewLine;
                        }
                        
                        // A length above one keeps both Substring calls in range; a line comment
                        // is recognised by its ';' or '//' start or by having been opened in this
                        // run.
                        if(token.Length > 1) {
                            if(token[0].ToString() == ";" ||
                                token.ToString().Substring(0,2) == "//" ||
                                lastType == TokenType.LineComment) {
                                yield return new Token(TokenType.LineComment, token.ToString());
                                if(bloud) {
                                    Console.WriteLine("Returning comment " + token.ToString());
                                }
                                token.Clear();
                                lastType = TokenType.WhiteSpace;
                                InComment = false;
                                CommentToken = "";
                            } else {
                                if(bloud) {
                                    Console.WriteLine("Checking block comment end");
                                }
                                if(token.ToString().Substring(token.Length-2, 2) == "*/") {
                                    if(bloud) {
                                        Console.WriteLine("Returning comment 1" + CommentToken);
                                    }
                                    yield return new Token(TokenType.BlockComment, CommentToken);
                                    if(bloud) {
                                        Console.WriteLine("Returning comment 2" + CommentToken);
                                    }
                                    token.Clear();
                                    lastType = TokenType.BlockComment;
                                    InComment = false;
                                    CommentToken = "";
                                } else {
                                    if(bloud) {
                                        Console.WriteLine("Adding EOL to comment");
                                    }
                                    CommentToken += Environment.NewLine;
                                }
                            }
                        } else {
                            // A one-character comment input is yielded as a line comment only if
                            // it is ';'; any other single character is kept as block-comment text
                            // followed by a newline.
                            if(token.Length == 1) {
                                if(token[0].ToString() == ";") {
                                    yield return new Token(TokenType.LineComment, token.ToString());
                                    if(bloud) {
                                        Console.WriteLine("Returning comment " + token.ToString());
                                    }
                                    token.Clear();
                                    lastType = TokenType.LineComment;
                                    InComment = false;
                                    CommentToken = "";
                                    continue;
                                }
                            }
                            CommentToken += Environment.NewLine;
                        }
                    }
                }
            }
            // Text that no delimiter closed becomes a Param; for "MOV a." the period is appended
            // after the mnemonic and the loop ends, giving Param "a.".
            if(token.Length != 0 & !InComment) {
                yield return new Token(TokenType.Param, token.ToString());
                if(bloud) {
                    Console.WriteLine("Returning left over stuff " + token.ToString());
                }
                token.Clear();
                lastType = TokenType.EOL;
                InComment = false;
                CommentToken = "";
            }

        }

    }
}
