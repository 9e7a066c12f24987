/*
 * Schedule that stores only the next run time, serializable both as a .NET serializable type and
 * as a data contract whose one member is NextRunTime.
 */
using System;
using Obvilix.Console.SDK;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Obvilix.Server.TaskProcessor
{
  // Please do not change the class name! Needs to match C++ code for deserialization.
  [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "ObvilixCore/ObvilixFrameworks SerializedObject is not disposable. We cannot make this type disposable.")]
  [Serializable]
  [DataContract]
  public class WindowsSchedulerTaskSchedule : TaskSchedule
  {
    [DataMember]
    public DateTime NextRunTime { get; set; }

    internal WindowsSchedulerTaskSchedule(DateTime nextRunTime)
    {
      this.NextRunTime = nextRunTime;
    }

    /// <summary>
    /// DateTime.MinValue means there is no next run: dateTime is still set to that value, but the
    /// method returns false.
    /// </summary>
    public override bool GetNextRunTime(out DateTime dateTime)
    {
      dateTime = NextRunTime;
      if (NextRunTime == DateTime.MinValue)
      {
        return false;
      }
      return true;
    }
  }
}
