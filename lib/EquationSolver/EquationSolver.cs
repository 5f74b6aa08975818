/*
 * Compiles a text expression into a list of Operator steps for the caller to run. Parse normalizes
 * the text, and Tokenize splits it against the caller's permitted input and function names. The
 * Parser then builds a tree by recursive descent, checking every operator and bracket against the
 * permitted symbols. IsValid stops there. Solve also renumbers the used inputs, has the Generator
 * emit the tree's steps children first with reusable scratch slots and constants folded, and
 * rewrites the expression with indexed placeholders. The two lookup tables are static state shared
 * by all calls and built on first use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using GeneralItems.Classes.Operations;
using GeneralItems.Enums;

namespace EquationSolver
{
    /// <summary>
    /// Reads an expression over inputs, constants, the operators + - * / ^, brackets and
    /// functions written NAME(...), and turns it into Operator steps. Case and white space do
    /// not matter. ^ binds tightest (and from the right), then a leading minus, then * and /,
    /// then + and -.
    /// </summary>
    public static class EquationSolver
    {
        /// <summary>
        /// Upper-case function names to their operation; a name the caller permits but this table
        /// lacks is rejected by Tokenize.
        /// </summary>
        private static Dictionary<string, OperationTypes> functionTypes;
        /// <summary>
        /// Each one-character operator to its operation; Parse also checks this field for null to
        /// build both tables on first use.
        /// </summary>
        private static Dictionary<char, OperationTypes> symbolTypes;

        /// <summary>
        /// Builds the tables of the functions and operators the solver knows.
        /// </summary>
        public static void Initialize()
        {
            // Parse calls this itself while symbolTypes is null, so an explicit call only builds
            // the tables earlier; a second call replaces them with equal content.
            symbolTypes = new Dictionary<char, OperationTypes>()
            {
                { '+', OperationTypes.ADD }, { '-', OperationTypes.SUBTRACT }, { '*', OperationTypes.MULTIPLY },
                { '/', OperationTypes.DIVIDE }, { '^', OperationTypes.POWER }
            };
            // Keys are upper case because names are normalized before lookup; INVERT maps to
            // NEGATIVE, the same type a leading minus produces.
            functionTypes = new Dictionary<string, OperationTypes>()
            {
                { "SIN", OperationTypes.SIN }, { "COS", OperationTypes.COS }, { "TAN", OperationTypes.TAN },
                { "ABS", OperationTypes.ABSOLUTE }, { "INVERT", OperationTypes.NEGATIVE }, { "LOG10", OperationTypes.LOG10 },
                { "LOGE", OperationTypes.LN }, { "CUBE", OperationTypes.CUBE }, { "SQR", OperationTypes.SQUARED },
                { "SQRT", OperationTypes.SQRT }
            };
        }

        /// <summary>
        /// Checks the expression against the permitted functions, symbols and input names. The
        /// expression comes back in upper case without white space; on failure message says why.
        /// </summary>
        public static bool IsValid(ref string expression, List<string> functions, List<string> symbols, List<string> inputs, out string message)
        {
            Node root;
            List<Token> tokens;
            // Tokens and tree are dropped; only the normalized expression and the message reach
            // the caller.
            return Parse(ref expression, functions, symbols, inputs, out tokens, out root, out message);
        }

        /// <summary>
        /// Turns the expression into steps. Each step applies MyOperationType to MyOperand1 (and
        /// MyOperand2 for + - * / ^) and writes to ResultIndex: 0 for the final result, k for
        /// scratch slot k - 1, which a later step reads as a COMPUTED operand of value k. An INPUT
        /// operand's value counts only the inputs used, in the order of the input list;
        /// dependencies marks those inputs. Parts made of constants alone are worked out here. The
        /// expression comes back with functions as &lt;On&gt; (n their place in the list of
        /// functions) and inputs as &lt;In&gt;.
        /// </summary>
        public static bool Solve(ref string expression, ref List<Operator> operations, List<string> functions, List<string> symbols, List<string> inputs, ref bool[] dependencies, ref string message)
        {
            Node root;
            List<Token> tokens;
            // Parsing a copy leaves the caller's expression untouched when Solve fails; it is
            // replaced only on success.
            string normalized = expression;
            if (!Parse(ref normalized, functions, symbols, inputs, out tokens, out root, out message))
                return false;

            // used[i] is true when the input at place i of the list appears at least once; it is
            // handed back as dependencies, so it keeps the full list length.
            bool[] used = new bool[inputs.Count];
            foreach (Token token in tokens)
                if (token.Kind == TokenKind.Input)
                    used[token.Index] = true;
            // Compacts the used inputs: with inputs A, B, C and an expression using only A and C,
            // localIndex is [0, -1, 1] and usedCount 2.
            int[] localIndex = new int[inputs.Count];
            int usedCount = 0;
            for (int i = 0; i < inputs.Count; i++)
                localIndex[i] = used[i] ? usedCount++ : -1;
            // An expression of constants alone, such as 2*3, fails here before any step is made.
            if (usedCount == 0)
            {
                message = "The expression uses no input.";
                return false;
            }

            List<Operator> steps = new List<Operator>();
            // Steps are added children first, so when the root is an operation its step is the
            // last in the list.
            Operand result = new Generator(steps, localIndex).Emit(root);
            // A lone input or a fully folded constant leaves no root step: plain A returns an
            // INPUT operand and fails here.
            if (result.MyType != OperandType.COMPUTED)
            {
                message = "The expression has no operation.";
                return false;
            }
            // The root's step is redirected to slot 0, the final result; nothing reads its scratch
            // slot afterwards.
            steps[steps.Count - 1].ResultIndex = 0;

            // Built from tokens, not from the text, so names are replaced whole: with functions
            // [SIN] and the inputs above, SIN(C)+A becomes <O0>(<I1>)+<I0>.
            StringBuilder resolved = new StringBuilder();
            foreach (Token token in tokens)
            {
                if (token.Kind == TokenKind.Function)
                    resolved.Append("<O").Append(token.Index).Append('>');
                else if (token.Kind == TokenKind.Input)
                    resolved.Append("<I").Append(localIndex[token.Index]).Append('>');
                else
                    resolved.Append(token.Text);
            }

            expression = resolved.ToString();
            operations = steps;
            dependencies = used;
            message = null;
            return true;
        }

        #region Parsing

        /// <summary>
        /// Operators and brackets all share Symbol and are told apart by Text.
        /// </summary>
        private enum TokenKind { Number, Input, Function, Symbol }

        private class Token
        {
            public TokenKind Kind;
            public string Text;
            /// <summary>Place in the input or function list.</summary>
            public int Index;
            /// <summary>
            /// Set only for Number tokens; Text holds the normalized name, digits or symbol as
            /// matched.
            /// </summary>
            public double Value;
        }

        /// <summary>
        /// A node is a constant when IsConstant, an input when Input &gt;= 0, otherwise Type
        /// applied to Left and, for two-operand types, Right; Right stays null for one-operand
        /// types.
        /// </summary>
        private class Node
        {
            public OperationTypes Type;
            public Node Left, Right;
            public bool IsConstant;
            public double Value;
            /// <summary>Place in the input list, or -1.</summary>
            public int Input = -1;
        }

        /// <summary>
        /// Normalizes the expression in place before tokenizing; when false is returned, root may
        /// be null or a partly built tree.
        /// </summary>
        private static bool Parse(ref string expression, List<string> functions, List<string> symbols, List<string> inputs, out List<Token> tokens, out Node root, out string message)
        {
            if (symbolTypes == null)
                Initialize();
            root = null;
            expression = Normalize(expression);

            if (!Tokenize(expression, functions, inputs, out tokens, out message))
                return false;
            if (tokens.Count == 0)
            {
                message = "The expression is empty.";
                return false;
            }
            Parser parser = new Parser(tokens, functions, symbols);
            root = parser.Expression();
            // A clean parse that stopped early left tokens unread: a ')' there has no opening
            // bracket; otherwise, with input A only, A2 reads A then 2 and reports an operator
            // missing before '2'.
            if (parser.Error == null && parser.Position < tokens.Count)
                parser.Error = tokens[parser.Position].Text == ")" ? "')' has no matching '('." : "An operator is missing before '" + tokens[parser.Position].Text + "'.";
            message = parser.Error;
            return message == null;
        }

        private static bool Tokenize(string expression, List<string> functions, List<string> inputs, out List<Token> tokens, out string message)
        {
            tokens = new List<Token>();
            message = null;
            // Names are compared in normalized form, so case and spaces in the caller's lists do
            // not matter; ConvertAll makes new lists and leaves the caller's unchanged.
            inputs = inputs.ConvertAll(Normalize);
            functions = functions.ConvertAll(Normalize);
            int position = 0;
            while (position < expression.Length)
            {
                char c = expression[position];
                // Operators and brackets always become one-character tokens here, permitted or
                // not; permission is checked in the parser.
                if ("+-*/^()".IndexOf(c) >= 0)
                {
                    tokens.Add(new Token() { Kind = TokenKind.Symbol, Text = c.ToString() });
                    position++;
                    continue;
                }

                // The longest name or number that starts here is taken.
                Token best = null;
                // A name must be strictly longer to replace an earlier match, so an input wins a
                // tie with a function and a name wins a tie with a number; with inputs X and X2,
                // X2+1 reads X2.
                for (int i = 0; i < inputs.Count; i++)
                {
                    string name = inputs[i];
                    if (name.Length > 0 && string.CompareOrdinal(expression, position, name, 0, name.Length) == 0 && (best == null || name.Length > best.Text.Length))
                        best = new Token() { Kind = TokenKind.Input, Text = name, Index = i };
                }
                for (int i = 0; i < functions.Count; i++)
                {
                    string name = functions[i];
                    if (name.Length > 0 && string.CompareOrdinal(expression, position, name, 0, name.Length) == 0 && (best == null || name.Length > best.Text.Length))
                        best = new Token() { Kind = TokenKind.Function, Text = name, Index = i };
                }
                int end = position;
                // A number is a run of digits and dots with no sign or exponent; a minus before it
                // is parsed as an operator.
                while (end < expression.Length && (char.IsDigit(expression[end]) || expression[end] == '.'))
                    end++;
                if (end > position && (best == null || end - position > best.Text.Length))
                {
                    string number = expression.Substring(position, end - position);
                    double value;
                    // A run with more than one dot, such as 1.2.3, fails here and stops
                    // tokenizing.
                    if (!double.TryParse(number, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value))
                    {
                        message = "'" + number + "' is not a number.";
                        return false;
                    }
                    best = new Token() { Kind = TokenKind.Number, Text = number, Value = value };
                }
                if (best == null)
                {
                    end = position;
                    // Only for the message: the unknown word runs to the next character that is no
                    // letter or digit, and a lone symbol such as $ is shown by itself.
                    while (end < expression.Length && char.IsLetterOrDigit(expression[end]))
                        end++;
                    string unknown = expression.Substring(position, Math.Max(1, end - position));
                    message = "'" + unknown + "' is neither an input nor a permitted function.";
                    return false;
                }
                // A name in the caller's function list but not in functionTypes stops here, which
                // lets the parser index the table without checking.
                if (best.Kind == TokenKind.Function && !functionTypes.ContainsKey(best.Text))
                {
                    message = "The function '" + best.Text + "' is not known.";
                    return false;
                }
                tokens.Add(best);
                // Text is the normalized name, and the expression is normalized too, so its length
                // is exactly the span matched.
                position += best.Text.Length;
            }
            return true;
        }

        /// <summary>
        /// Drops every white-space character and upper-cases the rest with the invariant culture;
        /// null gives the empty string.
        /// </summary>
        private static string Normalize(string name)
        {
            StringBuilder text = new StringBuilder();
            foreach (char c in name ?? string.Empty)
                if (!char.IsWhiteSpace(c))
                    text.Append(char.ToUpperInvariant(c));
            return text.ToString();
        }

        /// <summary>
        /// Recursive descent over the tokens; the first error found stops it.
        /// </summary>
        private class Parser
        {
            private readonly List<Token> tokens;
            private readonly List<string> symbols;
            /// <summary>
            /// A leading minus is accepted if either '-' or INVERT is permitted, since both produce
            /// NEGATIVE.
            /// </summary>
            private readonly bool isInvertPermitted;
            /// <summary>
            /// Index of the next unread token; Parse checks it after the top-level Expression to
            /// find leftover tokens.
            /// </summary>
            public int Position;
            /// <summary>
            /// Keeps the first error only: once set, IsSymbol returns false and Primary returns
            /// null, so every loop unwinds without overwriting it.
            /// </summary>
            public string Error;

            public Parser(List<Token> tokens, List<string> functions, List<string> symbols)
            {
                this.tokens = tokens;
                this.symbols = symbols;
                isInvertPermitted = functions.Exists(f => Normalize(f) == "INVERT");
            }

            private bool IsSymbol(params string[] texts)
            {
                // Looks without consuming; the caller advances Position.
                return Error == null && Position < tokens.Count && tokens[Position].Kind == TokenKind.Symbol && Array.IndexOf(texts, tokens[Position].Text) >= 0;
            }

            private bool Permit(string symbol)
            {
                // Symbols are compared as given, so the caller's list must hold the exact
                // one-character strings.
                if (Error == null && !symbols.Contains(symbol))
                    Error = "The symbol '" + symbol + "' is not permitted.";
                return Error == null;
            }

            // expression := term (('+' | '-') term)*
            public Node Expression()
            {
                // Left-associative: each new node takes the tree so far as Left, so A-B-C builds
                // (A-B)-C.
                Node node = Term();
                while (IsSymbol("+", "-"))
                {
                    string symbol = tokens[Position++].Text;
                    if (!Permit(symbol))
                        return null;
                    // On error Term may return null; that null child is never emitted because
                    // Parse then reports failure.
                    node = new Node() { Type = symbolTypes[symbol[0]], Left = node, Right = Term() };
                }
                return node;
            }

            // term := signed (('*' | '/') signed)*
            private Node Term()
            {
                // The right operand is Signed as well, so A*-B is accepted without brackets.
                Node node = Signed();
                while (IsSymbol("*", "/"))
                {
                    string symbol = tokens[Position++].Text;
                    if (!Permit(symbol))
                        return null;
                    node = new Node() { Type = symbolTypes[symbol[0]], Left = node, Right = Signed() };
                }
                return node;
            }

            // signed := '-' signed | power
            private Node Signed()
            {
                // Recursion allows repeated signs: --A becomes NEGATIVE of NEGATIVE of A.
                if (IsSymbol("-"))
                {
                    Position++;
                    if (!symbols.Contains("-") && !isInvertPermitted)
                    {
                        Error = "The symbol '-' is not permitted.";
                        return null;
                    }
                    // The operand is parsed by Signed, which reaches Power, so -A^2 negates A^2.
                    return new Node() { Type = OperationTypes.NEGATIVE, Left = Signed() };
                }
                return Power();
            }

            // power := primary ('^' signed)?
            private Node Power()
            {
                Node node = Primary();
                if (IsSymbol("^"))
                {
                    Position++;
                    if (!Permit("^"))
                        return null;
                    // The exponent is parsed by Signed, whose Power takes its own ^, so A^B^C is
                    // A^(B^C) and A^-B is allowed.
                    node = new Node() { Type = OperationTypes.POWER, Left = node, Right = Signed() };
                }
                return node;
            }

            // primary := number | input | function '(' expression ')' | '(' expression ')'
            private Node Primary()
            {
                if (Error != null)
                    return null;
                if (Position >= tokens.Count)
                {
                    Error = "The expression ends where an operand is expected.";
                    return null;
                }
                // The token is consumed before its kind is checked; a '(' is stepped back below so
                // Bracketed can consume it.
                Token token = tokens[Position++];
                switch (token.Kind)
                {
                    case TokenKind.Number:
                        return new Node() { IsConstant = true, Value = token.Value };
                    case TokenKind.Input:
                        return new Node() { Input = token.Index };
                    case TokenKind.Function:
                        if (!IsSymbol("("))
                        {
                            if (Error == null)
                                Error = "'" + token.Text + "' must be followed by '('.";
                            return null;
                        }
                        // Tokenize rejected names absent from functionTypes, so this lookup cannot
                        // miss.
                        return new Node() { Type = functionTypes[token.Text], Left = Bracketed() };
                }
                if (token.Text == "(")
                {
                    Position--;
                    return Bracketed();
                }
                // Reached by any other symbol where an operand belongs, such as the * in A+*B or
                // the ) in ().
                Error = "An operand is expected before '" + token.Text + "'.";
                return null;
            }

            private Node Bracketed()
            {
                Position++;
                // Both bracket symbols must be permitted for any bracket, function calls included.
                if (!Permit("(") || !Permit(")"))
                    return null;
                Node node = Expression();
                // Another token where ')' belongs means an operator is missing; running out of
                // tokens means the bracket was never closed.
                if (Error == null && !IsSymbol(")"))
                    Error = Position < tokens.Count ? "An operator is missing before '" + tokens[Position].Text + "'." : "A '(' is not closed.";
                Position++;
                return node;
            }
        }

        #endregion

        #region Steps

        /// <summary>
        /// Emits the steps of a tree, children first. A slot is given back once its value has been
        /// read, so a later step may reuse it; the steps work element by element, so a step may
        /// also write the slot it reads.
        /// </summary>
        private class Generator
        {
            private readonly List<Operator> steps;
            private readonly int[] localIndex;
            /// <summary>
            /// Scratch slots whose value has been read, handed out again lowest first.
            /// </summary>
            private readonly SortedSet<int> freeSlots = new SortedSet<int>();
            /// <summary>
            /// Highest slot number allocated so far; a new number is made only when no freed slot
            /// exists.
            /// </summary>
            private int slotCount;

            public Generator(List<Operator> steps, int[] localIndex)
            {
                this.steps = steps;
                this.localIndex = localIndex;
            }

            public Operand Emit(Node node)
            {
                if (node.IsConstant)
                    return new Operand() { MyType = OperandType.CONSTANT, MyValue = node.Value };
                // Maps the list place to the place among used inputs; never -1 here, since every
                // input in the tree was marked used.
                if (node.Input >= 0)
                    return new Operand() { MyType = OperandType.INPUT, MyValue = localIndex[node.Input] };

                Operand left = Emit(node.Left);
                Operand right = node.Right == null ? null : Emit(node.Right);
                // Folding: an operation whose operands are all constants becomes one constant; a
                // leading minus on a constant, as in A*-2, also takes this path and adds the
                // one-operand step.
                if (left.MyType == OperandType.CONSTANT && (right == null || right.MyType == OperandType.CONSTANT))
                {
                    // A function of constants still gets a step, as a restored operation is checked
                    // against the functions its steps use. The programs work a function on arrays
                    // only, so the step reads the first input into a slot that nothing reads.
                    if (right == null)
                        steps.Add(new Operator() { MyOperationType = node.Type, MyOperand1 = new Operand() { MyType = OperandType.INPUT, MyValue = 0 }, ResultIndex = slotCount + 1 });
                    // Folding follows double arithmetic, so 1/0 gives infinity and SQRT(-1) NaN
                    // with no error; the extra step above writes slotCount + 1 without claiming
                    // it, so a later step may take that number.
                    return new Operand() { MyType = OperandType.CONSTANT, MyValue = Evaluate(node.Type, left.MyValue, right == null ? 0 : right.MyValue) };
                }

                // Operand slots are freed before the result slot is chosen, so a step can write a
                // slot it reads: in (A+B)*(C+D), A+B takes slot 1, C+D slot 2, and the product
                // frees both and takes slot 1.
                Free(left);
                Free(right);
                int slot;
                if (freeSlots.Count > 0)
                {
                    slot = freeSlots.Min;
                    freeSlots.Remove(slot);
                }
                else
                    slot = ++slotCount;
                steps.Add(new Operator() { MyOperationType = node.Type, MyOperand1 = left, MyOperand2 = right, ResultIndex = slot });
                return new Operand() { MyType = OperandType.COMPUTED, MyValue = slot };
            }

            private void Free(Operand operand)
            {
                // Constants and inputs hold no slot, so only COMPUTED operands are given back.
                if (operand != null && operand.MyType == OperandType.COMPUTED)
                    freeSlots.Add((int)operand.MyValue);
            }

            /// <summary>
            /// Evaluates a folded node; b is 0 and ignored for one-operand types.
            /// </summary>
            private static double Evaluate(OperationTypes type, double a, double b)
            {
                switch (type)
                {
                    case OperationTypes.ADD: return a + b;
                    case OperationTypes.SUBTRACT: return a - b;
                    case OperationTypes.MULTIPLY: return a * b;
                    case OperationTypes.DIVIDE: return a / b;
                    case OperationTypes.POWER: return Math.Pow(a, b);
                    case OperationTypes.ABSOLUTE: return Math.Abs(a);
                    case OperationTypes.COS: return Math.Cos(a);
                    case OperationTypes.CUBE: return a * a * a;
                    case OperationTypes.NEGATIVE: return -a;
                    case OperationTypes.LOG10: return Math.Log10(a);
                    case OperationTypes.LN: return Math.Log(a);
                    case OperationTypes.SIN: return Math.Sin(a);
                    case OperationTypes.SQUARED: return a * a;
                    case OperationTypes.SQRT: return Math.Sqrt(a);
                    // TAN is the only type from the tables not listed above, so it lands on the
                    // default.
                    default: return Math.Tan(a);
                }
            }
        }

        #endregion
    }
}
