/*
 * Turns one JSON conversion entry into a named number computed from string input values. The
 * constructor reads the "type" field once and picks a strategy object: either a single equation,
 * or a table of ranges that each have their own equation. Convert then just passes the inputs to
 * that strategy. An unrecognized type throws while the entry is loaded, not later when values are
 * converted.
 */
using System.Collections.Generic;
using SimpleJSON;

public class Conversion {

    public string name;

    private IConverter converter;

    public Conversion(JSONNode jsonObject) {
        name = jsonObject["name"].Value;
        converter = CreateConverter(jsonObject);
    }

    /// <summary>
    /// Type matching is exact and case-sensitive, so a value such as "Equation" or "range " reaches
    /// the exception.
    /// </summary>
    private IConverter CreateConverter(JSONNode jsonObject) {
        string converterType = jsonObject["type"].Value;
        if ("equation" == converterType) {
            return new EquationConverter(jsonObject);
        } else if ("range" == converterType) {
            return new RangeConverter(jsonObject);
        }
        throw new System.Exception("Unknown conversion type '" + converterType + "'!");
    }

    public double Convert(Dictionary<string, string> inputValues) {
        return converter.Convert(inputValues);
    }

    interface IConverter {
        double Convert(Dictionary<string, string> inputValues);
    }

    class EquationConverter : IConverter {

        private string equationString;
        private Equation equation = new Equation();

        public EquationConverter(JSONNode jsonObject) {
            equationString = jsonObject["equation"].Value;
        }
        
        public double Convert(Dictionary<string, string> inputValues) {
            return equation.Evaluate(equationString, inputValues);
        }

    }


    /// <summary>
    /// Picks an equation according to where one input variable falls among the listed ranges.
    /// </summary>
    class RangeConverter : IConverter {

        private string inputVariable;
        struct Range {
            public double Min;
            public double Max;
            public string Equation;
        }
        private Equation equation = new Equation();
        private List<Range> ranges = new List<Range>();
        
        public RangeConverter(JSONNode jsonObject) {
            inputVariable = jsonObject["input_variable"].Value;
            JSONArray rangesArray = jsonObject["ranges"].AsArray;
            for (int i=0; i<rangesArray.Count; i++) {
                JSONNode rangeNode = rangesArray[i];
                Range range;
                range.Min = rangeNode["min"].AsDouble;
                range.Max = rangeNode["max"].AsDouble;
                range.Equation = rangeNode["equation"].Value;
                ranges.Add(range);
            }
        }
        
        /// <summary>
        /// The input is parsed with the invariant culture, so "2.5" reads the same on any device
        /// locale. A key missing from the dictionary throws KeyNotFoundException.
        /// </summary>
        public double Convert(Dictionary<string, string> inputValues) {
            // first find the relevant range
            double inputValue = double.Parse(inputValues[inputVariable], System.Globalization.CultureInfo.InvariantCulture);
            string equationString = null;
            // Both bounds are inclusive and the first matching range wins. With ranges 0–10 and
            // 10–20, an input of 10 uses the first range's equation, while 25 matches neither.
            foreach (Range range in ranges) {
                if (inputValue >= range.Min
                    && inputValue <= range.Max) {
                    equationString = range.Equation;
                    break;
                }
            }
            if (equationString == null) {
                // if none found: return input value
                return inputValue;
            }
            return equation.Evaluate(equationString, inputValues);
        }

    }

}
