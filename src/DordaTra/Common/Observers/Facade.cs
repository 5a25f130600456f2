/*
 * Keeps one shared registry, Instance, that maps a notification name to its observers, and
 * delivers notifications to them. Registering and removing happen under a lock. NotifyObservers
 * copies the list under that lock and then calls the observers outside it, so an observer may
 * register or remove observers while it is being notified without changing the delivery in
 * progress. Sends that carry a body wrap it in Notification<T> and go through NotifyObservers.
 */
using System;
using System.Collections.Generic;
using DordaTra.Common.Observers.Interfaces;

namespace DordaTra.Common.Observers
{
    /// <summary>
    /// 观察者模式 入口 Observers are kept per notification name; a send wraps the body in
    /// Notification&lt;T&gt; with T the body's type and calls each observer of that name.
    /// </summary>
    public class Facade : IFacade
    {
        public static IFacade Instance { get; } = new Facade();

        private readonly Dictionary<string, List<IObserver>> _observerMap = new Dictionary<string, List<IObserver>>();
        private readonly object _syncRoot = new object();

        public void NotifyObservers(INotification note)
        {
            IObserver[] observers;
            lock (_syncRoot)
            {
                if (!_observerMap.TryGetValue(note.Name, out var list))
                {
                    // A name with no observers is dropped silently.
                    return;
                }
                observers = list.ToArray();
            }
            foreach (var observer in observers)
            {
                observer.NotifyObserver(note);
            }
        }

        public void RegisterObserver(string notificationName, Action<INotification> func)
        {
            lock (_syncRoot)
            {
                if (!_observerMap.TryGetValue(notificationName, out var list))
                {
                    _observerMap[notificationName] = list = new List<IObserver>();
                }
                // Registering the same function twice adds two observers, so it is then called
                // twice for each notification.
                list.Add(new Observer(func));
            }
        }

        public void RemoveObserver(string notificationName, Action<INotification> func)
        {
            lock (_syncRoot)
            {
                if (_observerMap.TryGetValue(notificationName, out var list))
                {
                    // Every observer that CompareNotifyFunction matches is removed, duplicates
                    // included; an emptied name is dropped, so HasObserver turns false.
                    list.RemoveAll(o => o.CompareNotifyFunction(func));
                    if (list.Count == 0)
                    {
                        _observerMap.Remove(notificationName);
                    }
                }
            }
        }

        public bool HasObserver(string notificationName)
        {
            lock (_syncRoot)
            {
                return _observerMap.ContainsKey(notificationName);
            }
        }

        public void RemoveAllObserver()
        {
            lock (_syncRoot)
            {
                _observerMap.Clear();
            }
        }

        public void SendNotification(string notificationName)
        {
            NotifyObservers(new Notification<object>(notificationName));
        }

        public void SendNotification<T>(string notificationName, T body)
        {
            NotifyObservers(new Notification<T>(notificationName, body));
        }

        public void SendNotification<T>(string notificationName, T body, string type)
        {
            NotifyObservers(new Notification<T>(notificationName, body, type));
        }
    }
}
