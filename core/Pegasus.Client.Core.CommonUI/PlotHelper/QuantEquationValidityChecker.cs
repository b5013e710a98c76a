/*
 * Parses a formula string into a small expression tree, then either checks it or evaluates it.
 * Parse rejects blank input and hands the text to Parser, which reads it by recursive descent.
 * Parser's methods share one cursor, `_pos`, and each one moves it forward as it consumes
 * characters. CheckEquationValidity walks the finished tree to check wavelength ranges and to look
 * for divisors that are constant zero. Evaluate builds a new tree on every call and evaluates it
 * with the caller's absorbance callback and path length.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Pegasus.Client.Core.Resources.Localization;

namespace Pegasus.Client.Core.CommonUI.PlotHelper
{
    /// <summary>
    /// Checks and evaluates the formula language of custom methods: A(n) is the absorbance at n nm,
    /// Path() the path length in cm, plus numbers, + - * /, unary minus and parentheses.
    /// </summary>
    public class QuantEquationValidityChecker
    {
        /// <summary>
        /// Lowest wavelength (nm) an A(n) may name when UseDisplayRange is set.
        /// </summary>
        public double StartWavelength { get; set; }

        /// <summary>
        /// Highest wavelength (nm) an A(n) may name when UseDisplayRange is set.
        /// </summary>
        public double StopWavelength { get; set; }

        /// <summary>
        /// When true, every A(n) must lie within [StartWavelength, StopWavelength]; when false the
        /// wavelengths are not range-checked.
        /// </summary>
        public bool UseDisplayRange { get; set; }

        /// <summary>
        /// Checks an equation. Returns true and an empty errorString when it is valid; otherwise
        /// false and a readable error (syntax, unknown function, wavelength out of range, division
        /// by a constant zero, empty equation).
        /// </summary>
        public bool CheckEquationValidity(string equation, out string errorString)
        {
            // The out parameter must be assigned before any return; an empty string is what
            // callers see for a valid equation.
            errorString = string.Empty;
            Node root;
            try
            {
                // Any parse failure (blank text, bad syntax or an unknown function) arrives as a
                // FormatException, and its message becomes the error text.
                root = Parse(equation);
            }
            catch (FormatException e)
            {
                errorString = e.Message;
                return false;
            }

            // The list is materialized because both checks below enumerate it; Flatten yields each
            // node before its descendants.
            var nodes = Flatten(root).ToList();
            // Both bounds are inclusive: with Start 190 and Stop 850, A(850) passes and A(851)
            // fails. The first offending node in tree order decides the message.
            if (UseDisplayRange)
            {
                foreach (var absorbance in nodes.OfType<AbsorbanceNode>())
                {
                    if (absorbance.Wavelength < StartWavelength || absorbance.Wavelength > StopWavelength)
                    {
                        errorString = string.Format(Strings.strEquationWavelengthOutOfRange, absorbance.Wavelength, StartWavelength, StopWavelength);
                        return false;
                    }
                }
            }

            // Only divisors with no A(n) or Path() anywhere inside can be judged without
            // measurement data. A divisor such as A(260)-A(280) is left to Evaluate's own zero
            // check at run time.
            foreach (var division in nodes.OfType<BinaryNode>().Where(n => n.Operator == '/' && n.Right.IsConstant))
            {
                bool isZero;
                try
                {
                    // Passing a null callback is harmless here, because a constant subtree holds
                    // only numbers, negations and binary operators. For "A(260)/(2-2)" the divisor
                    // evaluates to 0 and the equation is rejected.
                    isZero = division.Right.Evaluate(null, 1) == 0;
                }
                catch (DivideByZeroException)
                {
                    // A divisor that itself divides by zero, such as the (1/0) in "A(1)/(1/0)",
                    // throws while being evaluated and counts as a zero divisor.
                    isZero = true;
                }

                if (isZero)
                {
                    errorString = Strings.strDivisionByZero;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Evaluates an equation. absorbanceAt(wavelengthNm) gives the absorbance; pathLength is in cm.
        /// Throws FormatException on a syntax error, an unknown function or an empty equation, and
        /// DivideByZeroException on division by zero.
        /// </summary>
        public static double Evaluate(string equation, Func<double, double> absorbanceAt, double pathLength)
        {
            // The callback is checked before parsing, so a null one is refused even for an
            // equation that contains no A(n).
            if (absorbanceAt == null)
            {
                throw new ArgumentNullException(nameof(absorbanceAt));
            }

            return Parse(equation).Evaluate(absorbanceAt, pathLength);
        }

        private static Node Parse(string equation)
        {
            // This also covers null, so Parser never receives null text.
            if (string.IsNullOrWhiteSpace(equation))
            {
                throw new FormatException(Strings.strEquationEmpty);
            }

            // ParseAll fails unless the whole text is consumed.
            return new Parser(equation).ParseAll();
        }

        private static IEnumerable<Node> Flatten(Node node)
        {
            yield return node;
            foreach (var child in node.Children)
            {
                foreach (var descendant in Flatten(child))
                {
                    yield return descendant;
                }
            }
        }

        #region Syntax tree

        /// <summary>
        /// IsConstant is true when a subtree contains no A(n) and no Path(). Children feeds
        /// Flatten; leaf nodes keep the empty default.
        /// </summary>
        private abstract class Node
        {
            public abstract bool IsConstant { get; }

            public virtual IEnumerable<Node> Children => Enumerable.Empty<Node>();

            public abstract double Evaluate(Func<double, double> absorbanceAt, double pathLength);
        }

        private sealed class NumberNode : Node
        {
            private readonly double _value;

            public NumberNode(double value)
            {
                _value = value;
            }

            public override bool IsConstant => true;

            public override double Evaluate(Func<double, double> absorbanceAt, double pathLength) => _value;
        }

        private sealed class AbsorbanceNode : Node
        {
            public AbsorbanceNode(double wavelength)
            {
                Wavelength = wavelength;
            }

            public double Wavelength { get; }

            public override bool IsConstant => false;

            /// <summary>
            /// The wavelength is passed exactly as written, so A(260.5) asks the callback for
            /// 260.5.
            /// </summary>
            public override double Evaluate(Func<double, double> absorbanceAt, double pathLength) => absorbanceAt(Wavelength);
        }

        private sealed class PathNode : Node
        {
            public override bool IsConstant => false;

            public override double Evaluate(Func<double, double> absorbanceAt, double pathLength) => pathLength;
        }

        private sealed class NegateNode : Node
        {
            private readonly Node _operand;

            public NegateNode(Node operand)
            {
                _operand = operand;
            }

            public override bool IsConstant => _operand.IsConstant;

            public override IEnumerable<Node> Children => new[] { _operand };

            public override double Evaluate(Func<double, double> absorbanceAt, double pathLength) => -_operand.Evaluate(absorbanceAt, pathLength);
        }

        private sealed class BinaryNode : Node
        {
            public BinaryNode(char op, Node left, Node right)
            {
                Operator = op;
                Left = left;
                Right = right;
            }

            public char Operator { get; }

            public Node Left { get; }

            public Node Right { get; }

            /// <summary>
            /// A binary node is constant only if both of its sides are constant.
            /// </summary>
            public override bool IsConstant => Left.IsConstant && Right.IsConstant;

            public override IEnumerable<Node> Children => new[] { Left, Right };

            public override double Evaluate(Func<double, double> absorbanceAt, double pathLength)
            {
                double left = Left.Evaluate(absorbanceAt, pathLength);
                double right = Right.Evaluate(absorbanceAt, pathLength);
                switch (Operator)
                {
                    case '+':
                        return left + right;
                    case '-':
                        return left - right;
                    case '*':
                        return left * right;
                    // The parser only builds '+', '-', '*' and '/' nodes, so the default branch is
                    // division. Without the explicit zero test, "1/(2-2)" would yield infinity
                    // instead of throwing.
                    default:
                        if (right == 0)
                        {
                            throw new DivideByZeroException(Strings.strDivisionByZero);
                        }

                        return left / right;
                }
            }
        }

        #endregion

        /// <summary>
        /// Recursive-descent parser. Positions in error texts are 1-based character positions.
        /// </summary>
        private sealed class Parser
        {
            private readonly string _text;
            /// <summary>
            /// `_pos` is the index of the next unread character. Only ReadNumber ever moves it
            /// back, and only to report an error.
            /// </summary>
            private int _pos;

            public Parser(string text)
            {
                _text = text;
            }

            public Node ParseAll()
            {
                var node = ParseSum();
                SkipSpaces();
                // For "1 2" the sum ends after "1", leaving `_pos` at 2, so the error reports
                // position 3.
                if (_pos < _text.Length)
                {
                    throw SyntaxError();
                }

                return node;
            }

            // sum := product (('+' | '-') product)*
            private Node ParseSum()
            {
                // The loop builds left-associative trees: "8-3-2" becomes (8-3)-2 = 3.
                var node = ParseProduct();
                while (true)
                {
                    SkipSpaces();
                    if (!TryRead('+') && !TryRead('-'))
                    {
                        return node;
                    }

                    // Whichever TryRead matched just consumed the operator, so it sits at `_pos -
                    // 1`.
                    char op = _text[_pos - 1];
                    node = new BinaryNode(op, node, ParseProduct());
                }
            }

            // product := unary (('*' | '/') unary)*
            private Node ParseProduct()
            {
                var node = ParseUnary();
                while (true)
                {
                    SkipSpaces();
                    if (!TryRead('*') && !TryRead('/'))
                    {
                        return node;
                    }

                    char op = _text[_pos - 1];
                    // "8/4/2" groups as (8/4)/2 = 1.
                    node = new BinaryNode(op, node, ParseUnary());
                }
            }

            // unary := '-' unary | primary
            private Node ParseUnary()
            {
                SkipSpaces();
                // Unary minus binds tighter than * and /, and it can repeat: "-2*3" is (-2)*3 and
                // "--2" is 2. Unary plus is not accepted, so "+2" fails at position 1.
                return TryRead('-') ? new NegateNode(ParseUnary()) : ParsePrimary();
            }

            // primary := number | '(' sum ')' | 'A' '(' number ')' | 'Path' '(' ')'
            private Node ParsePrimary()
            {
                SkipSpaces();
                // An operand is missing at the end of the text, as in "1+", which reports position
                // 3.
                if (_pos >= _text.Length)
                {
                    throw SyntaxError();
                }

                char c = _text[_pos];
                if (TryRead('('))
                {
                    var inner = ParseSum();
                    Expect(')');
                    return inner;
                }

                // A leading point is allowed, so ".5" reads as 0.5.
                if (char.IsDigit(c) || c == '.')
                {
                    return new NumberNode(ReadNumber());
                }

                // An identifier runs over letters, digits and underscores, so "A260" is a single
                // unknown name rather than A followed by a number. Names are matched
                // case-insensitively, so "a(260)" and "PATH()" are accepted.
                if (char.IsLetter(c))
                {
                    string name = ReadIdentifier();
                    if (string.Equals(name, "A", StringComparison.OrdinalIgnoreCase))
                    {
                        Expect('(');
                        SkipSpaces();
                        // The argument must be a plain unsigned number, so A(-5) and A(2*100) are
                        // syntax errors.
                        if (_pos >= _text.Length || !(char.IsDigit(_text[_pos]) || _text[_pos] == '.'))
                        {
                            throw SyntaxError();
                        }

                        double wavelength = ReadNumber();
                        Expect(')');
                        return new AbsorbanceNode(wavelength);
                    }

                    if (string.Equals(name, "Path", StringComparison.OrdinalIgnoreCase))
                    {
                        Expect('(');
                        Expect(')');
                        return new PathNode();
                    }

                    // This error names the identifier; it gives no position.
                    throw new FormatException(string.Format(Strings.strEquationUnknownFunction, name));
                }

                throw SyntaxError();
            }

            /// <summary>
            /// A number is digits with at most one point. For "1.2.3", reading stops at the second
            /// point, and ParseAll then fails at position 4.
            /// </summary>
            private double ReadNumber()
            {
                int start = _pos;
                bool hasDigit = false;
                bool hasPoint = false;
                while (_pos < _text.Length)
                {
                    char c = _text[_pos];
                    if (char.IsDigit(c))
                    {
                        hasDigit = true;
                    }
                    else if (c == '.' && !hasPoint)
                    {
                        hasPoint = true;
                    }
                    else
                    {
                        break;
                    }

                    _pos++;
                }

                // A lone "." has no digit. The cursor is reset so the error points at the number's
                // first character. Exponents are not read: "1e3" leaves "e3" over and fails.
                if (!hasDigit)
                {
                    _pos = start;
                    throw SyntaxError();
                }

                // The substring holds only digits and one point, and the invariant culture makes
                // '.' the decimal separator whatever the UI culture.
                return double.Parse(_text.Substring(start, _pos - start), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
            }

            private string ReadIdentifier()
            {
                int start = _pos;
                while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_'))
                {
                    _pos++;
                }

                return _text.Substring(start, _pos - start);
            }

            private void Expect(char c)
            {
                // Whitespace is skipped first, so "A ( 260 )" is accepted.
                SkipSpaces();
                if (!TryRead(c))
                {
                    throw SyntaxError();
                }
            }

            /// <summary>
            /// TryRead does not skip whitespace, so its callers call SkipSpaces before it.
            /// </summary>
            private bool TryRead(char c)
            {
                if (_pos < _text.Length && _text[_pos] == c)
                {
                    _pos++;
                    return true;
                }

                return false;
            }

            private void SkipSpaces()
            {
                while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
                {
                    _pos++;
                }
            }

            private FormatException SyntaxError()
            {
                // Adding 1 turns the 0-based cursor into the 1-based position shown to the user.
                return new FormatException(string.Format(Strings.strEquationSyntaxError, _pos + 1));
            }
        }
    }
}
