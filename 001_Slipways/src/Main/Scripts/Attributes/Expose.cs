/*
 * Method-only marker attribute with no members, applied at most once and not inherited.
 */
using System;

namespace Slipways.Main.Scripts.Attributes
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class Expose : Attribute
    {
    }
}
