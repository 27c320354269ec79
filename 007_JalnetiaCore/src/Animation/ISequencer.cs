using System;

namespace Jalnetia.Core.Animation
{
	/// <summary>
	/// A sequencer's events, raised by the node and passed on by its remote object.
	/// </summary>
	public interface ISequencer
	{
		event EventHandler<AnimationFinishedArgs> AnimationFinished;

		event EventHandler<AnimationProgressEventArgs> AnimationProgress;
	}
}
