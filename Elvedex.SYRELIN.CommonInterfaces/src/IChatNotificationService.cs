/*
 * Exposes the current chat notification result as one read-only property.
 */
using Elvedex.SYRELIN.Data.Models.Chat;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    public interface IChatNotificationService
    {
        ChatNotificationResult ChatNotifications { get; }
    }
}
