/*
 * Holds a string ID, an English fallback and the parameters as strings, and resolves them through
 * Localization.L each time it is converted to text. Only the ID and parameters are serialized to
 * JSON, so a deserialized instance has no fallback text.
 */
using System.Linq;
using Newtonsoft.Json;

namespace Slipways.General.Localizations;

[System.Serializable]
public class LocalizedString
{
    [JsonProperty] private string _stringID;
    [JsonIgnore] private string _englishText;
    [JsonProperty] private string[] _parameters;

    [JsonIgnore]
    public string ID => _stringID;

    [JsonIgnore]
    public string FallbackText => _englishText;

    [JsonConstructor]
    private LocalizedString()
    {
    }

    public LocalizedString(string stringId, string englishText, params object[] parameters)
    {
        _stringID = stringId;
        _englishText = englishText;
        // Parameters are converted to strings once, at construction.
        _parameters = parameters.Select(o => o.ToString()).ToArray();
    }

    public override string ToString() => Localization.L(_stringID, _englishText, _parameters);

    public static readonly LocalizedString Empty = new("", "");
    
    public static implicit operator string(LocalizedString ls)
    {
        // A null reference converts to a null string instead of throwing.
        if (ls == null)
        {
            return null;
        }
        return ls.ToString();
    }
}
