/*
 * Plays a slice of a race's speech clip to voice one line of text, as a headless view hosted under
 * the audio service. Setup silences the utterance that is still playing, tracked in the static
 * s_playing, then picks an offset and a duration derived from the text. It then starts the sound
 * from that offset. Every frame, UpdateFade ramps volume and pitch in and out, and the view
 * discards itself when the sound ends or the duration has passed. Discarding stops the sound
 * immediately.
 */
using UnityEngine.Audio;
using Meve.Randomizing;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Audio;
using Slipways.General.Modding;
using Slipways.General.Modding.API;
using Slipways.Main.Empires.Races.Perks;
using Slipways.Main.Technologies;
using UnityEngine;
using UnityEngine.UI;
using Slipways.Toplevel.Persistent;

namespace Slipways.Main.Empires.Races.Views
{
  [UsesPrefab("Audio/HVUtterance")]
  public class HVUtterance : HeadlessView
  {
    public AudioMixerGroup mixingGroup;

    public float speakingSpeed = 160;
    public float speakingBonusLength = 0.4f;
    public float fadeIn = 0.1f;
    public float fadeOut = 0.2f;

    public override Transform DetermineHost() => Services.Get<AudioService>().transform;

    public float StartTime { get; private set; }
    public float Duration { get; private set; }
    public PlayingSound Sound { get; private set; }

    public static HVUtterance Spawn(ViewSystem views, Race race, string text)
    {
      var utt = views.SpawnHeadless<HVUtterance>();
      utt.Setup(race.Assets, text);
      return utt;
    }

    public static HVUtterance s_playing;

    public void Setup(SWRaceAssets assets, string text)
    {
      // Only one utterance speaks at a time; the new one cuts off the previous one if it is still
      // active.
      if(s_playing != null && s_playing.ViewState == ViewState.Active) {
        s_playing.Silence();
      }
      s_playing = this;

      var clip = assets.speech;

      // A race with no speech clip discards the view at once, although it has already become
      // s_playing.
      if(clip == null)
      {
        Discard();
        return;
      }

      (float offset, float duration) = OffsetAndLength(clip, text);
      StartTime = UnityEngine.Time.time;
      Duration = duration;
      var cue = SoundCue.Hardwired(new SoundEffectData
      {
        clip = clip,
        mixingGroup = mixingGroup,
        volume = 1
      });
      Sound = SoundRequest.For(cue).StartFrom(offset).Play();
      UpdateFade();
    }

    private (float, float length) OffsetAndLength(AudioClip clip, string text)
    {
      int symbols = 0;
      foreach (var c in text)
      {
        // Characters above 8192 count as two symbols; everything else counts as one.
        symbols += c > 2048 * 4 ? 2 : 1;
      }
      // Example: 80 single symbols at 160 per second, plus the 0.4 s bonus, give 0.9 s.
      var length = symbols / speakingSpeed + speakingBonusLength;
      // Gives a value in [0, 1) from the text's hash, so the same text picks the same slice of the
      // clip.
      var seed = Mathf.Abs(text.GetHashCode() / 10000f % 1);
      if (Input.GetKey(KeyCode.LeftShift))
      {
        // Holding left Shift draws a random offset instead.
        seed = Randomness.Float();
      }
      // The offset scales the spare clip time after the spoken length by the seed.
      return ((clip.length - length) * seed, length);
    }

    protected override Meve.Async.Pollable OnDiscard()
    {
      Sound?.StopImmediately();
      return null;
    }

    private void Update()
    {
      UpdateFade();
    }

    private void UpdateFade()
    {
      if (Sound == null)
      {
        return;
      }

      if(Sound.IsDone || Sound.Source == null)
      {
        Discard(); return;
      }

      var time = UnityEngine.Time.time - StartTime;
      var fadeInPortion = Mathf.InverseLerp(0, fadeIn, time);
      // Stays 1 until Duration minus fadeOut, then falls to 0 at Duration. Example: with Duration
      // 0.9 and fadeOut 0.2, a time of 0.8 gives 0.5.
      var fadeOutPortion = Mathf.InverseLerp(Duration, Duration - fadeOut, time);
      var volume = fadeInPortion * fadeOutPortion;
      Sound.SetFade(volume);
      // Pitch goes from 0.7 at silence to 1.0 at full volume, following the fades.
      Sound.Source.pitch = 0.7f + volume * 0.3f;
      if (fadeOutPortion <= 0)
      {
        Discard(); return;
      }
    }

    public void Silence()
    {
      if(ViewState == ViewState.Active) Discard();
    }
  }
}
