/*
 * Contract for a notifier that registers, removes and checks callbacks keyed by notification name,
 * then sends notifications to them.
 */
using System;

namespace DordaTra.Common.Observers.Interfaces
{
    public interface IFacade : INotifier
    {
        void NotifyObservers(INotification note);
        void RegisterObserver(string notificationName, Action<INotification> func);
        void RemoveObserver(string notificationName, Action<INotification> func);
        bool HasObserver(string notificationName);
        void RemoveAllObserver();
    }

}
