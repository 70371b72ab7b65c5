namespace IdleRocket
{
	/// <summary>
	/// One part of a named flight animation, found and played by RocketAnimationSetter. StopAnim
	/// leaves the targets at their final values.
	/// </summary>
	public interface PlayableAnim
	{
		void PlayAnim(RocketAnimationSetter anim, float startTime);
		void StopAnim();
	}
}
