namespace OPCExpert.Modals
{
    /// <summary>
    /// Defines the sizes of the custom message box.
    /// </summary>
    public enum CustomMessageBoxSize
    {
        /// <summary>
        /// A small message box.
        /// </summary>
        Small=0,

        /// <summary>
        /// A medium sized message box.
        /// </summary>
        Medium = 1


    }
}
