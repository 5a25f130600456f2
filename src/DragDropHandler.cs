using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Receives the files dropped on the window. The drop may arrive on any thread; fileDropEvent is raised on the main
/// thread, in the next Update, once per drop.
/// </summary>
public class DragDropHandler : MonoBehaviour
{
    public static DragDropHandler instance { get; private set; }

    public event Action<string[]> fileDropEvent;

    private readonly Queue<string[]> _drops = new Queue<string[]>();

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// The window's drop of one or more file paths.
    /// </summary>
    public void Drop(string[] files)
    {
        lock (_drops)
        {
            _drops.Enqueue(files);
        }
    }

    private void Update()
    {
        while (true)
        {
            string[] files;
            lock (_drops)
            {
                if (_drops.Count == 0)
                {
                    return;
                }
                files = _drops.Dequeue();
            }
            Debugger.Log("drop: " + string.Join(", ", files));
            fileDropEvent?.Invoke(files);
        }
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
