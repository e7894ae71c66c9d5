// Stand-in for Unity's Addressables: assets registered under a key by the host; a load completes on a later frame
// with that asset, or fails when nothing is registered under the key.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.StandIn;

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator { }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    internal sealed class LoadOperation
    {
        public object key; public Type type; public object result; public int createdFrame;
        public AsyncOperationStatus status; public bool released;
        public event Action<LoadOperation> completed;
        public void Complete(object r, AsyncOperationStatus s) { result = r; status = s; completed?.Invoke(this); }
    }

    public struct AsyncOperationHandle<T> : IEnumerator
    {
        internal readonly LoadOperation op;
        internal AsyncOperationHandle(LoadOperation op) { this.op = op; }
        public bool IsValid() => op != null && !op.released;
        public AsyncOperationStatus Status => IsValid() ? op.status : throw new Exception("Attempting to use an invalid operation handle");
        /// <summary>
        /// A released or null handle gives default here, whereas in Addressables reading Result on
        /// an invalid handle throws.
        /// </summary>
        public T Result => IsValid() && op.result is T r ? r : default;
        public bool IsDone => IsValid() && op.status != AsyncOperationStatus.None;
        public event Action<AsyncOperationHandle<T>> Completed
        {
            add { AsyncOperationHandle<T> self = this; if (IsDone) value(self); else op.completed += _ => value(self); }
            // Removing a handler does nothing in this stub; in Addressables, -= unsubscribes it.
            remove { }
        }
        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly Dictionary<string, Object> registry = new Dictionary<string, Object>();
        private static readonly List<LoadOperation> pending = new List<LoadOperation>();
        private sealed class Locator : IResourceLocator { }

        static Addressables()
        {
            Engine.EarlyUpdate += Update;
            Engine.Resetting += () => { registry.Clear(); pending.Clear(); };
        }

        /// <summary>Stand-in: the host registers an asset under its address (the catalog's key).</summary>
        public static void Register(string key, Object asset) => registry[key] = asset;

        public static AsyncOperationHandle<IResourceLocator> InitializeAsync()
        {
            // Initialization here reads no catalog and always succeeds with an empty locator one
            // frame later.
            var op = new LoadOperation { key = "init", type = typeof(IResourceLocator), createdFrame = Time.frameCount };
            pending.Add(op);
            return new AsyncOperationHandle<IResourceLocator>(op);
        }

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key)
        {
            var op = new LoadOperation { key = key, type = typeof(T), createdFrame = Time.frameCount };
            pending.Add(op);
            return new AsyncOperationHandle<T>(op);
        }

        public static void Release<T>(AsyncOperationHandle<T> handle)
        {
            if (!handle.IsValid()) { Debug.LogError("Addressables.Release was called on an invalid operation handle."); return; }
            handle.op.released = true;
            pending.Remove(handle.op);
        }

        private static void Update()
        {
            foreach (LoadOperation op in pending.Where(o => o.createdFrame < Time.frameCount).ToList())
            {
                pending.Remove(op);
                if (op.type == typeof(IResourceLocator)) { op.Complete(new Locator(), AsyncOperationStatus.Succeeded); continue; }
                if (registry.TryGetValue(op.key?.ToString() ?? "", out Object asset) && op.type.IsInstanceOfType(asset))
                    op.Complete(asset, AsyncOperationStatus.Succeeded);
                else
                {
                    Debug.LogError($"InvalidKeyException: No Location found for Key={op.key}, Type={op.type.FullName}");
                    op.Complete(null, AsyncOperationStatus.Failed);
                }
            }
        }
    }
}
