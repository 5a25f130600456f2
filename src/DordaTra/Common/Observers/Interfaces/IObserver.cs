/*
 * Contract for a single observer that holds a callback, invokes it and compares it.
 */
using System;

namespace DordaTra.Common.Observers.Interfaces
{
    public interface IObserver
    {
        Action<INotification> NotifyFunction { set; }

        void NotifyObserver(INotification notification);
        bool CompareNotifyFunction(Action<INotification> func);
    }

}
