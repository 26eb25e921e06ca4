using System.Collections.Generic;

namespace Slipways.General.Templates
{
    /// <summary>
    /// An interface defining an object which processes templates into values.
    /// </summary>
    public interface ITemplateProcessor
    {
        /// <summary>
        /// Provide defaults for the template keys.
        /// </summary>
        /// <returns>Default template strings.</returns>
        IReadOnlyDictionary<string, object> ProvideDefaults();

        /// <summary>
        /// Process the input string, potentially using configuration strings, into an output string.
        /// </summary>
        /// <param name="configuration">Configuration strings.</param>
        /// <param name="input">The input string to process.</param>
        /// <returns>A processed string.</returns>
        string Process(IReadOnlyDictionary<string, object> configuration, string input);
    }
}
