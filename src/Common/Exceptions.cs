/*
 * Nests an Exception subclass whose message is exactly the description string passed to its
 * constructor.
 */
using System;

namespace pelrora.Common
{
    internal class Exceptions
    {
        public class LiveLinkUserReadableException : Exception
        {
            public LiveLinkUserReadableException(string description) : base(description)
            {
            }
        }
    }
}
