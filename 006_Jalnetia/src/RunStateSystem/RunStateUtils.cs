namespace Jalnetia.RunStateSystem
{
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// Utilities for IRunState entities
    /// </summary>
    public sealed class RunStateUtils
    {
        private RunStateUtils() { }

        /// <summary>
        /// Find the strongest running state in the input set of runstates.
        /// </summary>
        public static RunState Max(IEnumerable<IRunState> entities)
        {
            RunState result = RunState.Stopped;

            foreach (IRunState entity in entities)
            {
                result = Max(result, entity.CurrentRunState);
            }

            return result;
        }


        /// <summary>
        /// Find the weakest running state in the input set of runstates.
        /// </summary>        
        public static RunState Min(IEnumerable<IRunState> entities)
        {
            RunState result = RunState.Started;
            int count = 0;

            foreach (IRunState entity in entities)
            {
                result = Min(result, entity.CurrentRunState);
                ++count;
            }

            // if no runstate found, return weakest running state
            if (count == 0)
            {
                return RunState.Stopped;
            }

            return result;
        }

        /// <summary>
        /// Ordering follows the numeric values of the RunState enum, so reordering its members
        /// changes every Min and Max result.
        /// </summary>
        public static RunState Min(RunState state1, RunState state2)
        {
            if (state1 < state2)
            {
                return state1;
            }

            return state2;
        }

        public static RunState Max(RunState state1, RunState state2)
        {
            if (state1 > state2)
            {
                return state1;
            }

            return state2;
        }


        /// <summary>
        /// Writes the tree to Trace, one tab per level. The recursion has no cycle guard, so a
        /// cyclic dependency graph recurses until the stack overflows.
        /// </summary>
        public static void DumpDependencyTree(IRunState entity, int level)
        {
            for (int i = 0; i < level; ++i)
            {
                Trace.Write("\t");
            }

            Trace.WriteLine(entity.ToString());

            foreach (IRunState item in entity.RunStateDependencies.Children)
            {
                DumpDependencyTree(item, level + 1);
            }
        }
    }
}
