using System.Collections.Generic;


namespace Jalnetia.RunStateSystem
{
    /// <summary>
    /// The RunStateDependencies class defines a basic set of services relating
    /// to the management of dependencies between instances of the IRunState type.
    /// This class is utilized by the standard IRunState implementation, as well
    /// as implementations provided through the IRunState explicit interface.
    /// </summary>
    public class RunStateDependencies
    {
        public RunStateDependencies(IRunState host)
        {
            this.host = host;
        }

        /// <summary>
        /// Records the dependency on both sides: entity becomes a parent of host, and host becomes
        /// a child of entity. Adding the same entity twice replaces the entry.
        /// </summary>
        public void Add(IRunState entity)
        {
            m_parents[entity] = entity;
            entity.RunStateDependencies.AddChildCore(host);
        }

        public void Remove(IRunState entity)
        {
            m_parents.Remove(entity);
            entity.RunStateDependencies.RemoveChildCore(host);
        }

        /// <summary>
        /// Changes the left operand and returns it, so deps += x changes the shared instance.
        /// </summary>
        public static RunStateDependencies operator +(RunStateDependencies runStateDependencies, IRunState entity)
        {
            runStateDependencies.Add(entity);
            return runStateDependencies;
        }

        public static RunStateDependencies operator -(RunStateDependencies runStateDependencies, IRunState entity)
        {
            runStateDependencies.Remove(entity);
            return runStateDependencies;
        }

        /// <summary>
        /// An empty parent set is passed to the combiner as it is. What comes back depends on
        /// RunStateUtils.
        /// </summary>
        public RunState Combine()
        {
            return m_RunStateCombiner.Combine(m_parents.Values);
        }

        public IEnumerable<IRunState> Parents
        {
            get
            {
                return m_parents.Values;
            }
        }

        public IEnumerable<IRunState> Children
        {
            get
            {
                return m_children.Values;
            }
        }

        public IRunStateCombiner RunStateCombiner
        {
            get
            {
                return m_RunStateCombiner;
            }
            set
            {
                m_RunStateCombiner = value;
            }
        }

        internal void AddChildCore(IRunState entity)
        {
            m_children[entity] = entity;
        }

        internal void RemoveChildCore(IRunState entity)
        {
            m_children.Remove(entity);
        }
        private IRunState host;
        // The default combiner yields the minimal state
        // of the parents.
        private IRunStateCombiner m_RunStateCombiner = new MinRunStateCombiner();
        private Dictionary<IRunState, IRunState> m_parents = new Dictionary<IRunState, IRunState>();
        private Dictionary<IRunState, IRunState> m_children = new Dictionary<IRunState, IRunState>();
    }
}
