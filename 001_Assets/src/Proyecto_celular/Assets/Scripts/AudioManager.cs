/*
 * Plays one-shot and looping sounds for the game object it sits on, taking clips, pitch and mixer
 * groups from the scene's Soundbank, which it finds by the "_Soundbank" object on first use and
 * then caches. One-shots go through a growing pool of AudioSources that reuses any idle one, while
 * loops share a single looping source that Start adopts if the object already has one. Update runs
 * three countdowns on GameManager.delta: a lock that blocks the listed sounds for a while after
 * they play, a guard that stops some loops once LoopSound stops being called, and a window that
 * caps back-to-back plays of one name. Fades run as coroutines, and stopping finds sources by the
 * clip name each play writes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    public static float pause_fade_speed = 20f;

    /// <summary>
    /// Default bank for this object. NONE turns PlaySound and LoopSound into no-ops, and a forced
    /// category whose numeric value is not 0 overrides this one.
    /// </summary>
    public Soundbank.Category category;

    /// <summary>
    /// Banks whose sounds get the partly 3D setup in PlaySound and LoopSound: blend 0.4, no
    /// doppler, linear falloff from 20 to 500 units.
    /// </summary>
    List<int>       categories_with_effects = new List<int> { 0, 1, 60, 70,
                                                        79, 80, 85, 90, 94, 95,
                                                        200, 201, 202, 203, 204,
                                                        250, 251, 252, 253, 254,
                                                        300, 301, 302, 303, 304, 305, 306, 307, 308, 309, 310, 311, 312, 313,
                                                        400, 401, 402, 403, 404, 405, 406, 407, 408, 409, 410, 411,
                                                        500, 501, 502, 503, 504, 505,
                                                        550, 575,
                                                        590, 595, 600, 601, 602, 603, 604, 605, 610, 616, 628, 629,
                                                        640, //HUD_IT_DOCTOR,
                                                        650, 651, 652, 660, 690 };

    /// <summary>
    /// Banks that keep a mixer group already set on the source. When they are not in the effects
    /// list, they also keep whatever spatial blend the source already had.
    /// </summary>
    List<int>       categories_with_exceptions = new List<int> { 630, //CUTSCENE,
                                                        688, //ENDING,
                                                        689, //ENDING2,
                                                        670 //ENDING_HUD
                                                        };

    /// <summary>
    /// Names that, once played, block themselves for 2 seconds plus the clip length. The block is
    /// one shared timer, so playing any of them blocks all three.
    /// </summary>
    List<string>     sounds_with_lock = new List<string>
                    {
                        Soundbank.vx_seek_sound,
                        Soundbank.vx_charge_sound,
                        Soundbank.vx_hurt_sound,
                    };

    /// <summary>
    /// Banks whose loops keep playing only while LoopSound is called again within 0.3 s; see
    /// Update.
    /// </summary>
    List<int> categories_with_loop_securities = new List<int> { 550, 575 };

    List<string> sounds_with_random_pitch = new List<string> { Soundbank.vx_seek_sound,
                                                            Soundbank.vx_charge_sound,
                                                            Soundbank.vx_hurt_sound,
                                                            Soundbank.leech_bite_sound };
    /// <summary>
    /// Range of the random pitch offset, from x to y, added for names in sounds_with_random_pitch.
    /// </summary>
    Vector2 random_add_pitch = new Vector2(-0.1f, 0.1f);

    List<AudioSource> audio_sources = new List<AudioSource>();
    AudioSource     source;
    AudioSource     source_loop;

    Soundbank       soundbank;
    /// <summary>
    /// Hash of the last clip played by either path. It is handed back to Soundbank.GetSound on the
    /// next request.
    /// </summary>
    int             last_clip;

    string last_sound_name = string.Empty;
    /// <summary>
    /// Count of repeats of last_sound_name in the current 0.1 s window. PlaySound refuses to play
    /// once it reaches 3.
    /// </summary>
    int last_sound_played;

    float last_sound_lock_timer = 0;
    float lock_duration = 0;
    float loop_duration = 0;

    Coroutine loop_coroutine;

    /// <summary>
    /// An AudioSource already on the object becomes the loop source if it is set to loop. Otherwise
    /// it becomes the first pooled one-shot source.
    /// </summary>
    void Start()
    {
        AudioSource source = this.gameObject.GetComponent<AudioSource>();
        if (source != null)
        {
            if (source.loop)
                source_loop = source;
            else
                audio_sources.Add(this.gameObject.GetComponent<AudioSource>());
        }
    }

    void Update()
    {
        // All three countdowns use GameManager.delta, not Unity's Time.deltaTime.
        if (lock_duration > 0)
            lock_duration -= GameManager.delta;

        

        // Loop guard: LoopSound resets this to 0.3 for guarded banks. A loop requested every frame
        // therefore keeps playing, and about 0.3 s after the last request the loop source is
        // stopped and its clip cleared.
        if (loop_duration > 0)
        {
            loop_duration -= GameManager.delta;
            if (loop_duration <=0 && source_loop != null)
            {
                source_loop.Stop();
                source_loop.clip = null;
            }
        }

        // When the repeat window closes, the counter clears but the name is kept, so the next call
        // with the same name counts from 1 again.
        if (last_sound_lock_timer > 0)
        {
            last_sound_lock_timer -= GameManager.delta;
            if (last_sound_lock_timer <= 0)
                last_sound_played = 0;
        }
    }

    /// <summary>
    /// Returns the source that started playing, or null when a guard blocks the call or no clip is
    /// found. FadeInSound relies on that null to skip its fade.
    /// </summary>
    public AudioSource PlaySound(string type, Soundbank.Category forced_category = Soundbank.Category.CHARACTER,
                                        Character.Name char_name = Character.Name.NONE, bool hit_group = false,
                                        bool ignore_pause = false)
    {
        // These guards return before any state changes: a scene transition, a NONE category, or no
        // Soundbank in the scene. The lookup is retried on each call until it succeeds.
        if (GameManager.scene_transition)
            return null;

        if (category == Soundbank.Category.NONE)
            return null;

        if (soundbank == null)
        {
            GameObject SoundbankGo = GameObject.Find("_Soundbank");
            if (SoundbankGo == null)
                return null;

            soundbank = SoundbankGo.GetComponent<Soundbank>();
        }

        if (soundbank == null)
            return null;

        if (sounds_with_lock.Contains(type) && lock_duration > 0)
            return null;

        // Repeat cap: the first call of a name records it. Each later call with the same name,
        // while time is running, refreshes a 0.1 s window and bumps the counter. Trace: calls 2
        // and 3 play with counts 1 and 2. Call 4 reaches 3 and returns null. Later calls stay
        // blocked, and keep refreshing the window, until 0.1 s passes with no repeat. At timeScale
        // 0 repeats are neither counted nor blocked.
        if (last_sound_name == type && Time.timeScale > 0)
        {
            last_sound_lock_timer = 0.1f;

            if (++last_sound_played >= 3)
                return null;
        }
        else
            last_sound_name = type;

        Soundbank.Category Bank = ((int)forced_category != 0) ? forced_category : category;

        AudioClip clip = soundbank.GetSound(Bank, type, last_clip);

        source = null;

        AudioMixerGroup AudioMixerGroup = null;

        if (clip != null)
        {
            

            // The lock is set only when a clip was found, so a missing clip does not block later
            // tries.
            if (sounds_with_lock.Contains(type))
                lock_duration = 2f + clip.length;

            // Reuse the first idle pooled source. If all are busy, add a new AudioSource to this
            // object and pool it. The pool grows to the largest number of overlapping sounds and
            // is never trimmed.
            foreach (AudioSource AudioS in audio_sources)
            {
                if (AudioS != null && !AudioS.isPlaying)
                {
                    source = AudioS;
                    break;
                }
            }

            if (source == null)
            {
                source = this.gameObject.AddComponent<AudioSource>();
                audio_sources.Add(source);
            }

            source.clip = clip;
            last_clip = clip.GetHashCode();
            source.pitch = soundbank.GetPitch(Bank) + soundbank.GetRandomPitch(Bank, type);

            // The mixer group is reassigned on every play, except for exception banks whose source
            // already has a group.
            if (source.outputAudioMixerGroup == null || !categories_with_exceptions.Contains((int)Bank))
                source.outputAudioMixerGroup = AudioMixerGroup = soundbank.GetMixerGroup(type, Bank, char_name, hit_group);

            // Effect banks get partial 3D with a fixed linear falloff, except for fatality sounds.
            // Exception banks outside that list keep the source's previous spatial blend, and
            // every other bank plays fully 2D.
            if (categories_with_effects.Contains((int)Bank) && !IsFatalitySound(type))
            {
                source.spatialBlend = 0.4f;

                source.dopplerLevel = 0;
                source.minDistance = 20;
                source.maxDistance = 500;
                source.rolloffMode = AudioRolloffMode.Linear;
            }
            else if (!categories_with_exceptions.Contains((int)Bank))
                source.spatialBlend = 0;

            // Playback pitch starts from 1 here. Only names in sounds_with_random_pitch get a
            // random offset added.
            source.pitch = 1f;

            if (sounds_with_random_pitch.Contains(type))
                source.pitch += Random.Range(random_add_pitch.x, random_add_pitch.y);

            if (ignore_pause)
                source.ignoreListenerPause = true;

            // The clip returned by the soundbank is renamed to the requested type. StopSound,
            // FadeOutSound and LoopSound's duplicate check all find sounds by this name.
            source.clip.name = type;
            source.volume = 1f;
            source.Play();

            
        }

        return source;
    }

    /// <summary>
    /// Starts the sound on the single loop source. Returns true only when a new clip began, and
    /// false when a guard fails, no clip is found, or the same name is already looping.
    /// </summary>
    public bool LoopSound(string type, Soundbank.Category forced_category = Soundbank.Category.CHARACTER,
                                    Character.Name char_name = Character.Name.NONE, bool hit_group = false)
    {
        if (GameManager.scene_transition)
            return false;

        if (category == Soundbank.Category.NONE)
            return false;

        if (soundbank == null)
        {
            GameObject SoundbankGo = GameObject.Find("_Soundbank");
            if (SoundbankGo == null)
                return false;

            soundbank = SoundbankGo.GetComponent<Soundbank>();
        }

        if (soundbank == null)
            return false;

        Soundbank.Category Bank = ((int)forced_category != 0) ? forced_category : category;

        // This refresh happens before the duplicate check, so repeated calls for a loop that is
        // already playing keep it alive.
        if (categories_with_loop_securities.Contains((int)Bank))
            loop_duration = 0.3f;

        if (source_loop != null && source_loop.loop && source_loop.clip != null && source_loop.clip.name == type)
            return false;

        AudioClip clip = soundbank.GetSound(Bank, type, last_clip);

        AudioMixerGroup AudioMixerGroup = null;

        if (clip != null)
        {
            // The loop source is created on first need and reused for every loop, so starting a
            // different loop replaces the current one.
            if (source_loop == null)
                source_loop = this.gameObject.AddComponent<AudioSource>();

            source_loop.loop = true;

            source_loop.clip = clip;
            last_clip = clip.GetHashCode();
            source_loop.pitch = soundbank.GetPitch(Bank) + soundbank.GetRandomPitch(Bank, type);

            if (source_loop.outputAudioMixerGroup == null || !categories_with_exceptions.Contains((int)Bank))
                source_loop.outputAudioMixerGroup = AudioMixerGroup = soundbank.GetMixerGroup(type, Bank, char_name, hit_group);

            if (categories_with_effects.Contains((int)Bank) && !IsFatalitySound(type))
            {
                source_loop.spatialBlend = 0.4f;

                source_loop.dopplerLevel = 0;
                source_loop.minDistance = 20;
                source_loop.maxDistance = 500;
                source_loop.rolloffMode = AudioRolloffMode.Linear;
            }
            else if (!categories_with_exceptions.Contains((int)Bank))
                source_loop.spatialBlend = 0;

            source_loop.clip.name = type;
            source_loop.volume = 1f;
            source_loop.Play();

            return true;
        }
        return false;
    }

    public void FadeInSound (string sound,
                                float duration,
                                Soundbank.Category forced_category = Soundbank.Category.CHARACTER,
                                Character.Name char_name = Character.Name.NONE, bool hit_group = false)
    {
        // PlaySound may return null, in which case the coroutine exits at once.
        StartCoroutine(StartFadeInSound(PlaySound(sound, forced_category, char_name, hit_group, false), duration));
    }

    /// <summary>
    /// Raises volume from 0 to 1 over about duration seconds of GameManager.delta, stepping after
    /// each frame ends. For example, a duration of 0.5 with a delta of 0.02 reaches full volume
    /// after 25 frames.
    /// </summary>
    IEnumerator StartFadeInSound(AudioSource audio_source, float duration)
    {
        if (audio_source == null)
            yield break;

        audio_source.volume = 0f;
        float t = 0f;

        while (t < 1f)
        {
            yield return new WaitForEndOfFrame();
            t += GameManager.delta * (1f / duration);
            if (t > 1f)
                t = 1f;
            audio_source.volume = Mathf.Lerp(0f, 1f, t);
        }
        audio_source.volume = 1f;
    }

    public bool FadeOutLoop(string sound, float duration)
    {
        // This works only while a fade from FadeInLoop, or an earlier FadeOutLoop, is tracked in
        // loop_coroutine. That fade is cancelled and replaced by a fade-out of the loop source.
        if (source_loop == null || loop_coroutine == null)
            return false;

        StopCoroutine(loop_coroutine);
        loop_coroutine = StartCoroutine(StartFadeOutSound(source_loop, duration));
        return true;
    }

    public void FadeOutSound(string sound,
                                float duration, Soundbank.Category forced_category = Soundbank.Category.CHARACTER,
                                Character.Name char_name = Character.Name.NONE, bool hit_group = false)
    {
        // If several pooled sources play the same name, the last one in the pool wins. If none
        // match, null is passed and the coroutine ends immediately.
        AudioSource playing_source = null;
        foreach (AudioSource audio_source in audio_sources)
        {
            if (audio_source != null && audio_source.isPlaying && audio_source.clip != null && audio_source.clip.name == sound)
                playing_source = audio_source;
        }
        StartCoroutine(StartFadeOutSound(playing_source, duration));
    }

    /// <summary>
    /// Drives volume toward 0 over about duration seconds. It then clears the clip and
    /// loop_coroutine, so FadeOutLoop returns false until FadeInLoop starts another fade.
    /// </summary>
    IEnumerator StartFadeOutSound(AudioSource audio_source, float duration)
    {
        if (audio_source == null)
            yield break;

        audio_source.volume = 0f;
        float t = 0f;

        while (t < 1f)
        {
            yield return new WaitForEndOfFrame();
            t += GameManager.delta * (1f / duration);
            if (t > 1f)
                t = 1f;
            audio_source.volume = Mathf.Lerp(1f, 0f, t);
        }
        audio_source.volume = 0f;
        audio_source.clip = null;
        loop_coroutine = null;
    }

    public void FadeInLoop(string sound, float duration, Soundbank.Category forced_category = Soundbank.Category.CHARACTER,
                                                    Character.Name char_name = Character.Name.NONE, bool hit_group = false)
    {
        // The fade starts only when LoopSound began a new clip. Any earlier loop fade is cancelled
        // first, so two coroutines never drive the same source.
        if(LoopSound(sound, forced_category, char_name, hit_group))
        {
            if (loop_coroutine != null)
                StopCoroutine(loop_coroutine);

            loop_coroutine = StartCoroutine(StartFadeInSound(source_loop, duration));
        }
    }

    /// <summary>
    /// Stops every pooled source whose clip carries this name, and the loop source if it matches,
    /// cancelling its fade. Returns true if at least one source was stopped.
    /// </summary>
    public bool StopSound(string sound)
    {
        bool stopped = false;
        foreach (AudioSource audio_source in audio_sources)
        {
            if (audio_source != null && audio_source.clip != null && audio_source.clip.name == sound)
            {
                audio_source.Stop();
                audio_source.clip = null;
                stopped = true;
            }
        }

        if (source_loop != null && source_loop.clip != null && source_loop.clip.name == sound)
        {
            if (loop_coroutine != null)
                StopCoroutine(loop_coroutine);

            source_loop.Stop();
            source_loop.clip = null;
            stopped = true;
        }

        return stopped;
    }

    public void StopAllSounds()
    {
        foreach (AudioSource audio_source in audio_sources)
        {
            if (audio_source != null)
            {
                audio_source.Stop();
                audio_source.clip = null;
            }
        }

        if (source_loop != null)
        {
            source_loop.Stop();
            source_loop.clip = null;
        }
    }

    /// <summary>
    /// True for the four fatality names. These sounds skip the partial 3D setup even in effect
    /// banks.
    /// </summary>
    private bool IsFatalitySound(string name)
    {
        if(name == Soundbank.fatality_sergei_sound
            ||name == Soundbank.fatality_ivan_sound
            ||name == Soundbank.fatality_natasha_sound
            ||name == Soundbank.fatality_boris_sound)
        {
            return true;
        }

        return false;
    }


}
