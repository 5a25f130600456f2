/*
 * Declares the three ways to send a named notification: with no body, with a typed body, or with a
 * body and a type string.
 */
namespace DordaTra.Common.Observers.Interfaces
{
    public interface INotifier
    {
        void SendNotification(string notificationName);
        void SendNotification<T>(string notificationName, T body);
        void SendNotification<T>(string notificationName, T body, string type);
    }

}
