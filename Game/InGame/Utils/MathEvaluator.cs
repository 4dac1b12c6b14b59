/*
 * Evaluates arithmetic, comparison and logical expressions written as text into a double, using
 * one stack of operator strings and one of values. Evaluate scans the input a character at a time,
 * pushing numbers as values and operators as strings. Before a binary operator or ")" is pushed,
 * Collapse applies the stacked operators of equal or higher Precedence through OperateUnary and
 * OperateBinary. Truth values are plain doubles: comparisons and logic give 1 or 0, and any
 * nonzero operand counts as true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace InGame.Utils {
    public static class MathEvaluator {
        /// <summary>
        /// Prints the input and its value to the console, for example "1+2 = 3". Unknown characters
        /// count as 0 here because failOnToken keeps its default of false.
        /// </summary>
        public static void Eval(string input) {
            double res = Evaluate(input);
            Console.WriteLine(input + " = " + res);
        }

        /// <summary>
        /// Evaluate an input and throw an exception if anything goes wrong.
        /// </summary>
        /// <param name="expression">The expression.</param>
        public static double EvaluateCaught(string expression, bool failOnToken = false) {
            double result;
            try {
                // Any failure inside Evaluate, such as an operator placed where an operand is
                // needed, is rethrown as a plain Exception. Its message names the expression and
                // its inner exception is the original.
                result = Evaluate(expression, failOnToken);
            } catch (Exception ex) {
                throw new Exception(" Failed to evaluate expression: " + expression, ex);
            }
            return result;
        }

        /// <summary>
        /// Evaluate an input. Returns 0 for an empty expression.
        /// </summary>
        /// <param name="expression">Expression to be evaluated</param>
        public static double Evaluate(string expression, bool failOnToken = false) {
            if (string.IsNullOrEmpty(expression)) {
                return 0;
            }

            double span;
            // This fast path handles input that is a single number. Float and AllowThousands
            // accept a sign, an exponent and thousands separators, so "1,000" gives 1000 here. The
            // scanner below reads only digits and dots as parts of a number.
            if (double.TryParse(expression, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out span)) {
                return span;
            }

            // Whitespace goes first, because the scanner would otherwise take a space as an
            // unknown character and push a 0 operand.
            expression = TextUtils.RemoveChars(expression, new char[] { ' ', '\n', '\r', '\t' });
            // The wrapping parentheses put a "(" barrier under every operator. The final ")" then
            // applies whatever is left, so the result ends on top of vals.
            expression = "(" + expression + ")";
            Stack<string> operators = new Stack<string>();
            Stack<double> vals = new Stack<double>();
            // lastValidToken starts as Token.Operand, so a leading + or - is read as unary. It
            // becomes Token.Operator once a number or an unknown run is read, and binary operators
            // require that value.
            Token lastValidToken = Token.Operand;
            // last_was_operator is true only right after an unknown character.
            bool last_was_operator = false;

            for (int i = 0; i < expression.Length; ++i) {
                bool shouldPushValue = false;
                char c = expression[i];
                string token = c.ToString();


                // if it is a number, just add it to the values stack, also account for floating point numbers
                if (char.IsDigit(c)) {
                    bool hasDecimalDot = false;
                    // Takes further digits and at most one '.', advancing i so the loop resumes
                    // after the number. "3.25" becomes one token, while a second dot ends it.
                    for (int j = i + 1; j < expression.Length && (char.IsDigit(expression[j]) || (expression[j] == '.' && !hasDecimalDot)); ++j) {
                        if (expression[j] == '.') {
                            hasDecimalDot = true;
                        }
                        token += expression[j];
                        ++i;
                    }
                    vals.Push(double.Parse(token, CultureInfo.InvariantCulture));
                    lastValidToken = Token.Operator;
                    last_was_operator = false;
                    continue;
                }


                switch (token) {
                    case "$":
                        // Names after '$' are matched, and i skips past the name so the loop's ++i
                        // lands on the next character. A '$' with no known name stays "$" and is
                        // treated as unknown below.
                        var remainingExpression = expression.Substring(i + 1);
                        if (remainingExpression.StartsWith("min")) {
                            i += 3;
                            token = "$min";
                        } else if (remainingExpression.StartsWith("max")) {
                            i += 3;
                            token = "$max";
                        } else if (remainingExpression.StartsWith("xor")) {
                            i += 3;
                            token = "$xor";
                        } else if (remainingExpression.StartsWith("abs")) {
                            i += 3;
                            token = "$abs";
                        } else if (remainingExpression.StartsWith("sign")) {
                            i += 4;
                            token = "$sign";
                        } else if (remainingExpression.StartsWith("sqrt")) {
                            i += 4;
                            token = "$sqrt";
                        } else {
                            // skip, just one dollar
                        }
                        break;
                    case "<":
                    case ">":
                    case "=":
                    case "!":
                        if (i+1 < expression.Length && expression[i + 1] == '=') {
                            token += "=";
                            i++;
                        }
                        break;
                    case "&":
                        // Only doubled "&&" and "||" are operators; a single '&' or '|' falls
                        // through as an unknown character.
                        if (i + 1 < expression.Length && expression[i + 1] == '&') {
                            token += "&";
                            i++;
                        }
                    break;
                    case "|":
                        if (i + 1 < expression.Length && expression[i + 1] == '|') {
                            token += "|";
                            i++;
                        }
                        break;
                    default:
                        // skip
                        break;
                }

                switch (token) { // Current token is an operator.
                    case "+":
                        // A unary plus pushes nothing and leaves lastValidToken as Token.Operand.
                        if (lastValidToken == Token.Operand) {
                            // simply skip the unary operator (+)15 == 15
                        } else {
                            Collapse(operators, vals, token);
                            operators.Push(token);
                            lastValidToken = Token.Operand;
                        }
                        break;
                    case "-":
                        if (lastValidToken == Token.Operand) {
                            // if the - is unary (it normally shouldn't be expected to be operand directly)
                            // turn the original value negative, replace the operator character with a tilde (so that 
                            // collapse would not hang on the - infinitely)
                            operators.Push("~");
                        } else {
                            // The unary "~" above is pushed without Collapse and has precedence
                            // 60, so it takes its operand before *, / or ^ do: "2*-3" gives -6.
                            Collapse(operators, vals, token);
                            operators.Push(token);
                            lastValidToken = Token.Operand;
                        }
                        break;
                    case "$abs":
                    case "$sign":
                    case "$sqrt":
                    case "!":
                        // Prefix functions and "!" are allowed only where an operand is expected,
                        // and they bind tightly: "$abs2+3" is abs(2)+3 = 5, while "$sqrt(7+2)"
                        // gives 3.
                        if (lastValidToken != Token.Operand) {
                            throw new ArgumentException("Expected Operand, got " + token);
                        }
                        operators.Push(token);
                        break;
                    case "*":
                    case "^":
                    case "/":
                    case "<":
                    case ">":
                    case "=":
                    case "<=":
                    case ">=":
                    case "==":
                    case "!=":
                    case "&&":
                    case "||":
                    case "$min":
                    case "$max":
                    case "$xor":
                    case "%":
                        // Collapse first applies stacked operators of equal or higher precedence,
                        // which makes chains left-associative: "8/4/2" is (8/4)/2 = 1. "$min",
                        // "$max" and "$xor" are written between their operands, as in "3$min5" =
                        // 3.
                        if (lastValidToken != Token.Operator) {
                            throw new ArgumentException("Expected Operator, got " + token);
                        }
                        Collapse(operators, vals, token);
                        operators.Push(token);
                        lastValidToken = Token.Operand;
                        break;
                    case ")":
                        // Applies everything back to the matching "(", which Collapse leaves in
                        // place, and then pops it. lastValidToken stays Token.Operator, so a
                        // binary operator may follow the group.
                        Collapse(operators, vals, token);
                        operators.Pop(); // just pop the opening brace
                        break;
                    case "(":
                        // lastValidToken is unchanged, so a '-' after "(" that follows an operator
                        // is still unary.
                        operators.Push(token);
                        break;
                    default: // All valid tokens checked. Not valid token has been found.
                        // Any other character becomes a 0 operand, so "x+1" gives 1. With
                        // failOnToken set, the whole evaluation returns 0 at the first such
                        // character.
                        if (failOnToken) {
                            return 0;
                        }
                        shouldPushValue = true;
                        lastValidToken = Token.Operator;
                        break;
                }

                // Only the first character of an unknown run pushes 0, so "abc" counts as a single
                // operand.
                if (shouldPushValue && !last_was_operator) {
                    vals.Push(0);
                }

                last_was_operator = shouldPushValue;
            }

            return vals.Peek();
        }

        /// <summary>
        /// "(" has the highest precedence, so the loop always reaches it and returns without
        /// popping it. This keeps each group separate. For ")", the first test short-circuits, so
        /// Precedence is never asked about ")".
        /// </summary>
        private static void Collapse(Stack<string> ops, Stack<double> vals, string newOp) {
            while (newOp == ")" || Precedence(ops.Peek()) >= Precedence(newOp)) {
                string op = ops.Peek();
                switch (op) {
                    case "(":
                        return;
                    case "-":
                    case "+":
                    case "/":
                    case "*":
                    case "^":
                    case "<":
                    case ">":
                    case "<=":
                    case ">=":
                    case "=":
                    case "==":
                    case "!=":
                    case "&&":
                    case "||":
                    case "$min":
                    case "$xor":
                    case "$max":
                    case "%":
                        // The right operand lies on top, so it is popped first to keep v1 op v2 in
                        // written order.
                        double v2 = vals.Pop();
                        double v1 = vals.Pop();
                        vals.Push(OperateBinary(v1, op, v2));
                        break;
                    case "$abs":
                    case "$sign":
                    case "$sqrt":
                    case "!":
                    case "~":
                        vals.Push(OperateUnary(op, vals.Pop()));
                        break;
                }
                ops.Pop();
            }
        }

        /// <summary>
        /// "!" maps 0 to 1 and everything else to 0; "~" is the unary minus pushed by Evaluate.
        /// </summary>
        private static double OperateUnary(string op, double v) {
            switch (op) {
                case "!":
                    return v == 0 ? 1 : 0;
                case "~":
                    return -v;
                case "$abs":
                    return Math.Abs(v);
                case "$sign":
                    return Math.Sign(v);
                case "$sqrt":
                    return Math.Sqrt(v);
            }
            throw new ArgumentException("Invalid unary operator \"" + op + "\"");
        }

        /// <summary>
        /// "$xor" gives 1 when exactly one operand is zero. Division and % by zero follow IEEE
        /// double rules and do not throw.
        /// </summary>
        private static double OperateBinary(double v1, string op, double v2) {
            switch (op) {
                case "-":
                    return v1 - v2;
                case "+":
                    return v1 + v2;
                case "/":
                    return v1 / v2;
                case "*":
                    return v1 * v2;
                case "^":
                    return Math.Pow(v1, v2);
                case "<":
                    return v1 < v2 ? 1 : 0;
                case ">":
                    return v1 > v2 ? 1 : 0;
                case "<=":
                    return v1 <= v2 ? 1 : 0;
                case ">=":
                    return v1 >= v2 ? 1 : 0;
                case "=":
                case "==":
                    return v1 == v2 ? 1 : 0;
                case "!=":
                    return v1 != v2 ? 1 : 0;
                case "&&":
                    return (v1 == 0 || v2 == 0) ? 0 : 1; // != 0 is true, 0 is not true
                case "||":
                    return (v1 == 0 && v2 == 0) ? 0 : 1;
                case "$min":
                    return Math.Min(v1, v2);
                case "$max":
                    return Math.Max(v1, v2);
                case "$xor":
                    return ((v1 == 0) ^ (v2 == 0)) ? 1 : 0;
                case "%":
                    return v1 % v2;
            }

            throw new ArgumentException("Invalid binary operator \"" + op + "\"");
        }

        /// <summary>
        /// Higher numbers bind tighter, from logic at 10 up to "(" at 100.
        /// </summary>
        private static int Precedence(string op) {
            switch (op) {
                case "&&":
                case "||":
                case "$xor":
                    return 10;
                case "=":
                case "==":
                case "!=":
                    return 20;
                case "<":
                case ">":
                case "<=":
                case ">=":
                    return 30;
                case "+":
                case "-":
                    return 40;
                case "*":
                case "/":
                    return 50;
                case "%":
                    return 52;
                case "^":
                    return 55;
                case "!":
                case "~":
                    return 60;
                case "$min":
                case "$max":
                    return 80;
                case "$abs":
                case "$sqrt":
                    return 90;
                case "$sign":
                    return 95;
                case "(":
                    return 100;
            }

            throw new ArgumentException("Invalid operator \"" + op + "\"");
        }

        /// <summary>
        /// Operand means an operand is expected next; Operator means one has just been read.
        /// </summary>
        private enum Token {
            Operator,
            Operand
        }
    }
}
