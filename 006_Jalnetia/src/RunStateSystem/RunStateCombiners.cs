/*
 * Three ways to reduce parent run states to one: the highest or the lowest as RunStateUtils finds
 * them, or Started always, whatever the parents are, even when there are none.
 */
using System.Collections.Generic;

namespace Jalnetia.RunStateSystem
{
	internal class MaxRunStateCombiner : IRunStateCombiner
	{
		public RunState Combine(IEnumerable<IRunState> entities)
		{
			return RunStateUtils.Max(entities);
		}
	}

	public class MinRunStateCombiner : IRunStateCombiner
	{
		public RunState Combine(IEnumerable<IRunState> entities)
		{
			return RunStateUtils.Min(entities);
		}
	}

	public class StartedRunStateCombiner : IRunStateCombiner
	{
		public RunState Combine(IEnumerable<IRunState> entities)
		{
			return RunState.Started;
		}
	}

}
