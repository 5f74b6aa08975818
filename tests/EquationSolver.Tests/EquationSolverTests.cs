/*
 * Tests the equation solver. Solve turns a channel expression into an ordered list of operator
 * steps, a flag for each listed input that the expression uses, and a rewritten string with inputs
 * and functions replaced by index tags. IsValid checks an expression against the functions,
 * symbols and inputs it is given, and reports a reason when it rejects one. Describe renders a
 * whole step list as one string, so each test can compare the full sequence in a single assertion.
 */
using System.Collections.Generic;
using System.Linq;
using GeneralItems.Classes.Operations;
using GeneralItems.Enums;
using Xunit;
using Solver = EquationSolver.EquationSolver;

namespace EquationSolver.Tests
{
    public class EquationSolverTests
    {
        // As the programs list them.
        private static readonly List<string> Functions = new List<string>() { "SIN", "ABS", "COS", "INVERT", "TAN", "LOG10", "LOGE", "CUBE", "SQR", "SQRT" };
        private static readonly List<string> Symbols = new List<string>() { "+", "-", "/", "*", "^", ")", "(" };
        private static readonly List<string> Inputs = new List<string>() { "CH 1", "CH2", "CH3" };

        /// <summary>
        /// Only the operations these tests produce are named here, so Describe throws
        /// KeyNotFoundException if the solver ever emits any other operation type.
        /// </summary>
        private static readonly Dictionary<OperationTypes, string> Names = new Dictionary<OperationTypes, string>()
        {
            { OperationTypes.ADD, "+" }, { OperationTypes.SUBTRACT, "-" }, { OperationTypes.MULTIPLY, "*" },
            { OperationTypes.POWER, "^" }, { OperationTypes.NEGATIVE, "NEG" }, { OperationTypes.SIN, "SIN" }
        };

        /// <summary>Steps as "operation operand operand &gt; result index"; I input, C constant, R computed.</summary>
        private static string Describe(List<Operator> steps)
        {
            // The second operand is left out when it is null, as it is for unary steps such as SIN
            // and NEG.
            return string.Join("; ", steps.Select(s => Names[s.MyOperationType] + " " + Describe(s.MyOperand1)
                + (s.MyOperand2 == null ? "" : " " + Describe(s.MyOperand2)) + " > " + s.ResultIndex));
        }

        private static string Describe(Operand operand)
        {
            // Any operand that is neither an input nor a constant is shown as R, the slot of an
            // earlier step's result.
            string kind = operand.MyType == OperandType.INPUT ? "I" : operand.MyType == OperandType.CONSTANT ? "C" : "R";
            return kind + operand.MyValue;
        }

        /// <summary>
        /// Each call starts from a new empty step list, a zero-length dependency array and a null
        /// message, so no test sees another test's results. The resolved string goes in as the
        /// expression and comes back as the solver's rewrite of it.
        /// </summary>
        private static bool Solve(string expression, out string resolved, out List<Operator> steps, out bool[] dependencies, out string message)
        {
            resolved = expression;
            steps = new List<Operator>();
            dependencies = new bool[0];
            message = null;
            return Solver.Solve(ref resolved, ref steps, Functions, Symbols, Inputs, ref dependencies, ref message);
        }

        [Fact]
        public void StepsFollowFunctionsPrecedenceAndBrackets()
        {
            Solver.Initialize();
            // The solver's message is passed as the assertion text, so a failure shows why the
            // expression was refused.
            Assert.True(Solve("ch3 + sin(CH2) * (ch3 - 2)", out string resolved, out List<Operator> steps, out bool[] dependencies, out string message), message);

            // The input indices count only the inputs the expression uses: CH2 is I0 and CH3 is
            // I1, while the dependency array flags all three listed inputs, with "CH 1" unused.
            // The result slots are reused: slot 1 first holds the sine and then the product, and
            // the final sum lands in slot 0.
            Assert.Equal("SIN I0 > 1; - I1 C2 > 2; * R1 R2 > 1; + I1 R1 > 0", Describe(steps));
            Assert.Equal(new[] { false, true, true }, dependencies);
            Assert.Equal("<I1>+<O0>(<I0>)*(<I1>-2)", resolved);

            // The shown form of the saved operation checks against what its steps use.
            string shown = "CH3+SIN(CH2)*(CH3-2)";
            // The saved form is accepted when it is checked against just the one function, the
            // symbols and the two inputs that its steps need.
            Assert.True(Solver.IsValid(ref shown, new List<string>() { "SIN" }, new List<string>() { "(", ")", "-", "+", "*" }, new List<string>() { "CH2", "CH3" }, out message));
        }

        [Fact]
        public void PowerBindsBeforeMinusAndConstantPartsAreWorkedOut()
        {
            // "CH 1", with its space, is matched as an input. Power binds before unary minus, so
            // it is computed first and then negated. The constant part 2^(1+2) is worked out to
            // C8, although the resolved string keeps it as it was written.
            Assert.True(Solve("-CH 1^2 * 2^(1+2)", out string resolved, out List<Operator> steps, out bool[] dependencies, out string message), message);

            Assert.Equal("^ I0 C2 > 1; NEG R1 > 1; * R1 C8 > 0", Describe(steps));
            Assert.Equal("-<I0>^2*2^(1+2)", resolved);
        }

        [Theory]
        [InlineData("CH2 +", "ends where an operand is expected")]
        [InlineData("SIN CH2", "'SIN' must be followed by '('")]
        [InlineData("(CH2 + 1", "'(' is not closed")]
        [InlineData("CH2)", "')' has no matching '('")]
        [InlineData("CH2 CH3", "operator is missing before 'CH3'")]
        [InlineData("CH4 * 2", "'CH4' is neither an input nor a permitted function")]
        [InlineData("CH2 % 2", "'%' is neither an input nor a permitted function")]
        [InlineData("CH2 ^ 2", "'^' is not permitted")]
        [InlineData("", "empty")]
        public void InvalidExpressionIsRejectedWithItsReason(string expression, string reason)
        {
            // The symbol list passed here lacks "^", so "CH2 ^ 2" fails as not permitted. "%" is
            // in no list at all, so it fails as an unknown name.
            Assert.False(Solver.IsValid(ref expression, Functions, new List<string>() { "+", "-", "*", "(", ")" }, Inputs, out string message));
            Assert.Contains(reason, message);
        }

        [Theory]
        [InlineData("2 + 3", "uses no input")]
        [InlineData("CH2", "has no operation")]
        public void ExpressionWithNothingToComputeIsRejected(string expression, string reason)
        {
            // Solve rejects input that passes the syntax checks but computes nothing: an
            // expression with only constants, or a bare input with no operation.
            Assert.False(Solve(expression, out string resolved, out List<Operator> steps, out bool[] dependencies, out string message));
            Assert.Contains(reason, message);
        }
    }
}
