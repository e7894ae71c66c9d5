/*
 * Caches Addressables sound-effect clips by id up to a capacity of at least one. When a new load
 * pushes the count over capacity, the least recently used unpinned entry is evicted.
 * GetClipRoutine serves a loaded entry or loads one through the catalog's GUID. TryGetLoadedClip
 * only reads entries that are already loaded, and both refresh the entry's last-use time. Eviction
 * skips pinned ids, and ReleaseAll frees every handle and clears the pins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public sealed class SfxAudioCache
{
    private readonly int _capacity;
    private readonly Dictionary<int, CacheEntry> _entries = new Dictionary<int, CacheEntry>();
    private readonly HashSet<int> _pinnedClipIds = new HashSet<int>();

    public SfxAudioCache(int capacity)
    {
        // A capacity of zero or below becomes 1.
        _capacity = Mathf.Max(1, capacity);
    }

    public IEnumerator GetClipRoutine(int clipId, AudioClipCatalog catalog, Action<AudioClip> onLoaded)
    {
        if (_entries.TryGetValue(clipId, out CacheEntry entry)
            && entry.Handle.IsValid()
            && entry.Handle.Status == AsyncOperationStatus.Succeeded
            && entry.Handle.Result != null)
        {
            // Unscaled time keeps entry ages advancing while Time.timeScale is 0.
            entry.LastUsedTime = Time.unscaledTime;
            onLoaded?.Invoke(entry.Handle.Result);
            yield break;
        }

        // An entry whose handle failed or lost its result is released and removed before
        // reloading.
        if (entry != null)
        {
            ReleaseEntry(clipId, entry);
        }

        string guid = catalog.GetSfxGuid(clipId);
        if (string.IsNullOrEmpty(guid))
        {
            onLoaded?.Invoke(null);
            yield break;
        }

        AsyncOperationHandle<AudioClip> handle = Addressables.LoadAssetAsync<AudioClip>(guid);
        yield return handle;

        // A failed load is never cached, and its handle is released so that nothing stays
        // referenced.
        if (handle.Status != AsyncOperationStatus.Succeeded || handle.Result == null)
        {
            Debug.LogError($"Failed to load SFX (id={clipId}, guid={guid}).");
            if (handle.IsValid())
            {
                Addressables.Release(handle);
            }

            onLoaded?.Invoke(null);
            yield break;
        }

        CacheEntry newEntry = new CacheEntry
        {
            Handle = handle,
            LastUsedTime = Time.unscaledTime,
        };

        // When an earlier request for the same id finished loading first, its handle is released
        // before its entry is replaced.
        if (_entries.TryGetValue(clipId, out CacheEntry loadedEntry))
        {
            ReleaseHandle(loadedEntry);
        }

        _entries[clipId] = newEntry;
        // Eviction runs after insertion, so the count exceeds capacity by one only until this
        // call.
        EvictIfNeeded();

        onLoaded?.Invoke(handle.Result);
    }

    public bool TryGetLoadedClip(int clipId, out AudioClip clip)
    {
        clip = null;
        if (!_entries.TryGetValue(clipId, out CacheEntry entry))
        {
            return false;
        }

        if (!entry.Handle.IsValid()
            || entry.Handle.Status != AsyncOperationStatus.Succeeded
            || entry.Handle.Result == null)
        {
            return false;
        }

        entry.LastUsedTime = Time.unscaledTime;
        clip = entry.Handle.Result;
        return true;
    }

    /// <summary>
    /// Pins can be set for ids that are not cached yet. They last until removed here or by
    /// ReleaseAll.
    /// </summary>
    public void SetPinned(int clipId, bool pinned)
    {
        if (pinned)
        {
            _pinnedClipIds.Add(clipId);
            return;
        }

        _pinnedClipIds.Remove(clipId);
    }

    public void ReleaseAll()
    {
        foreach (KeyValuePair<int, CacheEntry> pair in _entries)
        {
            ReleaseHandle(pair.Value);
        }

        _entries.Clear();
        _pinnedClipIds.Clear();
    }

    /// <summary>
    /// Example with capacity 2: A was used at t=1 and B at t=5, then C is inserted at t=9. The
    /// count of 3 exceeds 2, so A is evicted, or B if A is pinned. If every entry is pinned, no id
    /// is chosen and the cache stays over capacity.
    /// </summary>
    private void EvictIfNeeded()
    {
        while (_entries.Count > _capacity)
        {
            int evictClipId = -1;
            float oldestUsedTime = float.MaxValue;

            foreach (KeyValuePair<int, CacheEntry> pair in _entries)
            {
                if (_pinnedClipIds.Contains(pair.Key))
                {
                    continue;
                }

                if (pair.Value.LastUsedTime < oldestUsedTime)
                {
                    oldestUsedTime = pair.Value.LastUsedTime;
                    evictClipId = pair.Key;
                }
            }

            if (evictClipId < 0)
            {
                break;
            }

            ReleaseEntry(evictClipId, _entries[evictClipId]);
            _entries.Remove(evictClipId);
        }
    }

    private void ReleaseEntry(int clipId, CacheEntry entry)
    {
        ReleaseHandle(entry);
        _entries.Remove(clipId);
    }

    private static void ReleaseHandle(CacheEntry entry)
    {
        if (entry == null || !entry.Handle.IsValid())
        {
            return;
        }

        Addressables.Release(entry.Handle);
    }

    private sealed class CacheEntry
    {
        public AsyncOperationHandle<AudioClip> Handle;
        public float LastUsedTime;
    }
}
