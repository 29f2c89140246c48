using System;

namespace Talrenix.CUP.Params
{
    public abstract class Param : IParam
    {
        public string Name { get; set; }
        public abstract string RawValue { get; set; }

        /// <summary>
        /// A shallow copy: the template's value and label lists are shared, the value is not.
        /// </summary>
        public static IParam Copy(IParam p) => (IParam)((Param)p).MemberwiseClone();

        /// <summary>
        /// Creates an empty parameter from a template's Type attribute.
        /// </summary>
        public static IParam Create(string type)
        {
            switch (type)
            {
                case "String": return new StringParam();
                case "Numeric": return new NumericParam();
                case "List": return new ListParam();
                case "Unused": return new UnusedParam();
                default: throw new NotSupportedException("Unknown parameter type '" + type + "'");
            }
        }
    }

    public class StringParam : Param
    {
        public string Value { get; set; }
        public override string RawValue { get => Value; set => Value = value; }
    }

    /// <summary>
    /// Limits are kept for the client to enforce; the value is written in the invariant culture.
    /// </summary>
    public class NumericParam : Param, INumericParam
    {
        public double Value { get; set; }
        public double? Min { get; set; }
        public double? Max { get; set; }
        public string Unit { get; set; }

        public override string RawValue
        {
            get => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            set => Value = double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public void SetMin(string min) => Min = Parse(min);
        public void SetMax(string max) => Max = Parse(max);

        private static double? Parse(string value) => string.IsNullOrEmpty(value) ? (double?)null : double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// One of the template's values; Display holds a label for each value, in the same order.
    /// </summary>
    public class ListParam : Param, IParamValues, IParamDisplay
    {
        public string[] Values { get; private set; }
        public string[] Display { get; private set; }
        public string Value { get; set; }
        public override string RawValue { get => Value; set => Value = value; }

        public void ParseValues(string[] values) => Values = values;
        public void ParseDisplay(string display) => Display = display?.Split(';');
    }

    /// <summary>
    /// A slot of the raw command that is not used: it is left empty and never written to the file.
    /// </summary>
    public class UnusedParam : Param
    {
        public override string RawValue { get => string.Empty; set { } }
    }
}
