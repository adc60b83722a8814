/*
 * Evaluates an arithmetic expression string with +, -, *, / and parentheses, after replacing
 * letter-only variable names with text from a dictionary. Evaluate strips spaces, substitutes
 * variables, then passes the string to Eval_Impl. Eval_Impl splits the top level into a list of
 * numbers and a parallel list of operators, evaluating each parenthesized group recursively as a
 * single number. ProcessOperations then folds the two lists by priority. Exceptions raised while
 * parsing or folding become NaN.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class Equation
{
    // The value to return if the evaluation fails.
    private const double Error = double.NaN;

    // Borrowing the approach used here: http://stackoverflow.com/a/10552458
    private static readonly char[] Operators = new char[]{ '+', '-', '*', '/', '(', ')' };

    // Lower number has lower priority.  Multiplication and division before addition and subtraction.
    private static readonly Dictionary<int, int> OperatorPriority = new Dictionary<int, int>
    {
        { '*', HighestPriority },
        { '/', HighestPriority },
        { '+', LowestPriority },
        { '-', LowestPriority }
    };
        
    /// <summary>
    /// ProcessOperations walks every integer from HighestPriority down to LowestPriority, so any
    /// new priority level must fall inside this range.
    /// </summary>
    private const int LowestPriority  = 4;
    private const int HighestPriority = 5;

    /// <summary>
    /// Parentheses count as operators here, so they also end a pending number in Eval_Impl.
    /// </summary>
    private static bool IsDefinedOperator(char op)
    {
        for (int i = 0; i < Operators.Length; ++i) {
            if (Operators[i] == op) {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Substitution runs before the try block, so an undefined variable's exception leaves this
    /// method instead of becoming NaN. Example: "2 * x" with x mapped to "3" becomes "2*x", then
    /// "2*3", which evaluates to 6.
    /// </summary>
    public double Evaluate(string equation, Dictionary<string, string> variableValues)
    {
        equation = RemoveSpaces(equation);

        equation = SubstituteValuesForVariables(equation, variableValues);

        try
        {
            return Eval_Impl(equation);
        }
        catch (Exception)
        {
            return Error;
        }

    }

    /// <summary>
    /// Only characters at depth 0 are split into numbers and operators; a whole parenthesized group
    /// is cut out and evaluated by a recursive call. Example "2*(3+1)": 2 is pushed when '*'
    /// arrives, "3+1" recurses to 4, giving numbers [2,4] and operations ['*'], which fold to 8.
    /// </summary>
    private double Eval_Impl(string equation)
    {
        int depth = 0;
        // startOfGroup is set only when depth leaves 0, so nested parentheses stay inside the
        // outer group's substring.
        int startOfGroup = 0;
        var numbers = new List<double>();
        var operations = new List<char>();

        var currentNumber = new StringBuilder();
        bool negateNextOperation = false;

        for (var i = 0; i < equation.Length; i++)
        {
            var c = equation[i];

            // A top-level operator character ends the digits collected so far; this check runs
            // before the character itself is handled below.
            if (depth == 0 && IsDefinedOperator(c) && currentNumber.Length > 0)
            {
                // Workaround for something like 2-(3+1) -> 2-1*(3+1)
                bool isParenthesesWithMinusSign = c == '(' && currentNumber.Length == 1 && currentNumber[0] == '-';
                if (isParenthesesWithMinusSign)
                {
                    negateNextOperation = true;
                }
                else
                {
                    // Invariant culture means '.' is always the decimal separator; text that
                    // cannot be parsed throws, and Evaluate turns that into NaN.
                    numbers.Add(double.Parse(currentNumber.ToString(), CultureInfo.InvariantCulture));
                }
                
                currentNumber.Length = 0;
            }

            if (c == '(')
            {
                if (depth == 0)
                {
                    startOfGroup = i + 1;
                }
                ++depth;
            }
            else if (c == ')')
            {
                --depth;
                if (depth == 0)
                {
                    // The substring excludes the outer parentheses: "2*(3+(1))" yields "3+(1)",
                    // which the recursive call splits again.
                    string group = equation.Substring(startOfGroup, i - startOfGroup);
                    double result = Eval_Impl(group);
                    numbers.Add(negateNextOperation ? -result : result);
                    negateNextOperation = false;
                }
            }
            else if (depth == 0)
            {
                if (IsDefinedOperator(c))
                {
                    // Operator can be defined, but we still need to check the context (E.g.
                    // '-' is an operator, but we need to ensure that it is being used as an 
                    // operator as in '5 - 3', and not as a minus sign for a negative number 
                    // as in '-3'
                    if (c == '-')
                    {
                        // A '-' starts a negative number at the start of the string or right after
                        // any operator except ')'. So in "5*-3" it is a sign, while in "(1)-2" it
                        // is subtraction.
                        bool isUsingNegativeSignForNumber = (i == 0 || (equation[i - 1] != ')' && IsDefinedOperator(equation[i - 1])));
                        if (isUsingNegativeSignForNumber)
                        {
                            currentNumber.Append(c);
                        }
                        else
                        {
                            // It is acting as an operator as in '5 - 3'
                            operations.Add(c);
                        }
                    }
                    else
                    {
                        operations.Add(c);
                    }
                }
                else 
                {
                    currentNumber.Append(c);
                }

            }
        }

        // The last number has no following operator to end it, so it is flushed here.
        if (currentNumber.Length > 0)
        {
            numbers.Add(double.Parse(currentNumber.ToString(), CultureInfo.InvariantCulture));
        }

        return ProcessOperations(numbers, operations);
    }

    private string RemoveSpaces(string equation)
    {
        return equation.Replace(" ", string.Empty);
    }

    /// <summary>
    /// Division uses IEEE doubles, so dividing by zero gives infinity or NaN instead of throwing.
    /// </summary>
    private double PerformOperation(double value1, double value2, char operation)
    {
        switch (operation)
        {
            case '+':
            return value1 + value2;

            case '-':
            return value1 - value2;

            case '*':
            return value1 * value2;

            case '/':
            return value1 / value2;

            default:
            throw new Exception("Unknown operation");
        }
    }

    /// <summary>
    /// numbers[i] and numbers[i+1] are the operands of operations[i], so numbers always holds one
    /// more item than operations. Example "2+3*4": the priority 5 pass turns [2,3,4]/[+,*] into
    /// [2,12]/[+], and the priority 4 pass gives [14].
    /// </summary>
    private double ProcessOperations(List<double> numbers, List<char> operations)
    {
        for (int priority = HighestPriority; priority >= LowestPriority; --priority)
        {
            for (int i = 0; i < operations.Count; ++i)
            {
                if (OperatorPriority[operations[i]] == priority)
                {
                    double result = PerformOperation(numbers[i], numbers[i + 1], operations[i]);
                    // The result replaces the right operand and the left one is removed.
                    // Decrementing i rechecks the same index, so equal priorities fold left to
                    // right: "8-2-1" gives 6, then 5.
                    numbers[i + 1] = result;
                    operations.RemoveAt(i);
                    numbers.RemoveAt(i);
                    --i;
                }
            }
        }

        // Input such as "(1)(2)" leaves two numbers with no operator between them, which ends up
        // as NaN through Evaluate.
        if (numbers.Count != 1)
        {
            throw new Exception();
        }

        return numbers[0];
    }

    /// <summary>
    /// Names are runs of letters only, so "x2" is read as the name x followed by the digit 2. Each
    /// value's text is inserted verbatim and then parsed like any other part of the expression.
    /// </summary>
    private static string SubstituteValuesForVariables(string equation, Dictionary<string, string> variableValues)
    {
        var resultBuilder = new StringBuilder();
        var variableBuilder = new StringBuilder();

        for (var i = 0; i < equation.Length; ++i)
        {
            var ch = equation[i];

            // Variables are a bit dumb at the moment.  They can only be all letters.
            if (char.IsLetter(ch))
            {
                variableBuilder.Append(ch);
            }
            else
            {
                if (variableBuilder.Length > 0)
                {
                    string variableString = variableBuilder.ToString();
                    if (variableValues.ContainsKey(variableString))
                    {
                        resultBuilder.Append(variableValues[variableString]);
                    }
                    else
                    {
                        throw new Exception("Undefined variable in equation: '" + variableString + "'!");
                    }
                    variableBuilder.Length = 0;
                }
                // The non-letter that ended a name is copied after that name's value.
                resultBuilder.Append(ch);
            }
        }

        // A name at the very end of the string has no following character to flush it.
        if (variableBuilder.Length > 0)
        {
            string variableString = variableBuilder.ToString();
            if (variableValues.ContainsKey(variableString))
            {
                resultBuilder.Append(variableValues[variableString]);
            }
            else
            {
                throw new Exception("Undefined variable in equation: '" + variableString + "'!");
            }
            variableBuilder.Length = 0;
        }

        return resultBuilder.ToString();
    }
}
