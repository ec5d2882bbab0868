/*
 * Contract for items exposing an identifying Guid and a long last-modified stamp.
 */
using System;

namespace pelrora.Goos
{
    public interface IModificationAwareGoo
    {
        Guid componentId { get; }
        long lastModified { get; }
    }
}
