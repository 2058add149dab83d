/*
 * Runs an asynchronous function over a sequence while keeping at most a given number of tasks in
 * flight at once. Both methods start the first batch, then for each remaining item wait for any
 * running task to finish and start the next item in its place. Finally they await whatever is
 * still running.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Elvedex.SYRELIN.Application.Helpers
{
	public static class AsyncTaskHelper
	{
		/// <summary>
		/// Result order follows completion, not source order. Example with a limit of 2 and items
		/// A, B, C, D: A and B start. If B finishes first, C starts and B's result is added. Then
		/// A's or C's result is added, and the last two tasks fill the rest in list order. With a
		/// limit of 0 and a non-empty source, Task.WhenAny receives an empty list and throws.
		/// </summary>
		public static async Task<List<TResult>> WhenAll<TSource,TResult>(this IEnumerable<TSource> source, int parallelTasksCount, Func<TSource,Task<TResult>> map)
		{
			var resultCollection = new List<TResult>();
			var tasksInParallel = new List<Task<TResult>>();
			using (var enumerator = source.GetEnumerator())
			{
				for (var i = 0; i < parallelTasksCount && enumerator.MoveNext(); i++)
				{
					var item = enumerator.Current;
					var task = map(item);
					tasksInParallel.Add(task);
				}

				while (enumerator.MoveNext())
				{
					var sourceItem = enumerator.Current;
					var task = await Task.WhenAny(tasksInParallel);
					var newTask = map(sourceItem);
					tasksInParallel.Remove(task);
					tasksInParallel.Add(newTask);
					// The task has already completed, so Result does not block, but a faulted task
					// rethrows here wrapped in AggregateException.
					var result = task.Result;
					resultCollection.Add(result);
				}
			}

			var waitForTask = await Task.WhenAll(tasksInParallel);
			resultCollection.AddRange(waitForTask);
			return resultCollection;
		}

		/// <summary>
		/// Cancellation is only checked between batches: tasks that are already running receive the
		/// token themselves, and the final WhenAll waits for them even after cancellation.
		/// </summary>
		public static async Task ForEach<T>(this IEnumerable<T> source, int parallelTasksCount, Func<T, CancellationToken, Task> action, CancellationToken token)
		{
			var tasksInParallel = new List<Task>();
			using (var enumerator = source.GetEnumerator())
			{
				for (var i = 0; i < parallelTasksCount && enumerator.MoveNext(); i++)
				{
					var item = enumerator.Current;
					var task = action(item, token);
					tasksInParallel.Add(task);
				}

				token.ThrowIfCancellationRequested();

				while (enumerator.MoveNext())
				{
					var sourceItem = enumerator.Current;
					var task = await Task.WhenAny(tasksInParallel);
					// Awaiting the finished task makes its exception surface here before another
					// item is started.
					await task;
					token.ThrowIfCancellationRequested();

					var newTask = action(sourceItem, token);
					tasksInParallel.Remove(task);
					tasksInParallel.Add(newTask);
				}
			}

			await Task.WhenAll(tasksInParallel);
		}
	}
}
