namespace Jalnetia.Core.Animation
{
	/// <summary>
	/// A sequencer manager, called on its node or through its remote object.
	/// </summary>
	public interface ISequencerManager
	{
		/// <summary>
		/// Brings the trigger bar's buttons in line with the child sequencers.
		/// </summary>
		void SyncTrigBar();
	}
}
