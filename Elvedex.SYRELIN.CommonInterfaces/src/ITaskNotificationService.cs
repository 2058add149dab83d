/*
 * Exposes a read-write count of unread tasks as its only member.
 */
namespace Elvedex.SYRELIN.CommonInterfaces
{
    public interface ITaskNotificationService
    {
        int UnreadTasksCount { get; set; }
    }
}
