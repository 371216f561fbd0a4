// Stand-in of the Unity engine for this build (not Unity's code): Addressables loading, text assets only; a load finishes on the next frame (at once on WaitForCompletion).
using System;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    // A load completes at the start of the next frame, as an asynchronous load does, or at once on WaitForCompletion;
    // usable with `yield return` (MoveNext returns !IsDone).
    public readonly struct AsyncOperationHandle<TObject> : IEnumerator
    {
        private readonly bool failed;
        private readonly TObject result;
        private readonly TaskCompletionSource<TObject> done;

        internal AsyncOperationHandle(TObject result, bool failed = false)
        {
            this.result = result;
            this.failed = failed;
            var done = this.done = new TaskCompletionSource<TObject>();
            Engine.nextFrame.Add(() => done.TrySetResult(result));
        }

        public TObject Result => IsDone ? result : default;
        public AsyncOperationStatus Status => !IsDone ? AsyncOperationStatus.None : failed ? AsyncOperationStatus.Failed : AsyncOperationStatus.Succeeded;
        public bool IsDone => done.Task.IsCompleted;
        public Task<TObject> Task => done.Task;
        public TObject WaitForCompletion() { done.TrySetResult(result); return result; }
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
