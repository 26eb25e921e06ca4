namespace Slipways.General.GameData.Effects
{
    /// <summary>
    /// A declarative parameter.
    /// </summary>
    public interface IDeclarativeParam
    {
        /// <summary>
        /// Should be a valid C# name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Returns whether or not the given declaration can be parsed as a value by this parameter.
        /// </summary>
        /// <param name="declaration">The declared value.</param>
        /// <returns>Whether or not the given declaration can be parsed as a value by this parameter.</returns>
        bool CanParse(string declaration);

        /// <summary>
        /// Parse the given declaration, convert it to a valid value, and return.
        /// </summary>
        /// <param name="declaration">The string to parse.</param>
        /// <returns>The result value.</returns>
        /// <exception cref="T:System.FormatException">The declaration has a format error.</exception>
        object ParseValue(string declaration);
    }
}
