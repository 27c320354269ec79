using System.Collections.Generic;

namespace Jalnetia.RunStateSystem
{
    /// <summary>
    /// Combines run states of entities.
    /// </summary>
    public interface IRunStateCombiner
    {
        /// <summary>
        /// Derives one run state from the run states of several entities.
        /// </summary>
        RunState Combine(IEnumerable<IRunState> entities);
    }
}
