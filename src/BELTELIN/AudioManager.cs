/*
 * Plays audio from one lazily created object that survives scene loads. Short effects share one
 * AudioSource through PlayOneShot, and the background track has its own source. Every other music
 * gets a fresh AudioSource, kept under a new GUID string that the caller can later use to stop it.
 * Clips named by path are loaded from Resources; a missing one logs a warning and the call plays
 * nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// One playing music: the id handed back to the caller, the Resources path it came from (null
    /// when started from a clip), and its own source.
    /// </summary>
    class Music
    {
        public string guid;
        public string path;
        public AudioSource source;
        public bool autoDestory;
    }

    static AudioManager m_Instance;
    public static AudioManager Instance
    {
        get
        {
            if (m_Instance == null)
            {
                GameObject go = new GameObject("AudioManager");
                DontDestroyOnLoad(go);
                m_Instance = go.AddComponent<AudioManager>();
            }
            return m_Instance;
        }
    }

    List<Music> m_musics = new List<Music>();
    AudioSource m_soundSource;
    AudioSource m_bgSource;
    /// <summary>
    /// Kept separately so that PlayBgMusic can apply it to a source created later.
    /// </summary>
    float m_bgMusicVolume = 1f;

    public float bgMusicVolume
    {
        get { return m_bgMusicVolume; }
        set
        {
            m_bgMusicVolume = value;
            // The background source exists only after the first PlayBgMusic. Until then, only the
            // stored value changes.
            if (m_bgSource)
            {
                m_bgSource.volume = value;
            }
        }
    }

    AudioClip LoadClip(string path)
    {
        AudioClip clip = Resources.Load<AudioClip>(path);
        if (clip == null)
        {
            Debug.LogWarning("[AudioManager] clip not found: " + path);
        }
        return clip;
    }

    public void PlaySoundEffect(string path, float volume = 1f, float delay = 0f)
    {
        AudioClip clip = LoadClip(path);
        if (clip == null)
        {
            return;
        }
        if (delay > 0f)
        {
            // The clip is loaded before the wait, so a missing path is reported at once.
            StartCoroutine(PlaySoundEffectDelay(clip, volume, delay));
        }
        else
        {
            PlayOneShot(clip, volume);
        }
    }

    public void PlaySoundEffect(AudioClip clip)
    {
        PlayOneShot(clip, 1f);
    }

    void PlayOneShot(AudioClip clip, float volume)
    {
        // Created on first use. PlayOneShot lets overlapping effects mix on this single source.
        if (!m_soundSource)
        {
            m_soundSource = gameObject.AddComponent<AudioSource>();
            m_soundSource.playOnAwake = false;
        }
        m_soundSource.PlayOneShot(clip, volume);
    }

    IEnumerator PlaySoundEffectDelay(AudioClip clip, float volume, float delay)
    {
        yield return new WaitForSeconds(delay);
        PlayOneShot(clip, volume);
    }

    public string PlayMusic(string path, float volume = 1f, bool loop = false, bool autoDestory = true)
    {
        AudioClip clip = LoadClip(path);
        if (clip == null)
        {
            // A null id means nothing was started.
            return null;
        }
        return StartMusic(clip, path, volume, loop, autoDestory);
    }

    public string PlayMusic(AudioClip clip, float volume, bool loop, bool autoDestory)
    {
        return StartMusic(clip, null, volume, loop, autoDestory);
    }

    string StartMusic(AudioClip clip, string path, float volume, bool loop, bool autoDestory)
    {
        Music music = new Music();
        // The GUID string is the handle callers keep. Giving each music its own source lets
        // several play and stop independently.
        music.guid = Guid.NewGuid().ToString();
        // The path stays null for clips, so StopMusicByPath(null) stops every music started from a
        // clip.
        music.path = path;
        music.autoDestory = autoDestory;
        music.source = gameObject.AddComponent<AudioSource>();
        music.source.playOnAwake = false;
        music.source.clip = clip;
        music.source.volume = volume;
        music.source.loop = loop;
        music.source.Play();
        m_musics.Add(music);
        return music.guid;
    }

    public void StopMusicByPath(string path)
    {
        // Walks backwards so that RemoveAt does not shift entries not yet visited. Every match is
        // stopped, not only the first.
        for (int i = m_musics.Count - 1; i >= 0; i--)
        {
            if (m_musics[i].path == path)
            {
                RemoveMusic(i);
            }
        }
    }

    public void StopMusicByGUID(string guid)
    {
        for (int i = m_musics.Count - 1; i >= 0; i--)
        {
            if (m_musics[i].guid == guid)
            {
                RemoveMusic(i);
            }
        }
    }

    void RemoveMusic(int index)
    {
        AudioSource source = m_musics[index].source;
        m_musics.RemoveAt(index);
        // Unity's bool test skips a source that was already destroyed elsewhere.
        if (source)
        {
            source.Stop();
            Destroy(source);
        }
    }

    public void PlayBgMusic(AudioClip clip, bool loop)
    {
        if (!m_bgSource)
        {
            m_bgSource = gameObject.AddComponent<AudioSource>();
            m_bgSource.playOnAwake = false;
        }
        // Asking again for the clip that is already playing neither restarts it nor changes its
        // loop flag.
        if (m_bgSource.clip == clip && m_bgSource.isPlaying)
        {
            return;
        }
        m_bgSource.clip = clip;
        m_bgSource.loop = loop;
        m_bgSource.volume = m_bgMusicVolume;
        m_bgSource.Play();
    }

    void Update()
    {
        for (int i = m_musics.Count - 1; i >= 0; i--)
        {
            Music music = m_musics[i];
            // Looping musics, and those started with autoDestory false, stay until they are
            // stopped by GUID or path.
            if (music.autoDestory && !music.source.loop && !music.source.isPlaying)
            {
                RemoveMusic(i);
            }
        }
    }
}
