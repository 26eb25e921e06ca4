/*
 * Contract for a timed change that ProcessEffects applies to a playing track.
 */
namespace Slipways.General.Audio.Multitracks
{
	public interface ITrackEffect
	{
		void Setup(PlayingSound sound);
		void Apply(PlayingSound sound, float transitionValue);
	}
}
