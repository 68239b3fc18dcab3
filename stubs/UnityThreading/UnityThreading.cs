// Replacement for the UnityThreading asset-store library, written from the launcher's calls: an
// action dispatched to the thread pool (System.Threading.Tasks), and a Task to wait on.
using System;

namespace UnityThreading
{
	public class Task
	{
		readonly System.Threading.Tasks.Task mTask;

		internal Task(Action action)
		{
			mTask = System.Threading.Tasks.Task.Run(action);
		}

		public void Wait()
		{
			mTask.Wait();
		}
	}

	public class TaskDistributor
	{
		public Task Dispatch(Action action)
		{
			return new Task(action);
		}
	}
}

public static class UnityThreadHelper
{
	static readonly UnityThreading.TaskDistributor s_distributor = new UnityThreading.TaskDistributor();

	public static UnityThreading.TaskDistributor TaskDistributor { get { return s_distributor; } }
}
