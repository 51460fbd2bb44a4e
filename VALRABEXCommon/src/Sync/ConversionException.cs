using System;

namespace VALRABEX.Common.Sync
{
    /// <summary>
    /// A conversion rule or item type that cannot be used.
    /// </summary>
    public class ConversionException : Exception
    {
        public ConversionException(string message) : base(message) { }
        public ConversionException(string message, Exception inner) : base(message, inner) { }
    }
}
