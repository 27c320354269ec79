/*
 * Loads shader text from a resource named by a TypeReference. Loading happens on start and
 * whenever Source changes while the node is not stopped; success stores the TextResource and
 * raises SourceLoadCompleted, while a type the resource service cannot find clears it and raises
 * SourceLoadFailed. Either way, parent GLSL materials are told the shader changed.
 */
using System;
using System.Reflection;

namespace Jalnetia.Core.Visuals
{
	/// <summary>
	/// Base class for Vertex, Fragment and Primitive Shaders. StaticShader allows a visual for an entire shader through the use of TypeReference.
	/// </summary>
	public abstract class StaticShaderNode : ShaderNode
	{
		protected StaticShaderNode() : base() 
		{ 
            SetupProperties();
		}
		protected StaticShaderNode(string name) : base(name) 
		{ 
            SetupProperties();
		}

        SimpleProperty<TypeReference> m_source;

        /// <summary>
        /// This private SetupProperties is separate from ShaderNode's; the base constructor has
        /// already created ShaderType before Source is created here.
        /// </summary>
        private void SetupProperties()
        {
            m_source = new SimpleProperty<TypeReference>(this,"Source");
        }
		/// <summary>
		/// Defines the resource to be loaded.
		/// </summary>
		[Property]
		public SimpleProperty<TypeReference> Source
		{
			get
			{
				return m_source;
			}
		}

        protected override bool OnStart()
        {
 	        base.OnStart();
            LoadResources();
            return true;
        }

		protected override void OnPropertyChanged(NodePropertyChangedEventArgs e)
		{
			// Source changes are matched by property object and handled entirely here; they are
			// not passed to base.OnPropertyChanged.
			if( e.Property == m_source )
			{
                // While stopped, the load waits for OnStart.
                if ( this.CurrentRunState != RunStateSystem.RunState.Stopped )
                {
				    LoadResources();
                }
			}
			else
			{
				base.OnPropertyChanged(e);
			}
		}
        private void LoadResources()
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            // A null or empty type name returns at once: nothing is loaded, no event fires and
            // parents are not notified.
            if( m_source.Value==null || m_source.Value.TypeName.Length==0 )
                return;

            ResourceService resourceService = ResourceService.Instance;
        

            try
            {
                Resource activeResource = resourceService.CreateResource(m_source.Value, Scene.Using);
                 m_resource = activeResource as TextResource;
                IncrementVisualAge();

                OnSourceLoadCompleted(new EventArgs());
            }
            catch (TypeNotFoundResourceServiceException)
            {
                log.Error("Unable to load resource " + m_source.Value.TypeName);
                m_resource = null;
                IncrementVisualAge();
                OnSourceLoadFailed(new EventArgs());
            }
            // Runs after both outcomes, so a material can react to a failed load as well as a
            // successful one.
            NotifyParents();
        }

        [Event]
        public event EventHandler<EventArgs> SourceLoadCompleted;

        protected virtual void OnSourceLoadCompleted(EventArgs e)
        {
            if (SourceLoadCompleted != null)
            {
                SourceLoadCompleted(this, e);
            }
        }

        [Event]
        public event EventHandler<EventArgs> SourceLoadFailed;

        protected virtual void OnSourceLoadFailed(EventArgs e)
        {
            if (SourceLoadFailed != null)
            {
                SourceLoadFailed(this, e);
            }
        }

         /// <summary>
        /// Returns this Node's resource.
        /// </summary>
        internal TextResource ActiveResource
        {
            get
            {
                return m_resource;
            }
        }
        /// <summary>
        /// Null until a load succeeds and reset to null when a load fails.
        /// </summary>
        private TextResource m_resource;
	}
}
