// TriLib replacement: loads a model's textures into Texture2D (LoadImage) and raises the texture failure events.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace TriLibCore.Textures
{
    /// <summary>A texture a material waits for: its file (Path) or its embedded bytes (Data).</summary>
    internal sealed class TextureJob
    {
        public Material Material;
        public string Name;
        public string Path;
        public byte[] Data;
    }

    public static class TextureLoadersExtension
    {
        /// <summary>Raised with the texture's name when its file is missing or cannot be decoded.</summary>
        public static event Action<string> LoadTextureFailHandler;

        /// <summary>Raised with the texture's name and size when it is larger than the options' MaxTexturesResolution; it is not used.</summary>
        public static event Action<string, int, int> OverMaxTexturesResolutionHandler;

        internal static void LoadTextures(List<TextureJob> jobs, AssetLoaderOptions options)
        {
            var loaded = new Dictionary<string, Texture2D>();
            foreach (var job in jobs)
            {
                string key = job.Path ?? job.Name;
                if (!loaded.TryGetValue(key, out var texture))
                {
                    texture = Load(job, options);
                    loaded[key] = texture;
                }
                if (texture != null) job.Material.mainTexture = texture;
            }
        }

        private static Texture2D Load(TextureJob job, AssetLoaderOptions options)
        {
            var data = job.Data ?? (job.Path != null && File.Exists(job.Path) ? File.ReadAllBytes(job.Path) : null);
            var texture = new Texture2D(2, 2) { name = System.IO.Path.GetFileNameWithoutExtension(job.Name) };
            if (data == null || !texture.LoadImage(data, options.MarkTexturesNoLongerReadable))
            {
                LoadTextureFailHandler?.Invoke(job.Name);
                return null;
            }
            int max = options.MaxTexturesResolution;
            if (max > 0 && (texture.width > max || texture.height > max))
            {
                OverMaxTexturesResolutionHandler?.Invoke(job.Name, texture.width, texture.height);
                return null;
            }
            return texture;
        }
    }
}
