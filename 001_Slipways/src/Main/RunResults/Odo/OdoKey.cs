/*
 * Identifies one odometer entry by a stat plus a context string, such as "global" or a
 * mode+difficulty string. It converts to and from a compact string form, and a TypeConverter
 * exposes that form so keys can act as strings when persisted. Equality and hashing compare by
 * value, so a key built fresh for a lookup matches a stored key built elsewhere.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Meve.Enums;
using Meve.Worlds.Persistence;
using Slipways.Toplevel.Governing;

namespace Slipways.Main.RunResults.Odo
{
[TypeConverter(typeof(OdoKeyConverter))]
public class OdoKey
{
    public OdoStat Stat { get; }
    public string Context { get; }

    public OdoKey(OdoStat stat, string context)
    {
        Stat = stat;
        Context = context;
    }

    public string Serialize()
    {
        // The global context is left out to keep the text short. ConnectionsBuilt becomes
        // "ConnectionsBuilt", while MostPlanets in "standard_known+reasonable" becomes
        // "MostPlanets//standard_known+reasonable".
        if (Context == "global")
        {
            return Stat.EnumName;
        }
        
        return $"{Stat.EnumName}//{Context}";
    }

    public static OdoKey Deserialize(string str)
    {
        string enumStr, context;
        // Text with no "//" is read back as the global context, which mirrors Serialize. Only the
        // part between the first and second "//" becomes the context.
        if (str.Contains("//"))
        {
            var split = str.Split(new[] {"//"}, StringSplitOptions.None);
            enumStr = split[0];
            context = split[1];
        }
        else
        {
            enumStr = str;
            context = "global";
        }

        return new OdoKey(RichEnum.ValueByName<OdoStat>(enumStr), context);
    }

    public override string ToString()
    {
        return Serialize();
    }

    #region Overrides for equality comparison + hashcode
    
    protected bool Equals(OdoKey other)
    {
        // Stat is compared with object.Equals and Context with ordinal string equality.
        return Equals(Stat, other.Stat) && Context == other.Context;
    }

    public override bool Equals(object obj)
    {
        if (obj is null)
            return false;
        if (ReferenceEquals(this, obj))
            return true;
        if (obj.GetType() != GetType())
            return false;
        return Equals((OdoKey) obj);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // Null fields hash as 0, and unchecked lets the multiply by 397 wrap around on
            // overflow.
            return ((Stat != null ? Stat.GetHashCode() : 0) * 397) ^ (Context != null ? Context.GetHashCode() : 0);
        }
    }
    
    #endregion
}

public class OdoKeyConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
        return sourceType == typeof(string);
    }
    
    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
        return destinationType == typeof(string);
    }
    
    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        // A null value maps to a null key. Any type other than string throws PersistenceException.
        if (value == null)
        {
            return null;
        }
        if (value is string str)
        {
            return OdoKey.Deserialize(str);
        }
        throw new PersistenceException($"Cannot perform {nameof(OdoKey)} conversion from {value}");
    }
    
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
        Type destinationType)
    {
        // Anything that is not an OdoKey, including null, throws rather than converting.
        if (value is OdoKey key)
        {
            return key.Serialize();
        }
        throw new PersistenceException($"Cannot perform {nameof(OdoKey)} conversion on {value}");
    }
}
}
