// Addressables stand-in: load operations and their handles; a load completes on the frame loop, or at once by WaitForCompletion.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    /// <summary>One load of a key as a type, shared by the handles of that key and type and counted by them.</summary>
    internal sealed class LoadOperation
    {
        private static int s_NextId = 1;
        private readonly List<Action> m_Completed = new List<Action>();
        private readonly Func<object> m_Load;
        public readonly int Id = s_NextId++;
        public readonly string Key;
        public readonly TaskCompletionSource<object> Source = new TaskCompletionSource<object>();
        public int RefCount = 1;
        public AsyncOperationStatus Status;
        public object Result;
        public Exception Exception;

        public LoadOperation(string key, Func<object> load)
        {
            Key = key;
            m_Load = load;
            Engine.SyncContext.Post(_ => Complete(), null);
        }

        public bool IsDone => Status != AsyncOperationStatus.None;

        public void Complete()
        {
            if (IsDone) return;
            try
            {
                Result = m_Load();
                Status = AsyncOperationStatus.Succeeded;
            }
            catch (Exception e)
            {
                Exception = e;
                Status = AsyncOperationStatus.Failed;
                Debug.LogError(e.Message);
            }
            Source.SetResult(Result);
            foreach (var callback in m_Completed.ToArray()) callback();
            m_Completed.Clear();
        }

        public void OnCompleted(Action callback)
        {
            if (IsDone) callback();
            else m_Completed.Add(callback);
        }
    }

    public struct AsyncOperationHandle<TObject>
    {
        internal readonly LoadOperation m_Op;

        internal AsyncOperationHandle(LoadOperation op) { m_Op = op; }

        public bool IsValid() => m_Op != null && m_Op.RefCount > 0;

        public AsyncOperationStatus Status => m_Op.Status;

        public bool IsDone => m_Op.IsDone;

        /// <summary>
        /// Progress here is only 0 or 1, whereas Unity reports fractions while a load runs.
        /// </summary>
        public float PercentComplete => m_Op.IsDone ? 1f : 0f;

        public TObject Result => (TObject)m_Op.Result;

        public Exception OperationException => m_Op.Exception;

        public Task<TObject> Task => m_Op.Source.Task.ContinueWith(t => (TObject)t.Result, TaskContinuationOptions.ExecuteSynchronously);

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                var handle = this;
                m_Op.OnCompleted(() => value(handle));
            }
            // Removing a Completed handler does nothing in this stub, unlike Unity, which
            // unsubscribes it.
            remove { }
        }

        public TObject WaitForCompletion()
        {
            m_Op.Complete();
            return Result;
        }

        public override int GetHashCode() => m_Op?.Id ?? 0;
    }

    /// <summary>
    /// This untyped handle only carries the operation for Release; Unity's also exposes status,
    /// result and events.
    /// </summary>
    public struct AsyncOperationHandle
    {
        internal readonly LoadOperation m_Op;

        internal AsyncOperationHandle(LoadOperation op) { m_Op = op; }
    }
}
