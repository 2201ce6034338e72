using System;

namespace Igc2GoogleEarth
{
    /// <summary>
    /// Ends a conversion without an error message; the converters' catch blocks test for it.
    /// </summary>
    public class AbortException : Exception
    {
    }
}
