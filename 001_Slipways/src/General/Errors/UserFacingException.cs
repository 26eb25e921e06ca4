/*
 * Exception carrying a localized string, converted to text, as its message.
 */
using System;
using Slipways.General.Localizations;

namespace Slipways.General.Errors
{
    public class UserFacingException : Exception
    {
        public UserFacingException(LocalizedString userMessage) : base((string)userMessage)
        {
        }
    }
}
