// TriLib replacement: the mapper assets the options keep (the loader finds textures and external files by path itself).
using UnityEngine;

namespace TriLibCore.Mappers
{
    public abstract class TextureMapper : ScriptableObject { }

    public abstract class ExternalDataMapper : ScriptableObject { }

    public class FilePickerTextureMapper : TextureMapper { }

    public class FilePickerExternalDataMapper : ExternalDataMapper { }
}
