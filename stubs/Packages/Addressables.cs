// Stand-in of the Unity engine for this build (not Unity's code): Addressables loading, synchronous, text assets only.
using System;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    // Always complete when handed out; usable with `yield return` (MoveNext returns !IsDone).
    public readonly struct AsyncOperationHandle<TObject> : IEnumerator
    {
        private readonly bool failed;
        public TObject Result { get; }

        internal AsyncOperationHandle(TObject result, bool failed = false)
        {
            Result = result;
            this.failed = failed;
        }

        public AsyncOperationStatus Status => failed ? AsyncOperationStatus.Failed : AsyncOperationStatus.Succeeded;
        public bool IsDone => true;
        public Task<TObject> Task => System.Threading.Tasks.Task.FromResult(Result);
        public TObject WaitForCompletion() => Result;
        public void Release() { }

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }
}

namespace UnityEngine.AddressableAssets
{
    // Only text assets ship with this build (<binaries>/Assets/Addressables/<key>.*), beside the prefabs a host adds (Engine.AddAsset);
    // other prefabs, sprites and textures are engine assets, so those loads fail like a missing key (Status Failed, Result null).
    public static class Addressables
    {
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            if (AssetFiles.Load("Addressables", key?.ToString(), typeof(TObject)) is TObject asset)
                return new AsyncOperationHandle<TObject>(asset);
            Debug.LogWarning($"Addressables: no {typeof(TObject).Name} '{key}' in this build");
            return new AsyncOperationHandle<TObject>(default, failed: true);
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => handle.Release();
    }
}
