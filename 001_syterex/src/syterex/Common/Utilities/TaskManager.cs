using System;
using Microsoft.Phone.Scheduler;

namespace syterex.Common.Utilities
{
    public static class TaskManager
    {
        private const string PeriodicTaskName = "syterex_scheduler";

        /// <summary>
        /// Registers the periodic task that runs the background agent (syterex_scheduler), removing
        /// an earlier registration first so the task's schedule starts again.
        /// </summary>
        public static void StartPeriodicAgent()
        {
            var periodicTask = ScheduledActionService.Find(PeriodicTaskName) as PeriodicTask;
            if (periodicTask != null)
            {
                ScheduledActionService.Remove(PeriodicTaskName);
            }

            periodicTask = new PeriodicTask(PeriodicTaskName)
            {
                Description = "Updates the live tiles with the latest posts."
            };

            try
            {
                ScheduledActionService.Add(periodicTask);
            }
            catch (InvalidOperationException)
            {
                // Background agents are turned off for this app in the phone's settings.
            }
        }
    }
}
