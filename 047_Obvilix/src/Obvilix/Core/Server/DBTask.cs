/*
 * Rebuilds a legacy Task from the column values of one database row. ConvertToLegacyTask packs the
 * behaviour columns into an ActionBehaviour, setting three of its private fields through
 * reflection. It passes that behaviour, the parameters, the workstations and an owner from GetUser
 * to TaskFactoryBase.CreateTask, then copies identity and timing columns onto the result. For
 * scheduled rows it rebuilds the schedule from the scheduler's event definition through
 * ConvertSchedule. Any exception that escapes those steps is traced and turns into a null result.
 */
using System;
using System.Linq;
using System.Reflection;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.MMC;
using Obvilix.Core.Server.Communication;
using Obvilix.CoreServer.Communication;
using Obvilix.Common.Loadins;
using Obvilix.Server.Scheduler;
using Obvilix.Server.TaskProcessor;

namespace Obvilix.Core.Server
{
  /// <summary>
  /// Represents a Task, constructed from a row from the database.
  /// </summary>
  public class DBTask
  {
    public int Id { get; set; }
    public TaskId TaskGuid { get; set; }
    public int TaskActionInfoId { get; set; }
    /// <summary>
    /// GetUser first reads this as the Guid of a loaded product and otherwise uses it as a plain
    /// user name.
    /// </summary>
    public string Owner { get; set; }
    public ETaskTense Tense { get; set; }
    public DateTime TaskCreationTime { get; set; }
    public DateTime TaskProcessStartTime { get; set; }
    public DateTime TaskProcessFinishTime { get; set; }
    public EDisplayOptions DisplayOptions { get; set; }
    public string TaskActionData { get; set; }
    public string Name { get; set; }
    public string GroupName { get; set; }
    /// <summary>
    /// Counted in seconds: ConvertToLegacyTask turns this and BehaviourTimeLimit into TimeSpan
    /// values, so 90 becomes 1 minute 30 seconds.
    /// </summary>
    public int BehaviourRetryTime { get; set; }
    public int BehaviourTimeLimit { get; set; }
    public int BehaviourParallelWorkstations { get; set; }
    /// <summary>
    /// Copied by reflection into the behaviour's m_attributes field, just as EditableAttributes and
    /// VisibleAttributes go to m_editableAttributes and m_visibleAttributes.
    /// </summary>
    public int BehaviourAttributes { get; set; }
    public int ProcessingAttributes { get; set; }
    /// <summary>
    /// When true, ConvertToLegacyTask looks up this task's event definition in the core scheduler
    /// to rebuild its schedule.
    /// </summary>
    public bool IsScheduled { get; set; }
    public string ActionId { get; set; }
    public string ProductId { get; set; }
    public int EditableAttributes { get; set; }
    public int VisibleAttributes { get; set; }

    public TaskActionParams TaskActionParams { get; set; }
    public TaskWorkstations TaskWorkstations { get; set; }

    ActionBehaviour TaskActionBehaviour { get; set; }

    /// <summary>
    /// Resolves Owner to a LoadinUser when it parses as a Guid naming a loaded product. Any
    /// exception on the way, such as a malformed Guid or a failing lookup, is swallowed, and the
    /// finally block falls back to a plain User named by the Owner string.
    /// </summary>
    private User GetUser(LoadinManagerServer loadinManager)
    {
      User taskOwner = null;
      try
      {
        Guid guid = new Guid(Owner);
        ProductId productId = new ProductId(guid);
        Loadin loadin = loadinManager.FindLoadin(productId);
        taskOwner = new LoadinUser(loadin.ProductInfo);
      }
      catch (Exception)
      {
      }
      finally
      {
        // Runs on both the success path and the exception path, so a failed lookup still yields a
        // User.
        if (taskOwner == null)
          taskOwner = new User(Owner);
      }
      return taskOwner;
    }

    // Convert this task to a legacy C# task that can be used in older APIs.
    public Task ConvertToLegacyTask(TaskProcessorBase taskProcessorBase)
    {
      Task result = null;
      try
      {
        ActionBehaviour behaviour = new ActionBehaviour();
        // TimeSpan(0, 0, s) accepts seconds beyond 59, so a value of 3600 gives one hour.
        behaviour.ActiveTime = new TimeSpan(0, 0, BehaviourRetryTime);
        behaviour.ActionTimeoutTime = new TimeSpan(0, 0, BehaviourTimeLimit);
        behaviour.RecommendedParallelWorkstations = BehaviourParallelWorkstations;

        // These hackjobs are necessary because the properties don't have a public setter.
        // The class is not clearly designed w.r.t. access levels.
        ReflectionSetPrivateField(behaviour, "m_attributes", BehaviourAttributes);
        // A renamed or missing field makes ReflectionSetPrivateField throw, and the catch below
        // turns that into a null task.
        ReflectionSetPrivateField(behaviour, "m_editableAttributes", EditableAttributes);
        ReflectionSetPrivateField(behaviour, "m_visibleAttributes", VisibleAttributes);

        TaskFactoryBase factory = new TaskFactoryBase();
        // Because behaviour is non-null here, the factory skips its behaviour-getter delegate, and
        // because an owner is passed, its current-user delegates are not consulted.
        result = factory.CreateTask(TaskActionParams, TaskWorkstations, Tense, behaviour, GetUser(taskProcessorBase.LoadinManager));

        result.Id = TaskGuid;
        result.DisplayOptions = DisplayOptions;
        result.TaskCreationTime = TaskCreationTime;
        result.TaskProcessStartTime = TaskCreationTime;
        result.TaskProcessFinishTime = TaskProcessFinishTime;

        if (IsScheduled)
        {
          // Cleared first, so a scheduled row whose event definition cannot be found leaves the
          // task with no schedule.
          result.Schedule = null;

          EventDefinition eventDefinition = taskProcessorBase.CoreScheduler.GetEventDefinition(result.Id);
          if (eventDefinition != null)
          {
            TaskSchedule schedule = taskProcessorBase.Factory.CreateTaskSchedule();
            result.Schedule = ConvertSchedule(taskProcessorBase, eventDefinition);
          }
        }
      }
      catch (Exception ex)
      {
        // Covers failures from reflection, the factory, the scheduler lookup and unknown trigger
        // types alike; callers only see null.
        taskProcessorBase.Tracer.Error("Got exception in DBTask.ConvertToLegacyTask().", ex);
        result = null;
      }
      return result;
    }

    /// <summary>
    /// Maps the stored trigger to a factory trigger of the matching kind and wraps it as the single
    /// entry of a new schedule. Each branch passes NextRunTime as the trigger's start point.
    /// </summary>
    private TaskSchedule ConvertSchedule(TaskProcessorBase taskProcessorBase, EventDefinition definition)
    {
      Trigger t;
      TriggerInfo triggerInfo = definition.TriggerInfo;

      if (triggerInfo is MonthlyTriggerInfo)
      {
        MonthlyTriggerInfo _triggerInfo = (MonthlyTriggerInfo)triggerInfo;

        // A DayOfMonth of 0 selects a weekday rule built from Day and WeekOfTheMonth; any other
        // value is one fixed day of the month, so 15 becomes the array {15}.
        if (_triggerInfo.DayOfMonth == 0)
        {
          t = taskProcessorBase.Factory.CreateMonthlyDayOfTheWeekTrigger(_triggerInfo.NextRunTime, _triggerInfo.Day, _triggerInfo.WeekOfTheMonth, _triggerInfo.Months);
        }
        else
        {
          t = taskProcessorBase.Factory.CreateMonthlyTrigger(_triggerInfo.NextRunTime, _triggerInfo.Months, new int[] { _triggerInfo.DayOfMonth });
        }
      }
      else if (triggerInfo is WeeklyTriggerInfo)
      {
        WeeklyTriggerInfo _triggerInfo = (WeeklyTriggerInfo)triggerInfo;
        t = taskProcessorBase.Factory.CreateWeeklyTrigger(_triggerInfo.NextRunTime, _triggerInfo.Days, (ushort)_triggerInfo.WeeksInterval);
      }
      else if (triggerInfo is DailyTriggerInfo)
      {
        DailyTriggerInfo _triggerInfo = (DailyTriggerInfo)triggerInfo;
        t = taskProcessorBase.Factory.CreateDailyTrigger(_triggerInfo.NextRunTime, (ushort)_triggerInfo.DaysInterval);
      }
      else if (triggerInfo is FixedTimeTriggerInfo)
      {
        FixedTimeTriggerInfo _triggerInfo = (FixedTimeTriggerInfo)triggerInfo;
        t = taskProcessorBase.Factory.CreateOneTimeTrigger(_triggerInfo.NextRunTime);
      }
      else
      {
        // Thrown inside ConvertToLegacyTask's try block, so an unrecognised trigger yields a
        // traced error and a null task.
        throw new InvalidOperationException("Unkown trigger type");
      }

      TaskSchedule schedule = taskProcessorBase.Factory.CreateTaskSchedule();
      schedule.Add(t);
      return schedule;
    }

    /// <summary>
    /// T is inferred from the argument's static type, so the field is looked up on that declared
    /// type and not on the runtime type of the instance.
    /// </summary>
    private static void ReflectionSetPrivateField<T>(T instance, string fieldName, object value)
    {
      FieldInfo field = GetField<T>(fieldName);
      if (field == null)
      {
        string msg = string.Format("Cannot set field {0} in {1}: the field does not exist!", fieldName, typeof(T));
        throw new InvalidOperationException(msg);
      }

      field.SetValue(instance, value);
    }

    private static FieldInfo GetField<T>(string fieldName)
    {
      Type type = typeof(T);

      BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;

      // With Instance | NonPublic, GetField does not return private fields declared on base
      // classes, and a miss yields null.
      FieldInfo field = type.GetField(fieldName, flags);

      return field;
    }
  }
}
