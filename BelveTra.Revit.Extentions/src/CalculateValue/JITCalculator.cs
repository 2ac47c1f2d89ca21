/*
 * Evaluates a formula by recursive descent over the fields _text and _pos: Expression handles +
 * and -, Term * and /, Power ^, Unary handles signs and Primary handles the rest, each calling the
 * next tighter level. Values travel as strings or doubles, and Number converts either when
 * arithmetic needs it. Failures are thrown and caught only in CompileFormula.
 */
using System;
using System.Globalization;

namespace BelveTra.Revit.Extentions.CalculateValue
{
    /// <summary>
    /// Evaluates a formula text: numbers, quoted texts, + - * / ^, brackets and the functions the
    /// formula editor offers (abs, acos, asin, atan, cos, exp, log, pi(), round, rounddown,
    /// roundup, sin, sqrt, tan); "+" joins texts. Errors are collected in errors.
    /// </summary>
    public class JITCalculator
    {
        public bool ShowMessages = true;
        public bool ConcatanateErrorMessages = false;
        public string errors = string.Empty;

        private string _text;
        private int _pos;

        /// <summary>
        /// Sets value and returns true only when the whole text parses. For example, "2 3" fails at
        /// the 3, and value is then left unchanged.
        /// </summary>
        public bool CompileFormula(string formula, ref object value)
        {
            try
            {
                _text = formula ?? string.Empty;
                _pos = 0;
                object result = Expression();
                SkipSpaces();
                if (_pos < _text.Length)
                    throw new FormatException("Unexpected '" + _text[_pos] + "' at " + _pos);
                value = result;
                return true;
            }
            catch (Exception ex)
            {
                errors = ConcatanateErrorMessages ? errors + ex.Message + Environment.NewLine : ex.Message;
                if (ShowMessages)
                    Utilities.MessageBoxUtilities.ShowTextError(ex.Message);
                return false;
            }
        }

        private object Expression()
        {
            object left = Term();
            while (Next('+') || Next('-'))
            {
                // Next has just stepped past the operator, so the operator is the character before
                // _pos. Operators of one level apply left to right: 10 - 2 - 3 gives 5.
                char op = _text[_pos - 1];
                object right = Term();
                // A text on either side makes + join, so "a" + 1 gives "a1". Minus sends texts
                // through Number, which fails unless they parse as numbers.
                if (op == '+' && (left is string || right is string))
                    left = Convert.ToString(left, CultureInfo.InvariantCulture) + Convert.ToString(right, CultureInfo.InvariantCulture);
                else
                    left = op == '+' ? Number(left) + Number(right) : Number(left) - Number(right);
            }
            return left;
        }

        private object Term()
        {
            object left = Power();
            while (Next('*') || Next('/'))
            {
                char op = _text[_pos - 1];
                double right = Number(Power());
                left = op == '*' ? Number(left) * right : Number(left) / right;
            }
            return left;
        }

        private object Power()
        {
            object baseValue = Unary();
            // The exponent recurses into Power, so ^ groups to the right: 2^3^2 is 2^9 = 512. A
            // leading sign is part of the base, so -2^2 gives 4.
            if (Next('^'))
                return Math.Pow(Number(baseValue), Number(Power()));
            return baseValue;
        }

        private object Unary()
        {
            if (Next('-'))
                return -Number(Unary());
            if (Next('+'))
                return Number(Unary());
            return Primary();
        }

        private object Primary()
        {
            SkipSpaces();
            if (Next('('))
            {
                object inner = Expression();
                Expect(')');
                return inner;
            }
            if (_pos < _text.Length && _text[_pos] == '"')
                return Text();
            // Digits, points and exponent letters are gathered, with a sign allowed only right
            // after E or e, as in 1.5e-3. double.Parse then rejects malformed slices such as
            // 1.2.3.
            if (_pos < _text.Length && (char.IsDigit(_text[_pos]) || _text[_pos] == '.'))
            {
                int start = _pos;
                while (_pos < _text.Length && (char.IsDigit(_text[_pos]) || _text[_pos] == '.' || _text[_pos] == 'E' || _text[_pos] == 'e'
                    || ((_text[_pos] == '-' || _text[_pos] == '+') && (_text[_pos - 1] == 'E' || _text[_pos - 1] == 'e'))))
                    _pos++;
                return double.Parse(_text.Substring(start, _pos - start), CultureInfo.InvariantCulture);
            }
            // Anything else must be a name of letters followed by '('. Case is ignored and spaces
            // may come before the bracket, so SQRT (4) gives 2.
            int nameStart = _pos;
            while (_pos < _text.Length && char.IsLetter(_text[_pos]))
                _pos++;
            string name = _text.Substring(nameStart, _pos - nameStart).ToLowerInvariant();
            if (name.Length == 0)
                throw new FormatException("Value expected at " + _pos);
            Expect('(');
            // pi takes no argument and every other name takes exactly one. An unknown name fails
            // only after its argument and ')' have been read.
            if (name == "pi")
            {
                Expect(')');
                return Math.PI;
            }
            double x = Number(Expression());
            Expect(')');
            switch (name)
            {
                case "abs": return Math.Abs(x);
                case "acos": return Math.Acos(x);
                case "asin": return Math.Asin(x);
                case "atan": return Math.Atan(x);
                case "cos": return Math.Cos(x);
                case "exp": return Math.Exp(x);
                case "log": return Math.Log10(x);
                // Halves round away from zero, so round(-2.5) gives -3. rounddown and roundup go
                // to the whole number below and above, so rounddown(-1.5) gives -2.
                case "round": return Math.Round(x, MidpointRounding.AwayFromZero);
                case "rounddown": return Math.Floor(x);
                case "roundup": return Math.Ceiling(x);
                case "sin": return Math.Sin(x);
                case "sqrt": return Math.Sqrt(x);
                case "tan": return Math.Tan(x);
            }
            throw new FormatException("Unknown function '" + name + "'");
        }

        private string Text()
        {
            var sb = new System.Text.StringBuilder();
            // Steps over the opening quote; the text ends at the next unescaped quote, and if none
            // comes, Expect throws.
            _pos++;
            while (_pos < _text.Length && _text[_pos] != '"')
            {
                char c = _text[_pos++];
                if (c == '\\' && _pos < _text.Length)
                {
                    char e = _text[_pos++];
                    if (e == 'u' && _pos + 4 <= _text.Length)
                    {
                        sb.Append((char)Convert.ToInt32(_text.Substring(_pos, 4), 16));
                        _pos += 4;
                    }
                    else
                        sb.Append(e);
                }
                else
                    sb.Append(c);
            }
            Expect('"');
            return sb.ToString();
        }

        private static double Number(object value)
        {
            return value is string s ? double.Parse(s, CultureInfo.InvariantCulture) : Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        private void SkipSpaces()
        {
            while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
                _pos++;
        }

        /// <summary>
        /// Skipping whitespace here is what allows spaces around every operator and bracket.
        /// </summary>
        private bool Next(char c)
        {
            SkipSpaces();
            if (_pos < _text.Length && _text[_pos] == c)
            {
                _pos++;
                return true;
            }
            return false;
        }

        private void Expect(char c)
        {
            if (!Next(c))
                throw new FormatException("'" + c + "' expected at " + _pos);
        }
    }
}
