/*
 * Holds a scene's attribute record as plain classes, with LCCAttrs as the root and nested types
 * for placement, annotation marks with media, barriers, colliders, clip boxes, model assets,
 * measurements and recorded frames. Positions, rotations and scales are float arrays whose lengths
 * are not checked here. The lists behind models, measure and marks start null and are created by
 * the first add; lookups scan linearly by id or group and return null when the list or match is
 * missing. Icon and measurement kinds are stored as strings and mapped to enums through Const
 * values.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using DordaTra.LCC.App;
using UnityEngine;

namespace DordaTra.LCC.Model
{
    public class LCCAttrs
    {
        public string version { get; set; }
        public string name { get; set; }
        public string thumbnail { get; set; }
        public string guid { get; set; }
        public string description { get; set; }
        public string createTime { get; set; }
        public string modifyTime { get; set; }
        public bool sceneModified { get; set; }
        public SpawnPoint spawnPoint { get; set; }
        public RoleInfo role { get; set; }
        /// <summary>
        /// Within this namespace, Transform and Collider resolve to the model classes declared
        /// below, not the UnityEngine types of the same names, because types in the enclosing
        /// namespace take precedence over a using directive.
        /// </summary>
        public Transform transform { get; set; }
        public SkyBox skyBox { get; set; }
        public MiniMap miniMap { get; set; }
        public POI poi { get; set; }
        public Trigger trigger { get; set; }
        public MarkInfo annotation { get; set; }
        public PoseInfo poses;
        public RecordFrameInfo recordFrameInfo;
        public Barrier barrier { get; set; }
        public Collider collider { get; set; }
        public ClipBox clipBox { get; set; }
        /// <summary>
        /// Returns false only for a null asset. Ids are not checked for duplicates, so adding two
        /// assets with one id leaves GetModelAsset and DeleteModelAsset acting on the earlier one.
        /// </summary>
        public bool AddModelAsset(ModelAsset modelAsset)
        {
            if (modelAsset == null)
            {
                return false;
            }
            if (models == null)
            {
                List<ModelAsset> assets = new List<ModelAsset>();
                assets.Add(modelAsset);
                models = assets;
                return true;
            }
            models.Add(modelAsset);
            return true;
        }
        /// <summary>
        /// Removes only the first asset whose id matches. The result is true even when the list is
        /// null, the id is empty or nothing matched, so it cannot be used to learn whether anything
        /// was removed.
        /// </summary>
        public bool DeleteModelAsset(string id)
        {
            if (models != null && models.Count > 0 && !string.IsNullOrEmpty(id))
            {
                int index = -1;
                for (int i = 0, length = models.Count; i < length; i++)
                {
                    if (models[i].id == id)
                    {
                        index = i;
                        break;
                    }
                }
                if (index >= 0)
                {
                    models.RemoveAt(index);
                }
            }
            return true;
        }
        /// <summary>
        /// Returns the first match in list order. Strings compare by value with ==, so a null id
        /// matches an asset whose id is also null.
        /// </summary>
        public ModelAsset GetModelAsset(string id)
        {
            if (models != null && models.Count > 0)
            {
                foreach (ModelAsset modelAsset in models)
                {
                    if (modelAsset.id == id)
                    {
                        return modelAsset;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Stays null until AddModelAsset first runs or a deserializer fills it, which is why every
        /// helper above checks for null.
        /// </summary>
        public List<ModelAsset> models { get; set; }
        public List<MeasureData> measure { get; set; }
        public string publishUrl { get; set; }

        public MeasureData GetMeasureDataByGroupIndex(int groupIndex)
        {
            if (measure == null || measure.Count == 0)
            {
                return null;
            }
            for (int i = 0, length = measure.Count; i < length; i++)
            {
                MeasureData md = measure[i];
                if (md.group == groupIndex)
                {
                    return md;
                }
            }
            return null;
        }

        /// <summary>
        /// Replacement removes the old entry and appends the new one, so the replaced group moves
        /// to the end: groups [1, 2, 3] with a new group-2 entry become [1, 3, 2]. With forceAdd
        /// the group is not checked, so duplicate groups can exist, and the lookups then return the
        /// earliest. When the list is null it is created and forceAdd makes no difference.
        /// </summary>
        public void AddOrReplaceMeasureData(MeasureData target, bool forceAdd = false)
        {
            if (measure == null)
            {
                measure = new List<MeasureData>();
                measure.Add(target);
            }
            else
            {
                if (forceAdd)
                {
                    measure.Add(target);
                }
                else
                {
                    //查找旧 
                    int oldIndex = -1;
                    for (int i = 0, length = measure.Count; i < length; i++)
                    {
                        if (measure[i].group == target.group)
                        {
                            oldIndex = i;
                            break;
                        }
                    }
                    if (oldIndex >= 0)
                    {
                        measure.RemoveAt(oldIndex);
                    }
                    measure.Add(target);
                }
            }
        }

        /// <summary>
        /// Only the first entry with that group is removed; any duplicates added with forceAdd
        /// stay.
        /// </summary>
        public void RemoveMeasureDataByGroupIndex(int groupIndex)
        {
            if (measure == null || measure.Count == 0)
            {
                return;
            }
            int index = -1;
            for (int i = 0, length = measure.Count; i < length; i++)
            {
                if (measure[i].group == groupIndex)
                {
                    index = i;
                    break;
                }
            }
            if (index >= 0)
            {
                measure.RemoveAt(index);
            }
        }

        /// <summary>
        /// An empty list is reported as null, not as an empty list. Otherwise the stored list
        /// itself is returned, so changes made by the caller alter this object.
        /// </summary>
        public List<MeasureData> GetAllMeasureData()
        {
            if (measure == null || measure.Count == 0)
            {
                return null;
            }
            return measure;
        }

        /// <summary>
        /// Returns null when nothing is stored but an empty list when entries exist and none match,
        /// so callers must handle both.
        /// </summary>
        public List<MeasureData> GetMeasureDataByType(MeasureType measureType)
        {
            if (measure == null || measure.Count == 0)
            {
                return null;
            }
            List<MeasureData> list = new List<MeasureData>();
            for (int i = 0, length = measure.Count; i < length; i++)
            {
                MeasureData md = measure[i];
                if (md.GetMeasureType() == measureType)
                {
                    list.Add(md);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns the largest group number present, or -1 when there are none: groups [0, 3, 1]
        /// give 3. List order does not matter.
        /// </summary>
        public int GetCurrentGroupIndex()
        {
            int groupIndex = -1;
            if (measure == null || measure.Count == 0)
            {
                return groupIndex;
            }
            for (int i = 0, length = measure.Count; i < length; i++)
            {
                MeasureData md = measure[i];
                if (groupIndex < md.group)
                {
                    groupIndex = md.group;
                }
            }
            return groupIndex;
        }
    }

    public class SpawnPoint
    {
        public float[] position;
        public float[] rotation;
    }
    public class RoleInfo
    {
        public float[] position;
        public float[] rotation;
        public float[] cameraPosition;
        public float[] cameraRotation;
    }

    public class Transform
    {
        public float[] position;
        public float[] rotation;
        public float[] scale;
    }
    public class SkyBox
    {
    }

    public class MiniMap
    {
    }

    public class POI
    {
    }

    [Serializable]
    public class MarkInfo
    {
        public List<MarkData> marks { get; set; }
        /// <summary>
        /// Derived from the last element, not the largest id: ids [1, 2, 5] give 6, but ids [1, 4,
        /// 2] give 3. It matches the largest id only while marks stay ordered by ascending id.
        /// </summary>
        public int GetNextId()
        {
            if (marks == null || marks.Count == 0)
            {
                return 1;
            }
            return marks[marks.Count - 1].id + 1;
        }
        public MarkData GetMarkData(int id)
        {
            if (marks == null)
            {
                return null;
            }
            for (int i = 0, length = marks.Count; i < length; i++)
            {
                MarkData markData = marks[i];
                if (markData.id == id)
                {
                    return markData;
                }
            }
            return null;
        }
        /// <summary>
        /// A null mark is ignored. An index that is negative or not below Count appends; otherwise
        /// the mark is inserted there and later marks shift back by one: with three marks, index 1
        /// puts it second, and index 5 appends.
        /// </summary>
        public void AddMarkData(MarkData markData, int index = -1)
        {
            if (markData == null)
            {
                return;
            }
            if (marks == null)
            {
                marks = new List<MarkData>();
            }
            if (index < 0 || index >= marks.Count)
            {
                marks.Add(markData);
            }
            else
            {
                marks.Insert(index, markData);
            }
        }
        public bool RemoveMarkData(int id)
        {
            // Convenience overload that drops the removed position.
            int index; return RemoveMarkData(id, out index);
        }
        /// <summary>
        /// On success index holds the position the mark occupied, which AddMarkData(markData,
        /// index) accepts to put it back at the same place; on failure index is -1 and the result
        /// is false.
        /// </summary>
        public bool RemoveMarkData(int id, out int index)
        {
            index = -1;
            if (marks == null)
            {
                return false;
            }
            int targetIndex = -1;
            for (int i = 0, length = marks.Count; i < length; i++)
            {
                if (marks[i].id == id)
                {
                    targetIndex = i;
                    break;
                }
            }
            if (targetIndex >= 0)
            {
                index = targetIndex;
                marks.RemoveAt(targetIndex);
                return true;
            }
            return false;
        }
    }

    [Serializable]
    public class MarkData
    {
        public int id { get; set; }
        public float[] markPosition { get; set; }
        public float[] viewPosition { get; set; }
        public float[] viewRotation { get; set; }
        public float[] viewEuler { get; set; }
        public float[] viewForward { get; set; }
        public float[] viewUp { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public string linkTitle { get; set; }
        public string link { get; set; }
        public string icon { get; set; }
        public MediaItem[] medias { get; set; }
        public MediaItem GetFirstMediaItem()
        {
            if (medias == null || medias.Length == 0)
            {
                return null;
            }
            return medias[0];
        }
        /// <summary>
        /// An icon equal to one of the four Const values decides directly. Otherwise, including a
        /// null icon, the kind is inferred: a non-empty link gives Link, a first media item of type
        /// "video" gives Video, any other first media item gives Image, and no media gives Text.
        /// Example: no icon, empty link, medias [{mediaType "image"}] gives Image.
        /// </summary>
        public IconCategory GetIconCategory()
        {
            switch (icon)
            {
                case Const.IMAGE:
                    return IconCategory.Image;
                case Const.TEXT:
                    return IconCategory.Text;
                case Const.VIDEO:
                    return IconCategory.Video;
                case Const.LINK:
                    return IconCategory.Link;
            }

            if (!String.IsNullOrEmpty(link))
            {
                return IconCategory.Link;
            }
            MediaItem mediaItem = GetFirstMediaItem();
            if (mediaItem != null)
            {
                if (mediaItem.mediaType == "video")
                {
                    return IconCategory.Video;
                }
                else
                {
                    return IconCategory.Image;
                }
            }
            else
            {
                return IconCategory.Text;
            }

        }

        /// <summary>
        /// Any enum value not listed here leaves icon unchanged.
        /// </summary>
        public void SetIconCategory(IconCategory iconCategory)
        {
            switch (iconCategory)
            {
                case IconCategory.Image:
                    icon = Const.IMAGE;
                    break;
                case IconCategory.Text:
                    icon = Const.TEXT;
                    break;
                case IconCategory.Video:
                    icon = Const.VIDEO;
                    break;
                case IconCategory.Link:
                    icon = Const.LINK;
                    break;
            }
        }
    }

    [Serializable]
    public class MediaItem
    {
        public string mediaName { get; set; }
        public string mediaType { get; set; }
        public string path { get; set; }
    }

    public class Trigger
    {
    }
    public class Barrier
    {
        public List<float[]> position;
    }
    public class Collider
    {
        public SimpleMesh simpleMesh;
    }
    public class SimpleMesh
    {
        public string type;
        public string path;
    }
    public class ClipBox
    {
        public string type { get; set; }
        public string clipType { get; set; }
        public float[] obb { get; set; }

        /// <summary>
        /// For type "box", obb is read as position [0..2], scale [3..5] and a quaternion in x, y,
        /// z, w order [6..9], so it needs at least ten elements. Any other type, or a null obb,
        /// yields Matrix4x4.zero, which callers can test for to mean no transform.
        /// </summary>
        public Matrix4x4 GenerateTRS()
        {
            switch (this.type)
            {
                case "box":
                    //先计算变换矩阵
                    if (obb != null)
                    {
                        Vector3 pos = new Vector3(obb[0], obb[1], obb[2]);
                        Vector3 scale = new Vector3(obb[3], obb[4], obb[5]);
                        // The quaternion is used as stored; it is not normalized here.
                        Quaternion quaternion = new Quaternion(obb[6], obb[7], obb[8], obb[9]);
                        return Matrix4x4.TRS(pos, quaternion, scale);
                    }
                    break;
            }
            return Matrix4x4.zero;
        }
    }

    public class ModelAsset
    {
        public string id { get; set; }
        public string name { get; set; }
        public string displayName { get; set; }
        public float[] position { get; set; }
        public float[] rotation { get; set; }
        public float[] scale { get; set; }
        public string type { get; set; }
        public string path { get; set; }
    }

    public class MeasureData
    {
        public string type { get; set; }
        /// <summary>
        /// Acts as the key for the lookup, replace and remove helpers in LCCAttrs.
        /// </summary>
        public int group;
        public string description;
        public List<float[]> pos;
        /// <summary>
        /// A null or unknown type string maps to MeasureType.None.
        /// </summary>
        public MeasureType GetMeasureType()
        {
            switch (type)
            {
                case Const.DISTANCE:
                    return MeasureType.Distance;
                case Const.AREA:
                    return MeasureType.Area;
            }
            return MeasureType.None;
        }

        /// <summary>
        /// MeasureType.None or any unlisted value leaves type unchanged, so it cannot clear an
        /// existing type.
        /// </summary>
        public void SetMeasureType(MeasureType measureType)
        {
            switch (measureType)
            {
                case MeasureType.Distance:
                    type = Const.DISTANCE;
                    break;
                case MeasureType.Area:
                    type = Const.AREA;
                    break;
            }
        }
    }

    public class PoseInfo
    {
        public string path;
    }

    public class RecordFrameInfo
    {
        public int startTime;
        public int endTime;
        /// <summary>
        /// Starts as an empty list, so it is null only if something assigns null.
        /// </summary>
        public List<RecordFrameData> recordFrameDatas = new List<RecordFrameData>();
    }
    public class RecordFrameData
    {
        public int frameIndexX;
        public int frameIndexY;
        public float[] pos;
        public float[] rotation;
    }
}
