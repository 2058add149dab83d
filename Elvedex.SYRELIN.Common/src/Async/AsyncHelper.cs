using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Elvedex.SYRELIN.Common.Async
{
    public static class AsyncHelper
    {
        /// <summary>
        /// Awaits all the tasks, taking the next one from the sequence only while fewer than
        /// maxRunning are unfinished, so a lazily built sequence starts at most that many at a
        /// time. The results keep the order of the sequence.
        /// </summary>
        public static async Task<List<T>> WhenAll<T>(IEnumerable<Task<T>> tasks, int maxRunning)
        {
            var allTasks = new List<Task<T>>();
            var running = new List<Task<T>>();
            foreach (Task<T> task in tasks)
            {
                allTasks.Add(task);
                running.Add(task);
                if (running.Count >= maxRunning)
                {
                    running.Remove(await Task.WhenAny(running));
                }
            }

            return (await Task.WhenAll(allTasks)).ToList();
        }

        /// <summary>
        /// Runs the asynchronous function on the thread pool and waits for its result, so a
        /// caller on the UI thread does not deadlock on its own context.
        /// </summary>
        public static T RunSync<T>(Func<Task<T>> function)
        {
            return Task.Run(function).GetAwaiter().GetResult();
        }

        public static void RunSync<T>(Func<T, Task> function, T argument)
        {
            Task.Run(() => function(argument)).GetAwaiter().GetResult();
        }
    }
}
