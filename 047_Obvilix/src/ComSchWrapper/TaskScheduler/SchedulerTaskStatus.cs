namespace ComSchWrapper.TaskScheduler
{
    // Encapsulates the TaskState enumeration, which indicates the state of a task
    public enum SchedulerTaskStatus
    {
        /// <summary>
        /// Values are kept exactly as listed because they are compared with status codes returned
        /// by the Windows Task Scheduler.
        /// </summary>
        Ready = 267008, // The task is ready to be executed, but no process is running it

        Running = 267009, // The task is currently running.

        NotScheduled = 267013,

        NeverRun = 267011,

        Disabled = 267010,

        NoMoreRuns = 267012, // The task is not scheduled to run anytime soon.

        Terminated = 267014, // The task has exceeded the time limit specified in its Settings and was terminated by the Task Scheduler, or was stopped manually by the user.

        NoTriggers = 267015, // The task has no triggers

        NoTriggerTime = 267016
    }
}
