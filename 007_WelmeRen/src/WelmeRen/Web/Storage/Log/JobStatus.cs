namespace WelmeRen.Web.Storage.Log
{
    /// <summary>
    /// Status of a job
    /// </summary>
    public enum JobStatus
    {
        /// <summary>
        /// The three phases a job can report.
        /// </summary>
        Begin,
        End,
        Abort,
    }
}
