namespace GALMEZA.TestExecutive.Models
{
    /// <summary>
    /// List of reasons to not execute the method successfully.
    /// </summary>
    public enum StepFailType
    {
        /// <summary>
        /// The exit state method didn't return a passed value.
        /// </summary>
        ExitState = 0,

        /// <summary>
        /// The enter state method didn't return a passed value.
        /// </summary>
        EnterState = 1,

        /// <summary>
        /// The method defined as the method is not defined/configured in the library.
        /// </summary>
        MethodNotFound = 2,

        /// <summary>
        /// The method execution returned a failed result or an exception was thrown.
        /// </summary>
        MethodExecution = 3,

        /// <summary>
        /// The children returned a failed result, thus the parent is failed too.
        /// </summary>
        ChildrenInherited = 4,

        /// <summary>
        /// The script was canceled by the user.
        /// </summary>
        ScriptCanceled = 5
    }
}
