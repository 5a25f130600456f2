// TriLib replacement: loads .obj (+.mtl, textures by path) and .glb models into GameObjects on the frame loop; other formats fail through onError.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using TriLibCore.Geometry;
using TriLibCore.Mappers;
using TriLibCore.Samples;
using TriLibCore.Textures;
using TriLibCore.Utils;
using UnityEngine;
using Object = UnityEngine.Object;

namespace TriLibCore
{
    public class AssetLoaderOptions
    {
        public int MaxTexturesResolution;
        public bool MarkTexturesNoLongerReadable = true;
        public bool UseUnityNativeTextureLoader;
        public bool ReadEnabled;
        public TextureMapper[] TextureMappers;
        public ExternalDataMapper ExternalDataMapper;
    }

    public class AssetLoaderContext
    {
        public string Filename;
        public GameObject RootGameObject;
        public AssetLoaderOptions Options;
    }

    public interface IContextualizedError
    {
        Exception GetInnerException();
    }

    /// <summary>The model file extensions this replacement reads.</summary>
    public static class Readers
    {
        /// <summary>
        /// Only obj and glb are listed in this stub, while TriLib's Readers.Extensions lists every
        /// format it reads, such as fbx, gltf, stl and ply.
        /// </summary>
        public static IList<string> Extensions { get; } = new[] { "obj", "glb" };
    }

    public static class CustomDataHelper
    {
        public static Dictionary<Type, object> CreateCustomDataDictionaryWithData<T>(T data) => new Dictionary<Type, object> { [typeof(T)] = data };
    }

    /// <summary>Opens model files through the file dialogs (added as a component; the project calls none of its members).</summary>
    public class AssetLoaderFilePicker : MonoBehaviour { }

    /// <summary>
    /// Each load runs over the next frames: the file is read and the hierarchy built, then onLoad;
    /// on the frame after, the textures are loaded, then onMaterialsLoad. Failures go to onError.
    /// </summary>
    public static class AssetLoader
    {
        /// <summary>
        /// Both arguments are ignored here and the options carry only the field defaults above,
        /// while TriLib fills the options with its full set of default settings.
        /// </summary>
        public static AssetLoaderOptions CreateDefaultLoaderOptions(bool generateAssets = false, bool supressWarning = false) => new AssetLoaderOptions();

        /// <summary>
        /// The customContextData and haltTask arguments are ignored in this stub, while TriLib
        /// keeps the custom data on the loader context.
        /// </summary>
        public static AssetLoaderContext LoadModelFromFile(string path, Action<AssetLoaderContext> onLoad = null, Action<AssetLoaderContext> onMaterialsLoad = null,
            Action<AssetLoaderContext, float> onProgress = null, Action<IContextualizedError> onError = null, GameObject wrapperGameObject = null,
            AssetLoaderOptions assetLoaderOptions = null, object customContextData = null, bool haltTask = false)
            => Load(path, FileUtils.GetFileExtension(path, false), () => File.ReadAllBytes(path), onLoad, onMaterialsLoad, onProgress, onError, wrapperGameObject, assetLoaderOptions);

        public static AssetLoaderContext LoadModelFromStream(Stream stream, string filename = null, string fileExtension = null, Action<AssetLoaderContext> onLoad = null,
            Action<AssetLoaderContext> onMaterialsLoad = null, Action<AssetLoaderContext, float> onProgress = null, Action<IContextualizedError> onError = null,
            GameObject wrapperGameObject = null, AssetLoaderOptions assetLoaderOptions = null, object customContextData = null, bool haltTask = false)
        {
            byte[] Read()
            {
                using (stream)
                {
                    var ms = new MemoryStream();
                    stream.CopyTo(ms);
                    return ms.ToArray();
                }
            }
            return Load(filename, fileExtension ?? FileUtils.GetFileExtension(filename, false), Read, onLoad, onMaterialsLoad, onProgress, onError, wrapperGameObject, assetLoaderOptions);
        }

        private static AssetLoaderContext Load(string filename, string extension, Func<byte[]> read, Action<AssetLoaderContext> onLoad, Action<AssetLoaderContext> onMaterialsLoad,
            Action<AssetLoaderContext, float> onProgress, Action<IContextualizedError> onError, GameObject wrapper, AssetLoaderOptions options)
        {
            var context = new AssetLoaderContext { Filename = filename, Options = options ?? CreateDefaultLoaderOptions() };
            // The file is read and parsed here on the frame loop, while TriLib by default reads
            // and processes the model on a worker thread.
            Dispatcher.InvokeAsync(() =>
            {
                var textures = new List<TextureJob>();
                try
                {
                    var data = read();
                    Call(() => onProgress?.Invoke(context, 0.25f));
                    string name = Path.GetFileNameWithoutExtension(filename ?? "Model");
                    switch (extension?.ToLowerInvariant())
                    {
                        case "obj":
                            context.RootGameObject = ObjReader.Read(name, data, Path.GetDirectoryName(Path.GetFullPath(filename ?? ".")), filename, textures);
                            break;
                        case "glb":
                            context.RootGameObject = GlbReader.Read(name, data, textures);
                            break;
                        default:
                            throw new NotSupportedException($"{filename}: the file format '{extension}' is not supported.");
                    }
                }
                catch (Exception e)
                {
                    if (context.RootGameObject != null) Object.Destroy(context.RootGameObject);
                    context.RootGameObject = null;
                    Call(() => onError?.Invoke(new ContextualizedError(e)));
                    return;
                }
                if (wrapper != null) context.RootGameObject.transform.SetParent(wrapper.transform, false);
                Call(() => onProgress?.Invoke(context, 0.5f));
                Call(() => onLoad?.Invoke(context));
                Dispatcher.InvokeAsync(() =>
                {
                    TextureLoadersExtension.LoadTextures(textures, context.Options);
                    Call(() => onProgress?.Invoke(context, 1f));
                    Call(() => onMaterialsLoad?.Invoke(context));
                });
            });
            return context;
        }

        /// <summary>A callback that throws is logged, as an exception in a Unity callback is.</summary>
        private static void Call(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>Extracts the archive to a temporary folder and loads the first model file found in it.</summary>
    public static class AssetLoaderZip
    {
        public static AssetLoaderContext LoadModelFromZipFile(string path, Action<AssetLoaderContext> onLoad = null, Action<AssetLoaderContext> onMaterialsLoad = null,
            Action<AssetLoaderContext, float> onProgress = null, Action<IContextualizedError> onError = null, GameObject wrapperGameObject = null,
            AssetLoaderOptions assetLoaderOptions = null, object customData = null, string fileExtension = null, bool haltTask = false)
            => LoadModelFromZipStream(File.OpenRead(path), onLoad, onMaterialsLoad, onProgress, onError, wrapperGameObject, assetLoaderOptions, customData, fileExtension, haltTask);

        public static AssetLoaderContext LoadModelFromZipStream(Stream stream, Action<AssetLoaderContext> onLoad = null, Action<AssetLoaderContext> onMaterialsLoad = null,
            Action<AssetLoaderContext, float> onProgress = null, Action<IContextualizedError> onError = null, GameObject wrapperGameObject = null,
            AssetLoaderOptions assetLoaderOptions = null, object customData = null, string fileExtension = null, bool haltTask = false, string assetExtension = null)
        {
            var dir = Path.Combine(Path.GetTempPath(), "trilib-zip-" + Guid.NewGuid().ToString("N"));
            using (stream) ZipFile.ExtractToDirectory(stream, dir);
            var wanted = FileUtils.GetFileExtension(assetExtension ?? fileExtension ?? "", false);
            var files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => Readers.Extensions.Contains(FileUtils.GetFileExtension(f, false))).ToList();
            var model = files.FirstOrDefault(f => FileUtils.GetFileExtension(f, false) == wanted) ?? files.FirstOrDefault() ?? Path.Combine(dir, "(no model file in the archive)");
            return AssetLoader.LoadModelFromFile(model, onLoad, onMaterialsLoad, onProgress, onError, wrapperGameObject, assetLoaderOptions, customData, haltTask);
        }
    }
}

namespace TriLibCore.Samples
{
    internal sealed class ContextualizedError : IContextualizedError
    {
        private readonly Exception m_Exception;

        public ContextualizedError(Exception exception) => m_Exception = exception;

        public Exception GetInnerException() => m_Exception;

        public override string ToString() => m_Exception.ToString();
    }
}
