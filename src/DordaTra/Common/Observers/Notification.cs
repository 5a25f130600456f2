/*
 * Notification<T> carries a name, an optional body and an optional type string. Notifier hands
 * each of its three SendNotification overloads straight to the Facade instance it stored when it
 * was created, passing on the same name, body and type. Observer wraps one callback taking
 * INotification and runs it when NotifyObserver is called. The callback can be swapped through the
 * NotifyFunction setter, and CompareNotifyFunction lets a caller test whether an observer holds a
 * given callback.
 */
using DordaTra.Common.Observers.Interfaces;
using Debug = UnityEngine.Debug;

namespace DordaTra.Common.Observers
{
#pragma warning disable CS1591
    /// <summary>
    /// 观察者模式  定义向观察者发送的消息
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class Notification<T> : INotification
    {
        private string m_name;
        private string m_type;
        private T m_body;

        /// <summary>
        /// Both shorter constructors chain to the three-argument one, leaving the body at
        /// default(T) (null for reference types, 0 for int) and the type null.
        /// </summary>
        public Notification(string name) : this(name, default(T), null) { }

        public Notification(string name, T body) : this(name, body, null) { }

        public Notification(string name, T body, string type)
        {
            this.m_name = name;
            this.m_body = body;
            this.m_type = type;
        }

        public override string ToString()
        {
            // Missing parts print as the word null: for a reference T, new
            // Notification<string>("Save") gives "Body:null" and "Type:null". A value-type body is
            // never null, so an int body prints its value, such as 0.
            return $"Notification Name: {Name}\nBody:{(Body == null ? "null" : Body.ToString())}\nType:{(Type == null ? "null" : Type)}";
        }

        public virtual string Name
        {
            get { return this.m_name; }
        }

        public virtual T Body
        {
            get
            {
                return m_body;
            }
            set
            {
                m_body = value;
            }
        }

        public virtual string Type
        {
            get
            {
                return m_type;
            }
            set
            {
                m_type = value;
            }
        }
    }

    /// <summary>
    /// 发送消息
    /// </summary>
    public class Notifier : INotifier
    {
        /// <summary>
        /// 发送通知
        /// </summary>
        /// <param name="notificationName"></param>
        public virtual void SendNotification(string notificationName)
        {
            Facade.SendNotification(notificationName);
        }

        /// <summary>
        /// 发送通知
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="notificationName"></param>
        /// <param name="body"></param>
        public virtual void SendNotification<T>(string notificationName, T body)
        {
            Facade.SendNotification<T>(notificationName, body);
        }

        /// <summary>
        /// 发送通知
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="notificationName"></param>
        /// <param name="body"></param>
        /// <param name="type"></param>
        public virtual void SendNotification<T>(string notificationName, T body, string type)
        {
            Facade.SendNotification<T>(notificationName, body, type);
        }

        #region Private

        /// <summary>
        /// Reads the field set by its initializer, so Facade.Instance is fetched once, when the
        /// Notifier is created, and the field is never reassigned here.
        /// </summary>
        private IFacade Facade
        {
            get
            {
                return this.m_facade;
            }
        }

        /// <summary>
        /// 通知调用入口
        /// </summary>
        private IFacade m_facade = DordaTra.Common.Observers.Facade.Instance;
        #endregion
    }

    /// <summary>
    /// 接受消息的类
    /// </summary>
    public class Observer : IObserver
    {

        /// <summary>
        /// 构造 ， 传入notifyFunc
        /// </summary>
        /// <param name="notifyFunction"></param>
        public Observer(System.Action<INotification> notifyFunction)
        {
            // The callback is stored as is, with no null check; a null callback makes
            // NotifyObserver and CompareNotifyFunction throw.
            m_notifyFunction = notifyFunction;
        }

        /// <summary>
        /// 通知观察者
        /// </summary>
        /// <param name="notification"></param>
        public virtual void NotifyObserver(INotification notification)
        {
            System.Action<INotification> notifyFunction;
            // The callback is copied under the lock and invoked after the lock is released, so a
            // long or re-entrant handler does not hold m_syncRoot while it runs.
            lock (m_syncRoot)
            {
                notifyFunction = NotifyFunction;
            }
            // Pass in the notification and call the
            // method of the notifying object
            notifyFunction(notification);
        }

        /// <summary>
        /// 比较notifyFunction
        /// </summary>
        /// <param name="func"></param>
        /// <returns></returns>
        public virtual bool CompareNotifyFunction(System.Action<INotification> func)
        {
            lock (m_syncRoot)
            {
                // Delegate equality holds when both wrap the same method on the same target, so a
                // newly built delegate for the same method still matches.
                return this.NotifyFunction.Equals(func);
            }
        }

        /// <summary>
        /// 通知函数get set
        /// </summary>
        public virtual System.Action<INotification> NotifyFunction
        {
            // The getter is private: outside code can replace the callback but reaches it only
            // through NotifyObserver and CompareNotifyFunction.
            private get
            {
                return m_notifyFunction;
            }
            set
            {
                m_notifyFunction = value;
            }
        }

        #region Private
        /// <summary>
        /// 通知函数
        /// </summary>
        private System.Action<INotification> m_notifyFunction;

        private readonly object m_syncRoot = new object();

        #endregion
    }
#pragma warning restore CS1591
}
