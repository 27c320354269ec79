using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Reflection;
using log4net;
using Jalnetia.RunStateSystem;


namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// Mesh node objects have one mesh resource to be shown on the screen.
    /// Only shadow concept for this node is Static Shadow Casting.
    /// </summary>
    public class MeshNode : GeometryNode
    {
        #region Event Handler

        /// <summary>
        /// This event will be fired when the mesh resource was loaded successfully.
        /// </summary>
        private EventHandler<EventArgs> meshLoadCompleted;

        /// <summary>
        /// Event instantiation (@see MeshLoadCompleted)
        /// </summary>
        [Event]
        public event EventHandler<EventArgs> MeshLoadCompleted
        {
            // Add and remove are synchronized because load completion can arrive from the resource
            // service while handlers change.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { meshLoadCompleted += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { meshLoadCompleted -= value; }
        }

        /// <summary>
        /// Raises the MeshLoadCompleted event
        /// </summary>
        protected virtual void OnMeshLoadCompleted(EventArgs e)
        {
            if (meshLoadCompleted != null)
            {
                meshLoadCompleted(this, e);
            }
        }

        /// <summary>
        /// This event will be fired, when an error occurred during mesh file loading
        /// </summary>
        private EventHandler<EventArgs> meshLoadFailed;

        /// <summary>
        /// Event instantiation (@see MeshLoadFailed)
        /// </summary>
        [Event]
        public event EventHandler<EventArgs> MeshLoadFailed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { meshLoadFailed += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { meshLoadFailed -= value; }
        }

        /// <summary>
        /// Raises the MeshLoadFailed event
        /// </summary>
        protected virtual void OnMeshLoadFailed(EventArgs e)
        {
            if (meshLoadFailed != null)
            {
                meshLoadFailed(this, e);
            }
        }

        #endregion Event Handler


        #region Constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
		public MeshNode() : base() {}

        /// <summary>
        /// Default Constructor
        /// </summary>
        public MeshNode(String name) : base(name) { }

        public MeshNode(String name, TypeReference meshRes) : base(name)
        {
            m_meshTypeRef = meshRes;
        }

        public MeshNode(String name, String meshRes) : base(name)
        {
            m_meshTypeRef = new TypeReference(meshRes);
        }

		#endregion Constructors

        #region attributes

        /// <summary>
        /// wether to load the mesh syncronous (as far as possible)
        /// </summary>
        [Property]
        [System.ComponentModel.DefaultValue(false)]
        public bool SynchrounousLoad
        {
            get
            {
                return (bool)GetPropertyValue(MethodInfo.GetCurrentMethod());
            }
            set
            {
                SetPropertyValue(MethodInfo.GetCurrentMethod(), value);
            }
        }

        private TypeReference m_meshTypeRef = null;
        /// <summary>
        /// Resource type name of the mesh to be loaded.
        /// </summary>
        [Property]
        public TypeReference Mesh
        {
            get
            {
                return m_meshTypeRef;
            }
            set
            {
                this.m_meshTypeRef = value;
                // Changing the mesh drops the old resource first, so the node never shows a stale
                // mesh while the new one loads.
                m_resource = null;
                m_loaded = false;
                // Loading starts immediately only when the node has a run state; otherwise OnStart
                // loads it later.
                if (CurrentRunState != RunState.Stopped)
                    LoadResource();

                // inform about change in the property
                OnPropertyChanged("Mesh");
            }
        }

        /// <summary>
        /// Access to the active mesh resource of this node if available.
        /// </summary>
        internal MeshResource ActiveResource
        {
            get
            {
                return m_resource;
            }
        }

        
        #endregion attributes

        #region Safe methods

        private MeshResource m_resource;
        private Object m_createResourceJobId;
        private Boolean m_resourceLoadError = false;
        private Boolean m_loaded = false;

        
        /// <summary>
        /// Handler is called when the resource is completed to be downloaded
        /// </summary>
        private void CreateResourceCompletedHandler(object sender, CreateResourceCompletedEventArgs e)
        {
            // do not continue if this job is not ours
            if (e.UserState != m_createResourceJobId)
            {
                return;
            }

            // Get the logger for logging erros or warnings
            ILog mylogger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            // set this, because job was completed or aborted
            m_createResourceJobId = null;

            // remove 
            ResourceService rs = ResourceService.Instance;
            // The handler is registered per asynchronous load, so it is removed on every
            // completion of our job.
            rs.CreateResourceCompleted -= CreateResourceCompletedHandler;

            // check, wether job has been cancelled
            if (e.Cancelled)
            {
                mylogger.Info("Canceled loading of mesh resource " + m_meshTypeRef.TypeName);
                return;
            }

            // if error then inform the world
            if (e.Error != null)
            {
                mylogger.Error("Unable to load mesh resource " + m_meshTypeRef.TypeName);

                // set resource to null, since there was an error during loading
                m_resource = null;
                m_resourceLoadError = true;
                IncrementVisualAge();

                // inform about failure
                OnMeshLoadFailed(new EventArgs());
                return;
            }


            Resource res = e.Resource;
            ResourceComplete(res);
            
        }

        /// <summary>
        /// Handler for a ready mesh resource
        /// </summary>
        /// <param name="r"></param>
        private void ResourceComplete(Resource r)
        {
            // Get the logger for logging erros or warnings
            ILog mylogger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            // check type of the completed resource
            m_resource = r as MeshResource;
            if (m_resource != null)
            {
                mylogger.Info("Sucessfully loaded mesh resource " + m_meshTypeRef.TypeName);

                m_loaded = true;
                IncrementVisualAge();
                // A successful load clears an earlier error flag.
                m_resourceLoadError = false;

                // inform about successful loading
                OnMeshLoadCompleted(new EventArgs());
            }
            else
            {
                // wrong type
                mylogger.Error("Resource was loaded, but is not of expected type " + m_meshTypeRef.TypeName);

                m_resource = null;
                m_resourceLoadError = true;
                IncrementVisualAge();

                // inform about failure
                OnMeshLoadFailed(new EventArgs());
            }
        }

        /// <summary>
        /// This method cancels creation job, if one occurred.
        /// </summary>
        private void CancelLoadResourceJob()
        {
            if (m_createResourceJobId != null)
            {
                ResourceService rs = ResourceService.Instance;
                rs.CreateResourceCompleted -= CreateResourceCompletedHandler;
                rs.CancelAsync(m_createResourceJobId);
                m_createResourceJobId = null;
            }
        }

        /// <summary>
        /// Loads a resource by its type name (see Mesh property) to load by start or when changed.
        /// </summary>
        private void LoadResource()
        {
            // Get the logger for logging erros or warnings
            ILog mylogger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            // is type names valid
            if (m_meshTypeRef == null || m_meshTypeRef.TypeName.Length == 0)
            {
                CancelLoadResourceJob();
                return;
            }

            ResourceService rs = ResourceService.Instance;
            try
            {
                // cancel job if one occurs
                CancelLoadResourceJob();

                // register event handler
                if (!SynchrounousLoad)
                {
                    rs.CreateResourceCompleted += CreateResourceCompletedHandler;

                    m_createResourceJobId = new Object();
                    // Scene must be set here; this runs from OnStart or from Mesh changes outside
                    // the invalid state.
                    rs.CreateResourceAsync(m_meshTypeRef, this.Scene.Using, m_createResourceJobId);
                }
                else
                {
                    // Synchronous path: no job id, completion is handled inline on this thread.
                    m_createResourceJobId = null;
                    Resource res = rs.CreateResource(m_meshTypeRef, this.Scene.Using);

                    ResourceComplete(res);
                }
            }
            catch (TypeNotFoundResourceServiceException)
            {
                mylogger.Error("Unable to load resource " + m_meshTypeRef.TypeName);
                m_resource = null;
                m_resourceLoadError = true;
                IncrementVisualAge();

                // inform about error
                OnMeshLoadFailed(new EventArgs());
            }
            
        }

        /// <summary>
        /// Returna a flag wether we have an error or not.
        /// </summary>
        public Boolean IsError
        {
            get { return m_resourceLoadError; }
        }


        protected override bool OnStart()
        {
            base.OnStart();

            LoadResource();
            return true;
        }

        protected override bool OnStop()
        {
            // Cancel before release so a pending job cannot complete after the resource was
            // dropped.
            CancelLoadResourceJob();

            ReleaseResources();

            return base.OnStop();
        }

        public byte[] GetMeshData()
        {
            if (m_resource == null)
            {
                return null;
            }
            // Returns null when no mesh is loaded.
            return m_resource.MemoryFile;
        }

        public Boolean IsLoaded()
        {
            return m_loaded;
        }

        private void ReleaseResources()
        {
            m_resource = null;
            m_loaded = false;
            IncrementVisualAge();
        }

        #endregion Safe methods

        #region Visitor

        /// <summary>
        /// Accepts all visitors.
        /// </summary>
        /// <param name="visitor"></param>
        public override void Accept(NodeVisitor visitor)
        {
            visitor.PushOntoNodePath(this);
            // Cast makes visitors treat a mesh as a generic geometry node.
            visitor.Apply((GeometryNode)this);
            visitor.PopFromNodePath();
        }

        #endregion Visitor
    }
}
