namespace Talrenix.CUP.Params
{
    /// <summary>
    /// A parameter of a configuration command. RawValue is the text that goes into the raw command.
    /// </summary>
    public interface IParam
    {
        string Name { get; set; }
        string RawValue { get; set; }
    }

    /// <summary>
    /// A parameter that takes its display labels from the template's Display attribute.
    /// </summary>
    public interface IParamDisplay
    {
        void ParseDisplay(string display);
    }

    /// <summary>
    /// A parameter that takes its allowed values from the template's Values attribute.
    /// </summary>
    public interface IParamValues
    {
        void ParseValues(string[] values);
    }

    /// <summary>
    /// A number with a unit and an optional range from the template's Unit, Min and Max attributes.
    /// </summary>
    public interface INumericParam
    {
        string Unit { get; set; }
        void SetMin(string min);
        void SetMax(string max);
    }
}
