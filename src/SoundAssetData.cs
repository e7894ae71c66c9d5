/*
 * Maps music and sound-effect enum ids to Addressables GUID strings through a catalog asset
 * created from the Audio menu. The serialized entry lists are turned into two id-to-GUID
 * dictionaries when the asset is enabled, or on the first lookup if the dictionaries are not built
 * yet. GetMusicGuid and GetSfxGuid check the id range and log an error for anything unknown. In
 * that case they return an empty string, which the loaders treat as nothing to load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MusicClipEntry
{
    public MusicList clipId;
    public string guid = string.Empty;
}

[Serializable]
public class SfxClipEntry
{
    public SFXList clipId;
    public string guid = string.Empty;
}

[CreateAssetMenu(fileName = "AudioClipCatalog", menuName = "Audio/Audio Clip Catalog")]
public class AudioClipCatalog : ScriptableObject
{
    [SerializeField]
    private List<MusicClipEntry> musicClips = new List<MusicClipEntry>();

    [SerializeField]
    private List<SfxClipEntry> sfxClips = new List<SfxClipEntry>();

    private Dictionary<int, string> _musicGuidMap;
    private Dictionary<int, string> _sfxGuidMap;

    private void OnEnable()
    {
        RebuildLookup();
    }

    /// <summary>
    /// Valid ids run from 0 up to but not including CLIP_MAX. Both -1 and CLIP_MAX itself are
    /// rejected before the map is read.
    /// </summary>
    public string GetMusicGuid(int clipId)
    {
        if (clipId < 0 || clipId >= (int)MusicList.CLIP_MAX)
        {
            Debug.LogError($"MusicClipID is out of range: {clipId}");
            return string.Empty;
        }

        EnsureLookup();

        if (!_musicGuidMap.TryGetValue(clipId, out string guid) || string.IsNullOrEmpty(guid))
        {
            Debug.LogError($"AudioClipCatalog: BGM GUID not registered (id={clipId}).");
            return string.Empty;
        }

        return guid;
    }

    public string GetSfxGuid(int clipId)
    {
        if (clipId < 0 || clipId >= (int)SFXList.CLIP_MAX)
        {
            Debug.LogError($"SFXClipID is out of range: {clipId}");
            return string.Empty;
        }

        EnsureLookup();

        if (!_sfxGuidMap.TryGetValue(clipId, out string guid) || string.IsNullOrEmpty(guid))
        {
            Debug.LogError($"AudioClipCatalog: SE GUID not registered (id={clipId}).");
            return string.Empty;
        }

        return guid;
    }

    /// <summary>
    /// After the maps exist, list edits are not picked up until OnEnable rebuilds them.
    /// </summary>
    private void EnsureLookup()
    {
        if (_musicGuidMap == null || _sfxGuidMap == null)
        {
            RebuildLookup();
        }
    }

    /// <summary>
    /// Null entries, empty GUIDs and the CLIP_MAX sentinel are skipped. When two entries share an
    /// id, the later one in the list wins.
    /// </summary>
    private void RebuildLookup()
    {
        _musicGuidMap = new Dictionary<int, string>(musicClips != null ? musicClips.Count : 0);
        _sfxGuidMap = new Dictionary<int, string>(sfxClips != null ? sfxClips.Count : 0);

        if (musicClips != null)
        {
            for (int i = 0; i < musicClips.Count; i++)
            {
                MusicClipEntry entry = musicClips[i];
                if (entry == null || string.IsNullOrEmpty(entry.guid) || entry.clipId == MusicList.CLIP_MAX)
                {
                    continue;
                }

                _musicGuidMap[(int)entry.clipId] = entry.guid;
            }
        }

        if (sfxClips != null)
        {
            for (int i = 0; i < sfxClips.Count; i++)
            {
                SfxClipEntry entry = sfxClips[i];
                if (entry == null || string.IsNullOrEmpty(entry.guid) || entry.clipId == SFXList.CLIP_MAX)
                {
                    continue;
                }

                _sfxGuidMap[(int)entry.clipId] = entry.guid;
            }
        }
    }
}
