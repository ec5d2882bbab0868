namespace pelrora.LiveUpdate
{
    /// <summary>
    /// Modeller state saved before a live update (message suppression level and mesh lock), restored afterwards.
    /// </summary>
    struct SuppressionObject
    {
        /// <summary>
        /// Level read from getMessageSuppression and passed back unchanged to suppressMessages.
        /// </summary>
        public int suppressionState;
        public bool meshLockState;
    }
}
