/*
 * Event data carrying a text description of an updater operation.
 */
using System;

namespace pelrora.LiveUpdate
{
    public class ModelUpdaterOperationEventArgs : EventArgs
    {
        public string description { set; get; }
    }
}
