
namespace Jalnetia.Core
{
	/// <summary>
	/// Node holding a visibility flag for its part of the scene.
	/// </summary>
    [Node(DefaultReferenceTypes="property,scene")]
	public class VisibilityNode : Node
	{
		private SimpleProperty<bool> m_visible;

        /// <summary>
        /// Shared by every constructor so the property exists before any value is written to it; it
        /// starts out visible.
        /// </summary>
        private void Initialize()
        {
            m_visible = new SimpleProperty<bool>(this, "Visible");
            m_visible.Value = true;
        }
		public VisibilityNode() : base() 
        {
            Initialize();
        }

		/// <summary>
		/// A node made with only a name starts out visible.
		/// </summary>
		public VisibilityNode(string name) : this(name, true) {
		}

		public VisibilityNode(string name, bool visible) : base(name) 
        {
            Initialize();
			m_visible.Value = visible;
		}

        [Property()]
        public SimpleProperty<bool> Visible
        {
            get { return m_visible; }
        }

        /// <summary>
        /// Any change to "Visible" notifies the parents that refer to this node, so they learn the
        /// subtree must be redrawn; other properties just go on to the base handler.
        /// </summary>
        protected override void OnPropertyChanged(NodePropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Visible":
                    // This is a little hackish, but it ensures that 
                    // the scenector rerenders appropriately.
                    this.NotifyPropertyParents(null);
                    break;
            }
            base.OnPropertyChanged(e);
        }
	}
}
