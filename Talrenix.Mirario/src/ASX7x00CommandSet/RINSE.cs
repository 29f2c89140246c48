/*
 * RINSE takes no arguments; validation accepts only a lone name token, and the class overrides
 * nothing, so transmission and reply handling come from InstCommand.
 */
namespace TALRENIX.Mirario.ASX7x00CommandSet
{
    public class RINSE : InstCommand
    {
        internal const string ALIAS = "RINSE";
        private enum parameter { name, count }
        internal static int ParameterCount { get { return (int)parameter.count; } }

        internal RINSE(Talrenix.Mirario.ASX_7000 UI_ptr, string[] tokens)
            : base(tokens[(int)parameter.name], UI_ptr)
        { }

        internal static bool validCommandElements(string[] tokens)
        {
            // Any extra token fails, but the name's text is not checked here.
            return tokens.Length == ParameterCount;
        }
    }
}
