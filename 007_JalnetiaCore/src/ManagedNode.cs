using System;


namespace Jalnetia.Core
{
	/// <summary>
	/// Node holding the name of the manager of its part of the scene.
	/// </summary>
    [Node(DefaultReferenceTypes="property,scene")]
	public class ManagedNode : Node
	{
		private SimpleProperty<string> myManager;

        /// <summary>
        /// A change to "Manager" notifies the parents that refer to this node so they redraw, in
        /// the same way VisibilityNode does.
        /// </summary>
        protected override void OnPropertyChanged(NodePropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Manager":
                    // This is a little hackish, but it ensures that 
                    // the scenector rerenders appropriately.
                    this.NotifyPropertyParents(null);
                    break;
            }
            base.OnPropertyChanged(e);
        }

        private void Initialize()
        {
            // The property starts as an empty string, not null, so readers can use its Value
            // without a null check.
            myManager = new SimpleProperty<string>(this, "Manager");
            myManager.Value = String.Empty;
        }

        [Property()]
        public SimpleProperty<string> Manager
        {
            // The property has no setter, so the SimpleProperty instance stays the same for the
            // node's lifetime; only its Value changes.
            get { return myManager; }
            // Not possible to set this, this makes the manager stay.
        }

        public ManagedNode() : base() { Initialize(); }
        /// <summary>
        /// A node made with only a name gets an empty manager.
        /// </summary>
        public ManagedNode(string name) : this(name, String.Empty) { }
        public ManagedNode(string name, string manager) : base(name) 
        {
            Initialize();
            myManager.Value = manager;
        }
	}
}
