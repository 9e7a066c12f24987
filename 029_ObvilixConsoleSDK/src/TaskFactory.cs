/*
 * Builds tasks, schedules and time triggers through overridable factory methods. Subclasses must
 * supply workstation sets and the four-argument task, while every other method has a default, and
 * several overloads route through a sibling virtual method so an override there applies to them
 * too. TaskSchedule is a list of triggers that reports whether any trigger recurs, the shortest
 * recurrence interval and the soonest next run time. It also saves and loads a map of task
 * identifiers to schedules as a binary file, limiting which types may be created on load.
 * WeeklyTrigger derives its shortest gap between runs from a weekday set and a week interval.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
	public abstract class TaskFactory
	{	
		public delegate string	GetCurrentUserDelegate();


		/// <summary>
		/// Protected so subclasses can read the delegate stored by SetMembershipManagerGetter; it
		/// stays null until that method is called.
		/// </summary>
		protected	GetCurrentUserDelegate		m_getCurrentUserDelegate = null;

		public	void	SetMembershipManagerGetter( GetCurrentUserDelegate getCurrentUserDelegate )
		{
			m_getCurrentUserDelegate = getCurrentUserDelegate;
		}

		public	abstract TaskWorkstations	CreateTaskWorkstations( IEnumerable<WorkstationId> workstations );
        public abstract Task CreateTask(TaskActionParams configuration, TaskWorkstations workstations, ETaskTense tense, ActionBehaviour taskActionBehaviour);

		public	virtual	Task CreateTask( TaskActionParams configuration, TaskWorkstations workstations, ETaskTense tense )
		{
			return	new Task( configuration, workstations, tense );
		}
		
		public	virtual	TaskSchedule	CreateTaskSchedule()
		{
			return	new TaskSchedule();
		}
		
		public	virtual OneTimeTrigger	CreateOneTimeTrigger( DateTime fireTime )
		{
			OneTimeTrigger	oneTimeTrigger = new OneTimeTrigger( fireTime );
			return oneTimeTrigger;
		}

		public	virtual DailyTrigger	CreateDailyTrigger( DateTime fireTime )
		{
			DailyTrigger	dailyTrigger = new DailyTrigger( fireTime );
			return dailyTrigger;
		}

		public	virtual DailyTrigger	CreateDailyTrigger( DateTime fireTime, ushort intervalDays )
		{
			// Calls the virtual one-argument overload, so a subclass override of it also governs
			// this overload before DaysInterval is set.
			DailyTrigger	dailyTrigger = CreateDailyTrigger( fireTime );
			dailyTrigger.DaysInterval = intervalDays;
			return dailyTrigger;
		}

		public	virtual WeeklyTrigger	CreateWeeklyTrigger( DateTime fireTime, DaysOfTheWeek weekDays )
		{
			WeeklyTrigger	weeklyTrigger = new WeeklyTrigger( fireTime, weekDays );
			weeklyTrigger.WeekDays = weekDays;
			return weeklyTrigger;
		}

		public	virtual WeeklyTrigger	CreateWeeklyTrigger( DateTime fireTime, DaysOfTheWeek weekDays, ushort weeklyInterval )
		{
			// Same pattern as the daily overload: the constructor sets WeeklyInterval to 1, and
			// this overload replaces it.
			WeeklyTrigger	weeklyTrigger = CreateWeeklyTrigger( fireTime, weekDays );
			weeklyTrigger.WeeklyInterval = weeklyInterval;
			return weeklyTrigger;
		}

		public	virtual MonthlyDayOfTheWeekTrigger	CreateMonthlyDayOfTheWeekTrigger( DateTime fireTime, DaysOfTheWeek daysOfTheWeek, WhichWeek whichWeeks )
		{
			// The overloads without months default to MonthsOfTheYear.AllMonths and forward to the
			// full overload.
			MonthsOfTheYear	months = MonthsOfTheYear.AllMonths;
			return CreateMonthlyDayOfTheWeekTrigger( fireTime, daysOfTheWeek, whichWeeks, months );
		}

		public	virtual MonthlyDayOfTheWeekTrigger	CreateMonthlyDayOfTheWeekTrigger( DateTime fireTime, DaysOfTheWeek daysOfTheWeek, WhichWeek whichWeeks, MonthsOfTheYear months )
		{	
			return	new MonthlyDayOfTheWeekTrigger( fireTime, daysOfTheWeek, whichWeeks, months );
		}

		public	virtual MonthlyTrigger	CreateMonthlyTrigger( DateTime fireTime, int[] daysOfMonth )
		{
			MonthsOfTheYear	months = MonthsOfTheYear.AllMonths;
			return CreateMonthlyTrigger( fireTime, months, daysOfMonth );
		}

		public	virtual MonthlyTrigger	CreateMonthlyTrigger( DateTime fireTime, MonthsOfTheYear months, int[] daysOfMonth )
		{	
			return	new MonthlyTrigger( fireTime, months, daysOfMonth );
		}
			
	}

	[ Serializable ]
	public class TaskSchedule : List<Trigger>
	{	
		/// <summary>
		/// Only subclasses and code in this assembly, such as TaskFactory.CreateTaskSchedule, can
		/// construct schedules.
		/// </summary>
		protected	internal TaskSchedule()
		{
		}

		public bool Recurrent
		{
			get
			{
				// An empty schedule, or one with no recurrent trigger, reports false; each query
				// here enumerates under a lock on the schedule instance itself.
				bool recurrent = false;
				lock (this)
				{
					foreach (Trigger timeTrigger in this)
					{
						if (timeTrigger.Recurrent)
						{
							recurrent = true;
							break;
						}
					}
				}
				return recurrent;
			}
		}

		// Returns the shortest recurrence interval of all the recurrent triggers in the task schedule.
		public virtual TimeSpan MinimumRecurrenceInterval
		{
			get
			{
				// With no recurrent triggers the result stays TimeSpan.MaxValue; triggers
				// recurring every 7 and every 2 days give 2 days.
				TimeSpan minimumInterval = TimeSpan.MaxValue;
				lock (this)
				{
					foreach (Trigger timeTrigger in this)
					{
						if (timeTrigger.Recurrent && timeTrigger.MinimumRecurrenceInterval < minimumInterval)
							minimumInterval = timeTrigger.MinimumRecurrenceInterval;
					}
				}
				return minimumInterval;
			}
		}

		// Returns soonest of all out of all the enabled triggers in the task schedule.
		public virtual bool	GetNextRunTime( out DateTime dateTime )
		{
			bool		foundValue = false;
			// Only enabled triggers that report a time count, and the earliest time strictly
			// before DateTime.MaxValue wins. With enabled triggers at 10:00 and 08:00 the result
			// is 08:00 and true; if none qualifies, it is false with MaxValue.
			dateTime = DateTime.MaxValue;
			DateTime	proposedDateTime;
            lock (this)
            {
                foreach (Trigger timeTrigger in this)
                {
                    if (timeTrigger.Enabled)
                        if (timeTrigger.GetNextRunTime(out proposedDateTime))
                            if (proposedDateTime < dateTime)
                            {
                                dateTime = proposedDateTime;
                                foundValue = true;
                            }
                }
            }
		    return foundValue;
		}

        public static void SerializeToFile(Dictionary<TaskId, TaskSchedule> taskToSchedulesMap, string fileName)
        {
            bool lockAcquired = false;
            Tracing tc = new Tracing("CoreConsole", "TaskSchedule");

            try
            {
                // Waits up to 3000 ms for the map's monitor, and serialization proceeds even if
                // the wait times out. The finally block exits only a monitor that was entered,
                // since exiting an unheld one throws SynchronizationLockException.
                lockAcquired = Monitor.TryEnter(taskToSchedulesMap, 3000);
                using (MemoryStream fs = new MemoryStream())
                {
                    BinaryFormatter b = new BinaryFormatter();
                    try
                    {
                        // Serializing into memory first means a SerializationException leaves the
                        // file untouched, because WriteAllBytes is reached only after the whole
                        // map has been serialized.
                        b.Serialize(fs, taskToSchedulesMap);
                        File.WriteAllBytes(fileName, fs.ToArray());
                    }
                    catch (SerializationException exception)
                    {
                        tc.Warning(String.Format("Can't write to persistent state file: '{0}'. SerializationException message: {1}", fileName, exception.Message));
                    }
                    finally
                    {
                        fs.Close();
                    }
                }
            }
            catch (UnauthorizedAccessException e)
            {
                // Failures are logged and not rethrown, so callers get no signal that saving
                // failed.
                tc.Error("Failed to save state.", e);
            }
            catch (Exception exception)
            {
                tc.Error("Failed to save state.", exception);
            }
            finally
            {
                if (lockAcquired)
                    Monitor.Exit(taskToSchedulesMap);
            }
        }

        public static Dictionary<TaskId, TaskSchedule> DeserializeFromFile(string fileName)
        {
            Tracing tc = new Tracing("CoreConsole", "TaskSchedule");
            Dictionary<TaskId, TaskSchedule> persistedMap = null;

            try
            {

                BinaryFormatter b = new BinaryFormatter();
                // The binder is consulted for every type named in the stream.
                b.Binder = new PersistedStateBinder();
                using (Stream fs = File.Open(fileName, FileMode.Open))
                {
                    persistedMap = (Dictionary<TaskId, TaskSchedule>)b.Deserialize(fs);
                    fs.Close();
                }
            }
            catch (FileNotFoundException exception)
            {
                tc.Warning(String.Format("Error while loading data from the persistent storage. {0}", exception.Message));
            }
            catch (IOException exception)
            {
                tc.Warning(String.Format("Error while loading data from the persistent storage. {0}", exception.Message));
            }
            catch (SerializationException exception)
            {
                tc.Warning(String.Format("Deleting corrupted persistent state file: '{0}'. SerializationException message: {1}", fileName, exception.Message));
                File.Delete(fileName);
            }
            // Returns null when the file is missing, unreadable or rejected. Other exceptions
            // propagate, such as an InvalidCastException if the root object is not this map type.
            return persistedMap;
        }

        // Only lets the types of the persisted schedules be created while reading the state file.
        private sealed class PersistedStateBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Resolves the assembly-qualified name without throwing; an unresolved name gives
                // null and is refused like a disallowed type.
                Type type = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName), false);
                if (type == null || !IsAllowedType(type))
                    throw new SerializationException(String.Format("Type '{0}' is not allowed in the persistent state file.", typeName));
                return type;
            }

            private static bool IsAllowedType(Type type)
            {
                // Arrays are allowed when their element type is.
                if (type.IsArray)
                    return IsAllowedType(type.GetElementType());

                // A closed generic such as Dictionary<TaskId, TaskSchedule> passes only if every
                // type argument passes and its open definition then passes. Here Dictionary`2 lies
                // in the core library under System.Collections.Generic.
                if (type.IsGenericType && !type.IsGenericTypeDefinition)
                {
                    foreach (Type argument in type.GetGenericArguments())
                    {
                        if (!IsAllowedType(argument))
                            return false;
                    }
                    type = type.GetGenericTypeDefinition();
                }

                Assembly assembly = type.Assembly;
                // Any type from the assemblies holding TaskSchedule, TaskId or Tracing is allowed.
                if (assembly == typeof(TaskSchedule).Assembly || assembly == typeof(TaskId).Assembly || assembly == typeof(Tracing).Assembly)
                    return true;

                // From the core library only string, value types directly in the System namespace
                // (Int32, DateTime, Guid) and types in namespaces starting with System.Collections
                // pass; a value type in System.Runtime, for example, is refused.
                if (assembly == typeof(object).Assembly)
                    return type == typeof(string) ||
                           (type.IsValueType && type.Namespace == "System") ||
                           (type.Namespace != null && type.Namespace.StartsWith("System.Collections"));

                return false;
            }
        }
	}
	
	[ Serializable ]
	public class WeeklyTrigger : TimeTrigger
	{
		/// <summary>
		/// Holds the DaysOfTheWeek flags as a ushort; the WeekDays property casts in both
		/// directions.
		/// </summary>
		private ushort m_WeekDays;

		protected internal WeeklyTrigger(DateTime fireTime, DaysOfTheWeek weekDays) : base(fireTime)
		{
            WeekDays = weekDays;
		    WeeklyInterval = 1;
		}

		public DaysOfTheWeek WeekDays
		{
			get
			{
				return (DaysOfTheWeek)m_WeekDays;
			}
			set
			{
				m_WeekDays = (ushort)value;
			}
		}

		public  ushort	WeeklyInterval { get; set; }

		public override TimeSpan MinimumRecurrenceInterval
		{
			get
			{
				// Starts above any possible gap, which is at most 7, so it stays 8 only when no
				// day is set.
				int minimumDifference = 8;
				int previousDayOfWeek = -1;

				int dowInClassicPresentation = (ushort)WeekDays;
				// Copying the seven day bits into bits 7 to 13 lays two weeks end to end, so the
				// gap from the last chosen day of one week to the first of the next is measured
				// too.
				int	dowInLinearPresentation = dowInClassicPresentation | (dowInClassicPresentation << 7);

				for (int i = 0; i < 14; ++i)
				{
					bool dayInSet = (dowInLinearPresentation & (1 << i)) > 0;
					if (dayInSet)
					{		
						//first time through this will never be hit
						if (previousDayOfWeek > -1)
						{
							int	currentDifference = i - previousDayOfWeek;
							if (currentDifference < minimumDifference)
								minimumDifference = currentDifference;
						}

						previousDayOfWeek = i;
					}
				}

				// Gaps under 7 mean two or more days per week and ignore WeeklyInterval, while a
				// single day gives 7 times WeeklyInterval. Bits 0 and 5 give positions 0, 5, 7 and
				// 12 with gaps 5, 2 and 5, so 2 days. Bit 3 alone gives positions 3 and 10, a gap
				// of 7, so 14 days with interval 2. No days gives 8 times the interval.
				if (minimumDifference < 7)
					return new TimeSpan( minimumDifference, 0,0,0 );
				else
					return new TimeSpan( minimumDifference*WeeklyInterval, 0,0,0 );
			}
		}

		public override	bool	GetNextRunTime( out DateTime dateTime )
		{
			dateTime = DateTime.MaxValue;
			return	false;
		}

	    public override bool Equals(object obj)
	    {
	        // The is test also rejects null before the cast.
	        if(!(obj is WeeklyTrigger)) 
                return false;

	        WeeklyTrigger weeklyTrigger = (WeeklyTrigger)obj;
	        
            if(!base.Equals(obj)) 
                return false;

	        if(weeklyTrigger.WeeklyInterval != WeeklyInterval) 
                return false;

	        if(weeklyTrigger.WeekDays != WeekDays) 
                return false;

            return true;
	    }

	    public override int GetHashCode()
	    {	    
	        // Shift binds tighter than |, so WeekDays is moved left 15 bits before being ORed with
	        // the interval, FireTime's hash and the base hash.
	        return	(int)WeeklyInterval | (int)(WeekDays) << 15   |
		                FireTime.GetHashCode()   |
                        base.GetHashCode();		
	    }	
	}
}
