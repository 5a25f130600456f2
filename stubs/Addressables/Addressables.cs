// Addressables stand-in: loads by key through the asset catalog (AssetCatalog); handles of one key and type share one counted operation.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly Dictionary<(string, Type), LoadOperation> s_Operations = new Dictionary<(string, Type), LoadOperation>();

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            var k = (key?.ToString() ?? "", typeof(TObject));
            if (s_Operations.TryGetValue(k, out var op) && op.Status != AsyncOperationStatus.Failed)
            {
                op.RefCount++;
            }
            else
            {
                // A new load runs in one step, on a later pass of the frame loop or at
                // WaitForCompletion, and never spreads over several frames as Unity's loads can.
                op = new LoadOperation(k.Item1, () => AssetCatalog.Load(k.Item1, typeof(TObject)));
                s_Operations[k] = op;
            }
            return new AsyncOperationHandle<TObject>(op);
        }

        public static void Release<TObject>(TObject obj)
        {
            var op = s_Operations.Values.FirstOrDefault(o => o.IsDone && ReferenceEquals(o.Result, obj));
            if (op == null)
            {
                Debug.LogError($"Addressables.Release was called on an object that Addressables was not previously aware of: {obj}");
                return;
            }
            Release(op);
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => Release(handle.m_Op);

        public static void Release(AsyncOperationHandle handle) => Release(handle.m_Op);

        private static void Release(LoadOperation op)
        {
            if (op == null || op.RefCount <= 0)
            {
                Debug.LogError("Attempting to use an invalid operation handle");
                return;
            }
            if (--op.RefCount == 0)
            {
                foreach (var pair in s_Operations.Where(p => p.Value == op).ToArray()) s_Operations.Remove(pair.Key);
            }
        }
    }
}
