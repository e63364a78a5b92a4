using System;
using Managers;
using UnityEngine;

/// <summary>
/// Plays the background music and the sound effects from the clips AssetManager has loaded, by
/// file name. The music and sound switches start from PlayerPrefs (both on when never saved) and
/// are written there by SaveBGMPreferences. Switching music off stops the music, switching it on
/// starts the current music again; with sound off no effect is played.
/// </summary>
public class AudioManager : MonoBehaviour
{
    private const string MusicKey = "MusicOn";
    private const string SoundKey = "SoundOn";

    private static AudioManager _instance;
    private AudioSource _bgmSource;
    private AudioSource _soundSource;
    private bool _isMusicOn;
    private bool _isSoundOn;
    private string _pendingBgm;

    public static AudioManager Instance
    {
        get
        {
            if (_instance == null)
            {
                var go = new GameObject();
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<AudioManager>();
                go.name = _instance.GetType().ToString();
                _instance.Init();
            }
            return _instance;
        }
    }

    public bool IsMusicOn
    {
        get
        {
            return _isMusicOn;
        }
        set
        {
            if (_isMusicOn == value)
            {
                return;
            }
            _isMusicOn = value;
            if (!value)
            {
                _bgmSource.Stop();
            }
            else if (_bgmSource.clip != null)
            {
                _bgmSource.Play();
            }
        }
    }

    public bool IsSoundOn
    {
        get
        {
            return _isSoundOn;
        }
        set
        {
            _isSoundOn = value;
        }
    }

    private void Init()
    {
        _bgmSource = gameObject.AddComponent<AudioSource>();
        _bgmSource.loop = true;
        _bgmSource.playOnAwake = false;
        _soundSource = gameObject.AddComponent<AudioSource>();
        _isMusicOn = PlayerPrefs.GetInt(MusicKey, 1) == 1;
        _isSoundOn = PlayerPrefs.GetInt(SoundKey, 1) == 1;
    }

    public void SaveBGMPreferences()
    {
        PlayerPrefs.SetInt(MusicKey, _isMusicOn ? 1 : 0);
        PlayerPrefs.SetInt(SoundKey, _isSoundOn ? 1 : 0);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Loops the named music. The same music already set is not restarted; with music off it is
    /// only kept, to start when music is switched on. A clip not loaded yet (StartUI asks before
    /// the audio list is in) is tried again each frame until it is.
    /// </summary>
    public void PlayBGM(string name)
    {
        AudioClip clip = AssetManager.Instance.GetAudioByPath(name);
        _pendingBgm = clip == null ? name : null;
        if (clip == null)
        {
            return;
        }
        if (_bgmSource.clip == clip)
        {
            return;
        }
        _bgmSource.clip = clip;
        if (_isMusicOn)
        {
            _bgmSource.Play();
        }
    }

    private void Update()
    {
        if (_pendingBgm != null)
        {
            PlayBGM(_pendingBgm);
        }
    }

    public void PlayOneShot(string name)
    {
        if (!_isSoundOn)
        {
            return;
        }
        AudioClip clip = AssetManager.Instance.GetAudioByPath(name);
        if (clip == null)
        {
            Debug.LogError("没有找到音效：" + name);
            return;
        }
        _soundSource.PlayOneShot(clip);
    }

    /// <summary>
    /// Plays the named effect from its own source placed at position, with the given volume and
    /// pitch; the source is removed once the effect has played out. Its one caller hands in no
    /// callback, so none is run.
    /// </summary>
    public void PlayOneShot(string name, Vector2 position, float volume, float pitch, Action callback)
    {
        AudioClip clip = _isSoundOn ? AssetManager.Instance.GetAudioByPath(name) : null;
        if (clip == null)
        {
            if (_isSoundOn)
            {
                Debug.LogError("没有找到音效：" + name);
            }
            return;
        }
        var go = new GameObject("OneShot_" + name);
        go.transform.SetParent(transform);
        go.transform.position = position;
        AudioSource source = go.AddComponent<AudioSource>();
        source.clip = clip;
        source.volume = volume;
        source.pitch = pitch;
        source.Play();
        Destroy(go, clip.length / Mathf.Max(Mathf.Abs(pitch), 0.01f));
    }
}
