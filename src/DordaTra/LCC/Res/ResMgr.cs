/*
 * Caches Addressables assets in resDic, keyed by the caller's key or by the bare atlas name, and
 * returns them synchronously, through a Task, or through callbacks. Callback loads park a
 * ResAction in actionDic under the load handle's hash code until the Completed handler finds it,
 * caches the result, calls back and removes the entry. Sprite requests that miss the cache go
 * through loadingSpriteQueue, so only the head request loads an atlas, and each completion
 * dequeues it and starts the next. Local files become textures, sprites or bytes, local audio
 * loads through UnityWebRequest, and UnloadRes releases cached assets before collecting garbage.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.U2D;

namespace DordaTra.LCC.Res
{
    public class ResMgr : SingletonMono<ResMgr>
    {
        //动态加载完成回调字典
        private Dictionary<int, ResAction> actionDic = new Dictionary<int, ResAction>();
        //资源缓存
        public Dictionary<string, Object> resDic = new Dictionary<string, Object>();

        //等待加载精灵队列，解决unity的异步加载图集失败问题
        Queue<ResAction> loadingSpriteQueue = new Queue<ResAction>();


        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
        }
        //动态加载
        public T Load<T>(string key) where T : Object
        {
            // On a miss this blocks on WaitForCompletion; a failed load logs and returns null
            // without caching, and a cached entry of another type gives null through the as cast.
            if (resDic.TryGetValue(key, out Object asset))
            {
                return asset as T;
            }
            //资源不存在，则进行动态加载
            var handler = Addressables.LoadAssetAsync<T>(key);
            T obj = handler.WaitForCompletion();
            if (handler.Status == AsyncOperationStatus.Failed)
            {
                Debugger.LogError($"加载资源失败，路径：{key}，异常 {handler.OperationException}");
                return default;
            }
            resDic.Add(key, obj);
            return obj;
        }

        /// <summary>
        /// Awaits the handle's Task, so the caller resumes once the load finishes; the cache is
        /// only checked before the load starts.
        /// </summary>
        public async Task<T> LoadAsync<T>(string key) where T : Object
        {
            if (resDic.TryGetValue(key, out Object asset))
            {
                return asset as T;
            }
            //资源不存在，则进行动态加载
            var loadHandle = Addressables.LoadAssetAsync<T>(key).Task;
            T obj = await loadHandle;            
            // A failed load gives null and is not cached, so the next call retries. A load of the
            // same key that finished first has cached the same asset already.
            if (obj != null)
            {
                resDic[key] = obj;
            }
            return obj;
        }

        /// <summary>
        /// A cached key calls back at once; otherwise AsyncOperationHandle_Completed&lt;T&gt; calls
        /// back later, with null if the load failed.
        /// </summary>
        public void LoadAsync<T>(string key, System.Action<T> callback) where T : Object
        {
            //如果资源存在，则返回这个资源
            if (resDic.TryGetValue(key, out Object asset))
            {
                callback?.Invoke(asset as T);
                return;
            }

            //资源不存在，则进行动态加载
            var handler = Addressables.LoadAssetAsync<T>(key);
            // The completion handler finds this entry by the same hash code and removes it after
            // calling back. A second request for the key before the first completes shares its
            // operation and hash, so its callback is chained to the pending one.
            if (actionDic.TryGetValue(handler.GetHashCode(), out ResAction pending))
            {
                callback = (pending.action as System.Action<T>) + callback;
            }
            actionDic[handler.GetHashCode()] = new ResAction(key, callback);
            // Subscribing the generic handler binds it to T, which is how the completion can cast
            // the stored callback back to Action<T>.
            handler.Completed += AsyncOperationHandle_Completed;
        }
        // 动态加载合图
        public Sprite LoadSprite(string atlasName, string spriteName)
        {
            //如果资源存在，则返回这个资源
            if (resDic.TryGetValue(atlasName, out Object asset))
            {
                // A non-atlas cached under the same key, such as one put there by Load<T>, yields
                // no sprite.
                if (asset is SpriteAtlas)
                {
                    return (asset as SpriteAtlas).GetSprite(spriteName);
                }
                else
                {
                    Debugger.LogError("can not find " + spriteName + " in atlas " + atlasName);
                    return null;
                }
            }
            //资源不存在，则进行动态加载
            string path = $"atlas/{atlasName}";
            // Atlases load from the atlas/ folder but are cached under the bare name: atlasName
            // "ui" loads atlas/ui and caches it as "ui", so later calls find it by name alone.
            var handler = Addressables.LoadAssetAsync<SpriteAtlas>(path);
            var atlas = handler.WaitForCompletion();
            if (handler.Status == AsyncOperationStatus.Failed)
            {
                Debugger.LogError($"加载资源失败，路径：{path}，异常 {handler.OperationException}");
                return null;
            }
            resDic.Add(atlasName, atlas);
            return atlas.GetSprite(spriteName);
        }

        // 动态加载合图
        public void LoadSpriteAsync(string atlasName, string spriteName, System.Action<Sprite> callback)
        {
            //如果资源存在，则返回这个资源
            Object asset = null;
            ResAction action;
            // A cache hit answers at once and never touches the queue.
            if (resDic.TryGetValue(atlasName, out asset))
            {
                if (asset is SpriteAtlas)
                {
                    Sprite sp = (asset as SpriteAtlas).GetSprite(spriteName);
                    callback?.Invoke(sp);
                }
                else
                {
                    Debugger.LogError("can not find " + spriteName + " in atlas " + atlasName);
                    callback?.Invoke(null);
                }
                return;
            }
            //资源不存在，则进行动态加载
            action = new ResAction(atlasName, spriteName, callback);
            // A count of one after enqueueing means the queue was empty, so no atlas load is
            // running and this request starts one. Example: sprites a, b and c of atlas "ui"
            // requested in one frame; a starts the load, and when it completes b and c are
            // answered from the cache one after another by TryLoadSprite.
            lock (loadingSpriteQueue)
            {
                loadingSpriteQueue.Enqueue(action);
                if (loadingSpriteQueue.Count <= 1)
                {
                    TryLoadSprite();
                }
            }
        }

        // 尝试加载图集
        private void TryLoadSprite()
        {
            if (loadingSpriteQueue.Count > 0)
            {
                lock (loadingSpriteQueue)
                {
                    // Peeks rather than dequeues: the head must stay queued while its load runs,
                    // so new requests see a non-empty queue and do not start a second load.
                    ResAction action = loadingSpriteQueue.Peek();
                    Object asset = null;
                    //已加载，回调
                    if (resDic.TryGetValue(action.resName, out asset))
                    {
                        if (asset is SpriteAtlas)
                        {
                            Sprite sp = (asset as SpriteAtlas).GetSprite(action.subResName);
                            (action.action as System.Action<Sprite>)?.Invoke(sp);
                        }
                        if (loadingSpriteQueue.Count > 0)
                        {
                            lock (loadingSpriteQueue)
                            {
                                loadingSpriteQueue.Dequeue();
                                TryLoadSprite();
                            }
                        }
                        return;
                    }
                    //资源不存在，则进行动态加载
                    var handler = Addressables.LoadAssetAsync<SpriteAtlas>($"atlas/{action.resName}");
                    // Stored under the handle's hash so SpriteAsyncOperationHandle_Completed can
                    // find the request and its sprite name.
                    actionDic[handler.GetHashCode()] = action;
                    handler.Completed += SpriteAsyncOperationHandle_Completed;
                }
            }
        }

        // 合图加载完成
        private void SpriteAsyncOperationHandle_Completed(AsyncOperationHandle<SpriteAtlas> handler)
        {
            if (actionDic.TryGetValue(handler.GetHashCode(), out ResAction action))
            {
                Sprite sp = null;
                var customCallback = action.action as System.Action<Sprite>;
                // A failed load is done with no result: the request gets null and the queue moves on.
                if (handler.Status == AsyncOperationStatus.Succeeded)
                {
                    SpriteAtlas atlas = handler.Result;
                    // The indexer is used rather than Add, so an atlas cached under the same name
                    // in the meantime is overwritten instead of throwing.
                    resDic[action.resName] = atlas;
                    sp = atlas.GetSprite(action.subResName);
                }
                customCallback?.Invoke(sp);

                actionDic.Remove(handler.GetHashCode());
            }
            // The head is dequeued whether or not its entry was found in actionDic, and the next
            // request is then started.
            if (loadingSpriteQueue.Count > 0)
            {
                lock (loadingSpriteQueue)
                {
                    loadingSpriteQueue.Dequeue();
                    TryLoadSprite();
                }
            }
        }

        //动态加载完成回调，会自动缓存到 resDic
        private void AsyncOperationHandle_Completed<T>(AsyncOperationHandle<T> handler) where T : Object
        {
            // Completion for the callback form of LoadAsync; if the stored callback is not an
            // Action<T>, the as cast gives null and nothing is called.
            if (actionDic.TryGetValue(handler.GetHashCode(), out ResAction action))
            {
                System.Action<T> customCallback = action.action as System.Action<T>;
                T rs = default;
                // A failed load is not cached, so a later load retries it.
                if (handler.Status == AsyncOperationStatus.Succeeded)
                {
                    rs = handler.Result;
                    resDic[action.resName] = rs;
                }
                customCallback?.Invoke(rs);

                actionDic.Remove(handler.GetHashCode());
            }
        }

        public void LoadText(string key, System.Action<string> callback)
        {
            // Text assets are not kept: after the callback gets the text, the cache entry is
            // removed and the asset released. The callback is only called when the asset loaded.
            LoadAsync<TextAsset>(key, (ta) =>
            {
                if (ta != null)
                {
                    callback?.Invoke(ta.text);
                    resDic.Remove(key);
                    Addressables.Release(ta);
                }
            });
        }

        public void LoadBytes(string key, System.Action<byte[]> callback)
        {
            LoadText(key, (txt) =>
            {
                byte[] bs = null;
                // The loaded text is re-encoded as UTF-8, so "é" gives two bytes; null or empty
                // text gives null.
                if (!string.IsNullOrEmpty(txt))
                {
                    bs = Encoding.UTF8.GetBytes(txt);
                }
                callback?.Invoke(bs);
            });
        }

        /// <summary>
        /// These overloads are thin wrappers over Addressables.Release and leave any resDic entry
        /// in place.
        /// </summary>
        public void Release<T>(AsyncOperationHandle<T> handle) where T : Object
        {
            Addressables.Release<T>(handle);
        }

        public void Release(AsyncOperationHandle handle)
        {
            Addressables.Release(handle);
        }
        public void Release<T>(T obj) where T : Object
        {
            Addressables.Release<T>(obj);
        }


        /// <summary>
        /// 加载自CMD生成的LOCAL文件
        /// </summary>
        public Texture2D LoadTextureFromLocal(Vector2 size, string path)
        {
            // Casting truncates, so a size of (128.9, 64.2) becomes 128 by 64.
            return LoadTextureFromLocal((int)size.x, (int)size.y, path);
        }

        /// <summary>
        /// 加载自CMD生成的LOCAL文件
        /// </summary>
        public Texture2D LoadTextureFromLocal(int width, int height, string path)
        {
            return LoadTextureByIO(width, height, path);
        }

        /// <summary>
        /// 加载自CMD生成的LOCAL文件
        /// </summary>
        public Sprite LoadSpriteFromLocal(Vector2 size, string path)
        {
            return LoadSpriteFromLocal((int)size.x, (int)size.y, path);
        }

        /// <summary>
        /// 加载自CMD生成的LOCAL文件
        /// </summary>
        public Sprite LoadSpriteFromLocal(int width, int height, string path)
        {
            Texture2D texture = LoadTextureByIO(width, height, path);
            if (texture == null)
            {
                return null;
            }
            // The rect covers the whole texture as actually decoded, and the pivot is its centre.
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }

        Texture2D LoadTextureByIO(int width, int height, string path)
        {
            byte[] fileData = LoadBytes(path);
            // The width and height only set the initial size, since LoadImage replaces it with the
            // decoded image's size; undecodable data makes LoadImage return false, giving null.
            Texture2D tex = new Texture2D(width, height, TextureFormat.RGBA32, false);
            if (tex.LoadImage(fileData))
            {
                return tex;
            }
            return null;
        }

        /// <summary>
        /// Reads the whole file into one array; any exception while opening or reading is logged
        /// and gives null.
        /// </summary>
        public byte[] LoadBytes(string path)
        {
            FileStream stm = null;
            byte[] fileData = null;
            try
            {
                stm = new FileStream(path, FileMode.Open, FileAccess.Read);
                stm.Seek(0, SeekOrigin.Begin);
                fileData = new byte[stm.Length];
                stm.Read(fileData, 0, fileData.Length);
                stm.Close();
                return fileData;
            }
            catch (System.Exception ex)
            {
                Debugger.LogError("加载" + path + "失败！");
                Debugger.LogException(ex);
            }
            finally
            {
                if (stm != null)
                {
                    stm.Close();
                }
            }
            return null;
        }

        public void LoadAudioClipFromLocal(System.Action<AudioClip> callback, string fullPath)
        {
            this.StartCoroutine(InternalLoadAudioClipFromLocal(callback, fullPath));
        }

        IEnumerator InternalLoadAudioClipFromLocal(System.Action<AudioClip> callback, string fullPath)
        {
            // The type comes from the path's ending, compared in lower case: "clip.MP3" gives
            // MPEG, and any path not ending in mp3 is treated as WAV.
            AudioType audioType = AudioType.WAV;
            if (fullPath.ToLower().EndsWith("wav"))
            {
                audioType = AudioType.WAV;
            }
            if (fullPath.ToLower().EndsWith("mp3"))
            {
                audioType = AudioType.MPEG;
            }
            using (UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequestMultimedia.GetAudioClip(fullPath, audioType))
            {
                // Suspends the coroutine until the request finishes, so the callback runs on a
                // later frame with the clip, or with null on a connection or protocol error or
                // when decoding throws.
                yield return www.SendWebRequest();
                if (www.result == UnityEngine.Networking.UnityWebRequest.Result.ConnectionError)
                {
                    Debugger.LogError("load audio error: " + www.error);
                    callback?.Invoke(null);
                }
                else if(www.result == UnityEngine.Networking.UnityWebRequest.Result.ConnectionError|| www.result == UnityEngine.Networking.UnityWebRequest.Result.ProtocolError)
                {
                    Debugger.LogError(www.error);
                    callback?.Invoke(null);
                }
                else
                {
                    try
                    {
                        AudioClip audioClip = UnityEngine.Networking.DownloadHandlerAudioClip.GetContent(www);
                        callback?.Invoke(audioClip);
                    }
                    catch (System.Exception ex)
                    {
                        Debugger.LogError(ex.Message);
                        callback?.Invoke(null);
                    }

                }
            }
        }

        /// <summary>
        /// 卸载一次资源
        /// </summary>
        /// <param name="ignores">需要忽略释放的Key</param>
        public void UnloadRes(System.Action<float> progressAction, System.Action completeAction, List<string> ignores = null)
        {
            // With no ignore list every cached asset is released and the cache emptied; the test
            // on it.Value skips null or destroyed entries through UnityEngine.Object's bool
            // conversion.
            if (ignores == null || ignores.Count == 0)
            {
                foreach (var it in resDic)
                {
                    if (it.Value)
                    {
                        Addressables.Release(it.Value);
                    }
                }
                resDic.Clear();
            }
            else
            {
                // Keys are gathered and removed after the loop because a Dictionary cannot change
                // while it is enumerated. Ignores are matched against cache keys, so an atlas is
                // kept by its bare name.
                List<string> keys = new List<string>();
                foreach (var it in resDic)
                {
                    if (!ignores.Contains(it.Key))
                    {
                        keys.Add(it.Key);
                        if (it.Value)
                        {
                            Addressables.Release(it.Value);
                        }
                    }
                }

                for (int i = 0, max = keys.Count; i < max; i++)
                {
                    resDic.Remove(keys[i]);
                }
                keys.Clear();
                keys = null;
            }
            // Reached from both branches, once the cache has been updated.
            UnloadResGC(progressAction, completeAction);
        }

        /// <summary>
        /// 执行一次垃圾回收
        /// </summary>
        public void UnloadResGC(System.Action<float> progressAction, System.Action completeAction)
        {
            StartCoroutine(UnloadCoroutine(progressAction, completeAction));
        }


        IEnumerator UnloadCoroutine(System.Action<float> progressAction, System.Action completeAction)
        {
            // Collecting first drops managed references so UnloadUnusedAssets can free the assets
            // they held. progressAction runs once a frame while the unload is running, which may
            // be never if it is already done; completeAction runs once at the end.
            System.GC.Collect();
            var ao = Resources.UnloadUnusedAssets();
            while (!ao.isDone)
            {
                progressAction?.Invoke(ao.progress);
                yield return null;
            }
            completeAction?.Invoke();
        }

        private void OnDestroy()
        {
            actionDic.Clear();
            actionDic = null;
            resDic.Clear();
            resDic = null;
        }

        /// <summary>
        /// A pending request: the callback is held as object so one dictionary can hold callbacks
        /// of any asset type, next to the cache key and, for sprite requests, the sprite name.
        /// </summary>
        class ResAction
        {
            public object action { get; set; }
            public string resName { get; set; }
            public string subResName { get; set; }

            public ResAction(string resName, object action)
            {
                this.resName = resName;
                this.action = action;
            }
            public ResAction(string resName, string subResName, object action)
            {
                this.resName = resName;
                this.subResName = subResName;
                this.action = action;
            }
        }
    }
}
