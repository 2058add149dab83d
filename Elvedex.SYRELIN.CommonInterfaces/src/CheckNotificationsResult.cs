/*
 * Immutable result of a notification check: the latest task change and the number of unread tasks,
 * both set only by the constructor.
 */
namespace Elvedex.SYRELIN.CommonInterfaces
{
    public class CheckNotificationsResult
    {
        public CheckNotificationsResult(TaskChanging taskChanging, int unreadedTasksCount)
        {
            TaskChanging = taskChanging;
            UnreadedTasksCount = unreadedTasksCount;
        }

        public TaskChanging TaskChanging { get; }

        public int UnreadedTasksCount { get; }
    }
}
