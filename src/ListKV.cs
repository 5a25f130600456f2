/*
 * Keeps key/value pairs in a List in the order they were stored, so one key can appear many times,
 * and offers both generic and non-generic list access plus lookups by key. Every key lookup scans
 * from the end toward index 0. As a result, GetValue, TryGetValue and RemoveLastKey act on the
 * most recently stored matching pair, and GetKeys and the GetValues overloads return results
 * newest first. Add never merges or removes duplicate keys. SortedByValuesList reorders the pairs
 * in place by value, and only does so when the value type is int.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// 带KV字典的List
/// </summary>
/// <typeparam name="T">key的类型</typeparam>
/// <typeparam name="K">value的类型</typeparam>
public class ListKV<T, K> : IList<KeyValuePair<T, K>>, IList
{
    /// <summary>
    /// Holds every pair, and all members read and write it directly. Its order is the order pairs
    /// were stored in, unless Insert, an indexer write or the sort changes it.
    /// </summary>
    private List<KeyValuePair<T, K>> _list;

    /// <summary>
    /// 默认构造函数
    /// </summary>
    public ListKV()
    {
        _list = new List<KeyValuePair<T, K>>();
    }

    /// <summary>
    /// 带初始化容量的构造函数
    /// </summary>
    /// <param name="capacity"></param>
    public ListKV(int capacity)
    {
        // A negative capacity would make the List constructor throw, so zero or less falls back to
        // the default capacity.
        if (capacity <= 0)
        {
            _list = new List<KeyValuePair<T, K>>();
        }
        else
        {
            _list = new List<KeyValuePair<T, K>>(capacity);
        }
    }

    public new int Count
    {
        get
        {
            return _list.Count;
        }
    }

    public bool IsSynchronized
    {
        get
        {
            return false;
        }
    }

    public object SyncRoot
    {
        get
        {
            // Returns the inner list's own root, so locking on it locks the same object the list
            // itself reports.
            return ((ICollection)_list).SyncRoot;
        }
    }
    public bool IsFixedSize
    {
        get
        {
            return ((IList)_list).IsFixedSize;
        }
    }
    public bool IsReadOnly
    {
        get
        {
            return ((IList)_list).IsReadOnly;
        }
    }

    /// <summary>
    /// 通过索引获取item
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    object IList.this[int index]
    {
        get { return _list[index]; }
        // The object is unboxed to a pair: any other type throws InvalidCastException, and null
        // throws NullReferenceException.
        set { _list[index] = (KeyValuePair<T, K>)value; }
    }
    /// <summary>
    /// 通过索引获取item
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public KeyValuePair<T, K> this[int index]
    {
        get { return _list[index]; }
        set { _list[index] = value; }
    }

    public int IndexOf(KeyValuePair<T, K> item)
    {
        return _list.IndexOf(item);
    }

    public void Insert(int index, KeyValuePair<T, K> item)
    {
        _list.Insert(index, item);
    }

    public void RemoveAt(int index)
    {
        _list.RemoveAt(index);
    }

    public void Clear()
    {
        _list.Clear();
    }

    public bool Contains(KeyValuePair<T, K> item)
    {
        return _list.Contains(item);
    }

    public void CopyTo(KeyValuePair<T, K>[] array, int arrayIndex)
    {
        _list.CopyTo(array, arrayIndex);
    }

    public bool Remove(KeyValuePair<T, K> item)
    {
        return _list.Remove(item);
    }

    public IEnumerator<KeyValuePair<T, K>> GetEnumerator()
    {
        return _list.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return _list.GetEnumerator();
    }

    public void CopyTo(System.Array array, int index)
    {
        ((ICollection)_list).CopyTo(array, index);
    }

    int IList.Add(object value)
    {
        // Uses the inner list's non-generic Add, which rejects anything that is not a
        // KeyValuePair<T, K> and returns the new index.
        return ((IList)_list).Add(value);
    }

    bool IList.Contains(object value)
    {
        return ((IList)_list).Contains(value);
    }

    int IList.IndexOf(object value)
    {
        return ((IList)_list).IndexOf(value);
    }

    void IList.Insert(int index, object value)
    {
        ((IList)_list).Insert(index, value);
    }

    void IList.Remove(object value)
    {
        ((IList)_list).Remove(value);
    }

    /// <summary>
    /// 添加KV
    /// </summary>
    /// <param name="t"></param>
    /// <param name="k"></param>
    public void Add(T t, K k)
    {
        _list.Add(new KeyValuePair<T, K>(t, k));
    }

    /// <summary>
    /// 添加 IList中的方法
    /// </summary>
    /// <param name="kvp"></param>
    public void Add(KeyValuePair<T, K> kvp)
    {
        _list.Add(kvp);
    }

    /// <summary>
    /// 添加一组数据
    /// </summary>
    /// <param name="collection"></param>
    public void AddRange(IEnumerable<KeyValuePair<T, K>> collection)
    {
        // Inserting at Count appends the whole collection after the existing pairs.
        _list.InsertRange(Count, collection);
    }

    /// <summary>
    /// 是否存在关键字
    /// </summary>
    /// <param name="t">的值</param>
    /// <returns>返回是否存在</returns>
    public bool ContainsKey(T t)
    {
        // Keys are matched with the stored key's own Equals, unlike ContainsValue, which uses the
        // default comparer.
        for (int i = Count - 1; i >= 0; i--)
        {
            if (_list[i].Key.Equals(t))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 是否存在值
    /// </summary>
    /// <param name="k"></param>
    /// <returns></returns>
    public bool ContainsValue(K k)
    {
        for (int i = Count - 1; i >= 0; i--)
        {
            // A null stored value is compared without calling Equals on it.
            if (EqualityComparer<K>.Default.Equals(_list[i].Value, k))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 获取key对应的最后一个value 如果不存在关键字返回默认值
    /// </summary>
    /// <param name="t">要获取value的关键字</param>
    /// <returns>返回值</returns>
    public K GetValue(T t)
    {
        // Scanning backward returns the newest value: after Add("a",1) and Add("a",2),
        // GetValue("a") gives 2. When no key matches, default(K) comes back, which looks the same
        // as a stored default value; TryGetValue tells the two apart.
        for (int i = Count - 1; i >= 0; i--)
        {
            if (_list[i].Key.Equals(t))
            {
                return _list[i].Value;
            }
        }
        return default(K);
    }

    /// <summary>
    /// 尝试获取value 当返回true的时候v为取出的值 返回false v为默认值
    /// </summary>
    /// <param name="t">尝试获取value的Key</param>
    /// <param name="k">取出的值</param>
    /// <returns>获取是否成功 成功返回true 不成功返回false</returns>
    public bool TryGetValue(T t, out K k)
    {
        // Same backward scan as GetValue, with the bool separating a missing key from a stored
        // default value.
        for (int i = Count - 1; i >= 0; i--)
        {
            if (_list[i].Key.Equals(t))
            {
                k = _list[i].Value;
                return true;
            }
        }
        k = default(K);
        return false;
    }

    /// <summary>
    /// 获取key的个数
    /// </summary>
    /// <param name="t">关键字</param>
    /// <returns></returns>
    public int GetCountByKey(T t)
    {
        int count = 0;
        // Counts every duplicate, so for keys a, b, a the count for a is 2.
        for (int i = Count - 1; i >= 0; i--)
        {
            if (_list[i].Key.Equals(t))
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// 获取所有可用关键字
    /// </summary>
    /// <returns></returns>
    public List<T> GetKeys()
    {
        var list = new List<T>(Count);
        // Keys come out newest first and include duplicates: pairs (a,1),(b,2),(a,3) give a, b, a.
        for (int i = Count - 1; i >= 0; i--)
        {
            list.Add(_list[i].Key);
        }
        return list;
    }

    /// <summary>
    /// 获得所有的值
    /// </summary>
    /// <returns></returns>
    public List<K> GetValues()
    {
        // One value per pair, in reverse of storage order.
        var list = new List<K>(Count);
        for (int i = Count - 1; i >= 0; i--)
        {
            list.Add(_list[i].Value);
        }
        return list;
    }

    /// <summary>
    /// 获取指定关键字key的值
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public List<K> GetValues(T key)
    {
        // Capacity is sized for the whole list, and matching values come newest first: for
        // (a,1),(b,2),(a,3), GetValues(a) gives 3, 1.
        var list = new List<K>(Count);
        for (int i = Count - 1; i >= 0; i--)
        {
            if (_list[i].Key.Equals(key))
            {
                list.Add(_list[i].Value);
            }
        }
        return list;
    }

    /// <summary>
    /// 移除最后一个 关键字
    /// </summary>
    /// <param name="t">要移除的关键字</param>
    /// <returns>是否成功移除</returns>
    public bool RemoveLastKey(T t)
    {
        // Only the newest matching pair is removed: for keys a, b, a, the pair at index 2 goes and
        // the one at index 0 stays.
        for (int i = Count - 1; i >= 0; i--)
        {
            if (_list[i].Key.Equals(t))
            {
                _list.RemoveAt(i);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 移除关键字相关的所有值
    /// </summary>
    /// <param name="t"></param>
    /// <returns></returns>
    public bool RemoveKeys(T t)
    {
        // Matches are gathered first so the list is not changed while the index loop walks it.
        var tempList = new List<KeyValuePair<T, K>>();
        for (int i = Count - 1; i >= 0; i--)
        {
            if (_list[i].Key.Equals(t))
            {
                tempList.Add(_list[i]);
            }
        };
        for (int i = 0, size = tempList.Count; i < size; i++)
        {
            // Remove deletes the first pair equal to the given one by both key and value, so each
            // gathered copy removes one stored occurrence and every duplicate is cleared.
            _list.Remove(tempList[i]);
        }
        // Returns true even when no key matched.
        return true;
    }

    /// <summary>
    /// 获取最后一个值
    /// </summary>
    /// <returns></returns>
    public KeyValuePair<T, K> Last()
    {
        // On an empty list a pair with default key and value is returned instead of throwing.
        if (Count > 0)
        {
            return _list[Count - 1];
        }
        else
        {
            return default(KeyValuePair<T, K>);
        }
    }

    /// <summary>
    /// 按照values升序或降序排序 只支持int类型
    /// </summary>
    /// <param name="sortType"></param>
    public void SortedByValuesList(SortType sortType = SortType.Asc)
    {
        // For any other value type an error is logged and the order is left unchanged.
        if (typeof(K) != typeof(int))
        {
            Debugger.LogError("排序只支持int类型");
            return;
        }

        if (sortType == SortType.Asc)
        {
            KeyValuePair<T, K> temp;
            temp = new KeyValuePair<T, K>();
            int j = 0;
            // Insertion sort: before pass i, the pairs at 0..i-1 are already in order. Temp holds
            // the pair at i, larger values shift up one slot, and j ends at the gap where temp
            // goes. The strict comparison keeps equal values in their stored order. For values
            // 3,1,2, pass 1 gives 1,3,2 and pass 2 gives 1,2,3.
            for (int i = 1; i < Count; i++)
            {
                j = i;
                temp = _list[i];
                for (int k = i - 1; k >= 0; k--)
                {
                    // Convert.ToInt32 is needed because K is generic; the type check above ensures
                    // the values are int.
                    int currentValue = System.Convert.ToInt32(temp.Value);
                    int toValue = System.Convert.ToInt32(_list[k].Value);
                    if (currentValue < toValue)
                    {
                        _list[k + 1] = _list[k];
                        j = k;
                    }
                }
                this._list[j] = temp;
            }
        }
        else if (sortType == SortType.Desc)
        {
            KeyValuePair<T, K> temp;
            temp = new KeyValuePair<T, K>();
            int j = 0;
            // Same passes as the ascending branch with the comparison flipped, so larger values
            // move toward the front.
            for (int i = 1; i < Count; i++)
            {
                j = i;
                temp = _list[i];
                for (int k = i - 1; k >= 0; k--)
                {
                    int currentValue = System.Convert.ToInt32(temp.Value);
                    int toValue = System.Convert.ToInt32(_list[k].Value);
                    if (currentValue > toValue)
                    {
                        _list[k + 1] = _list[k];
                        j = k;
                    }
                }
                this._list[j] = temp;
            }
        }
    }
}
