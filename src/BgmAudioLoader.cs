/*
 * Keeps at most two Addressables background-music clips loaded: a primary slot for the track being
 * played and a pending slot for a track prepared for a crossfade. LoadForPlayback reuses or
 * promotes whichever slot already holds the requested id, and otherwise frees both slots and loads
 * into primary. Preload and LoadForCrossfade fill only the pending slot. CompleteCrossfade then
 * moves the pending handle into primary and releases the old one. Every slot change releases the
 * handle it drops, and ReleaseAll frees both.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public sealed class BgmAudioLoader
{
    /// <summary>
    /// Each slot pairs a handle with its clip id. An id of -1 with a default handle marks the slot
    /// as empty.
    /// </summary>
    private AsyncOperationHandle<AudioClip> _primaryHandle;
    private AsyncOperationHandle<AudioClip> _pendingCrossfadeHandle;
    private int _primaryClipId = -1;
    private int _pendingCrossfadeClipId = -1;

    /// <summary>
    /// Checks primary first, then pending. An empty slot never matches: clipId -1 equals the empty
    /// marker, but the default handle fails IsValid, so the result is false.
    /// </summary>
    public bool TryGetCached(int clipId, out AudioClip clip)
    {
        clip = null;

        if (clipId == _primaryClipId && TryGetHandleResult(_primaryHandle, out clip))
        {
            return true;
        }

        if (clipId == _pendingCrossfadeClipId && TryGetHandleResult(_pendingCrossfadeHandle, out clip))
        {
            return true;
        }

        return false;
    }

    public IEnumerator LoadForPlayback(int clipId, AudioClipCatalog catalog, Action<AudioClip> onLoaded)
    {
        // The id is already primary, so any prepared crossfade track is dropped because playback
        // no longer needs it.
        if (clipId == _primaryClipId && TryGetHandleResult(_primaryHandle, out AudioClip existingPrimary))
        {
            ReleasePendingCrossfade();
            onLoaded?.Invoke(existingPrimary);
            yield break;
        }

        if (clipId == _pendingCrossfadeClipId && TryGetHandleResult(_pendingCrossfadeHandle, out AudioClip pendingClip))
        {
            // Primary must be released before the move, because releasing it afterwards would free
            // the handle that was just promoted.
            ReleasePrimary();
            _primaryHandle = _pendingCrossfadeHandle;
            _primaryClipId = _pendingCrossfadeClipId;
            _pendingCrossfadeHandle = default;
            _pendingCrossfadeClipId = -1;
            onLoaded?.Invoke(pendingClip);
            yield break;
        }

        // Neither slot holds the id, so both are freed before loading and only one clip stays
        // resident.
        ReleasePendingCrossfade();
        ReleasePrimary();

        yield return LoadIntoPrimary(clipId, catalog, onLoaded);
    }

    public IEnumerator Preload(int clipId, AudioClipCatalog catalog)
    {
        if (TryGetCached(clipId, out AudioClip _))
        {
            yield break;
        }

        yield return LoadForCrossfade(clipId, catalog, _ => { });
    }

    /// <summary>
    /// A hit in either slot returns that clip and leaves both slots unchanged. CompleteCrossfade
    /// for that id then acts only if the pending slot holds it.
    /// </summary>
    public IEnumerator LoadForCrossfade(int clipId, AudioClipCatalog catalog, Action<AudioClip> onLoaded)
    {
        if (TryGetCached(clipId, out AudioClip cachedClip))
        {
            onLoaded?.Invoke(cachedClip);
            yield break;
        }

        ReleasePendingCrossfade();

        string guid = catalog.GetMusicGuid(clipId);
        if (string.IsNullOrEmpty(guid))
        {
            onLoaded?.Invoke(null);
            yield break;
        }

        _pendingCrossfadeHandle = Addressables.LoadAssetAsync<AudioClip>(guid);
        yield return _pendingCrossfadeHandle;

        if (_pendingCrossfadeHandle.Status != AsyncOperationStatus.Succeeded)
        {
            Debug.LogError($"Failed to load BGM for crossfade (id={clipId}, guid={guid}).");
            ReleasePendingCrossfade();
            onLoaded?.Invoke(null);
            yield break;
        }

        // The id is recorded only after a successful load, so during loading TryGetCached sees the
        // pending slot as empty.
        _pendingCrossfadeClipId = clipId;
        onLoaded?.Invoke(_pendingCrossfadeHandle.Result);
    }

    /// <summary>
    /// Ignored unless newClipId matches the pending id, so a stale completion cannot replace
    /// primary.
    /// </summary>
    public void CompleteCrossfade(int newClipId)
    {
        if (newClipId != _pendingCrossfadeClipId)
        {
            return;
        }

        ReleasePrimary();
        _primaryHandle = _pendingCrossfadeHandle;
        _primaryClipId = _pendingCrossfadeClipId;
        _pendingCrossfadeHandle = default;
        _pendingCrossfadeClipId = -1;
    }

    public void ReleaseAll()
    {
        ReleasePendingCrossfade();
        ReleasePrimary();
    }

    private IEnumerator LoadIntoPrimary(int clipId, AudioClipCatalog catalog, Action<AudioClip> onLoaded)
    {
        string guid = catalog.GetMusicGuid(clipId);
        if (string.IsNullOrEmpty(guid))
        {
            onLoaded?.Invoke(null);
            yield break;
        }

        _primaryHandle = Addressables.LoadAssetAsync<AudioClip>(guid);
        yield return _primaryHandle;

        if (_primaryHandle.Status != AsyncOperationStatus.Succeeded)
        {
            Debug.LogError($"Failed to load BGM (id={clipId}, guid={guid}).");
            ReleasePrimary();
            onLoaded?.Invoke(null);
            yield break;
        }

        _primaryClipId = clipId;
        onLoaded?.Invoke(_primaryHandle.Result);
    }

    /// <summary>
    /// A default handle fails IsValid, and a load that succeeded with a null Result still counts as
    /// a miss.
    /// </summary>
    private static bool TryGetHandleResult(AsyncOperationHandle<AudioClip> handle, out AudioClip clip)
    {
        clip = null;
        if (!handle.IsValid() || handle.Status != AsyncOperationStatus.Succeeded)
        {
            return false;
        }

        clip = handle.Result;
        return clip != null;
    }

    private void ReleasePrimary()
    {
        if (_primaryHandle.IsValid())
        {
            Addressables.Release(_primaryHandle);
        }

        _primaryHandle = default;
        _primaryClipId = -1;
    }

    private void ReleasePendingCrossfade()
    {
        if (_pendingCrossfadeHandle.IsValid())
        {
            Addressables.Release(_pendingCrossfadeHandle);
        }

        _pendingCrossfadeHandle = default;
        _pendingCrossfadeClipId = -1;
    }
}
