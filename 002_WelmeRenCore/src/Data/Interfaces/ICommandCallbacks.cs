namespace WelmeRen.Core.Data.Interfaces
{
    /// <summary>
    /// Indicates the type of command that is issued to host applications.
    /// </summary>
    public enum HostApplicationCommand
    {
        /// <summary>
        /// Values run 0 to 6 in this order, and an unset field equals LoginDataManageSystem. New
        /// commands go at the end to keep earlier values.
        /// </summary>
        LoginDataManageSystem,
        CheckInDataManageSystem,
        UpdateLayoutFloorSize,
        CreateLayout,
        CreateLayoutFromTemplate,
        OpenLayout,
        OpenLayoutFromVault,
        Render
    }

    /// <summary>
    /// Interface that defines the sequence of events that a command object may wish to call when wrapping a command
    /// a consumer wishes to process asynchronously.
    /// </summary>
    public interface ICommandCallbacks
    {
        /// <summary>
        /// The result to be returned when a command is invalid.
        /// </summary>
        string InvalidResult { get; }

        /// <summary>
        /// Called when asynchronous tasks have completed and results are available.
        /// <para> It also triggers the next command in the command queue for it to execute.</para>
        /// </summary>
        /// <param name="result"></param>
        void Done(object result);
    }
}
