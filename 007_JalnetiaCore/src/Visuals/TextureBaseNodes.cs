/*
 * Defines two texture nodes: one that loads an image resource from a type reference, and one that
 * describes an off-screen render target. TextureNode loads when it starts, or when Image changes
 * while the node is not stopped, either synchronously or as an asynchronous ResourceService job.
 * Each asynchronous job is tagged with a fresh object token, so completions of other jobs are
 * ignored. Both paths end in ResourceComplete or an error branch, which set the loaded and error
 * flags, bump the visual age and raise ImageLoadCompleted or ImageLoadFailed. Stopping cancels any
 * pending job and drops the resource. RenderTextureNode holds format, size and mode settings and
 * reads its rendered content back through RenderService.
 */
namespace Jalnetia.Core.Visuals
{
    using System;
    using System.ComponentModel;
    using System.Reflection;

    using SMath = System.Math;
    using Jalnetia.Math;
    using Jalnetia.Graphics;
    using Jalnetia.RunStateSystem;
    using log4net;
    using Jalnetia.Core.Rendering;

	public class TextureNode : TextureBaseNode, IAsyncLoadSettings, ITextureNode
	{
		TypeReference		m_imageTypeRef = null;
        ImageResource       m_resource = null;

        /// <summary>
        /// Token of the pending asynchronous load. It is non-null only while that job is
        /// outstanding and is compared by reference.
        /// </summary>
        object              m_createResourceJobId = null;
        bool                m_loaded = false;
        bool                m_resourceLoadError = false;
		
		public TextureNode()
		{
		}

		public TextureNode(string name) : base(name)
		{
		}

		public TextureNode(string name, TypeReference image) : base(name)
		{
			m_imageTypeRef = image;
		}
        
		/// <summary>
		/// Read on each LoadResource call, so changing it affects only later loads, not one already
		/// running.
		/// </summary>
		[DefaultValueAttribute(false)]
        [PropertyAttribute]
        public bool SynchrounousLoad
        {
            get
            {
                return (bool) GetPropertyValue(MethodInfo.GetCurrentMethod());
            }
            set
            {
                SetPropertyValue(MethodInfo.GetCurrentMethod(), value);
            }
        }
		
		internal Jalnetia.Core.ImageResource ActiveResource
		{
			get
			{
				return m_resource;
			}
		}

        /// <summary>
        /// Subscribed once per asynchronous job. The service raises this event for every job, so
        /// the token check filters out the others.
        /// </summary>
        private void CreateResourceCompletedHandler(object sender, CreateResourceCompletedEventArgs e)
        {
            if (e.UserState != m_createResourceJobId) 
			{
				// this is not our job!
				return;
			}
			
            log4net.ILog log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
			
			// Clears the token and unsubscribes before looking at the outcome, so cancelled,
			// failed and successful jobs all leave the handler detached.
			m_createResourceJobId = null;
			ResourceService.Instance.CreateResourceCompleted -= CreateResourceCompletedHandler;
			
            // A cancelled job leaves the resource and both flags as they were.
            if (e.Cancelled)
            {
                return;
            }

            if (e.Error != null)
            {
                log.Error("Unable to load resource " + m_imageTypeRef.TypeName);
                m_resource = null;
                m_resourceLoadError = true;
                IncrementVisualAge();
                OnImageLoadFailed(new EventArgs());
                return;
            }

            Resource resource = e.Resource;

            ResourceComplete(resource);
		}
		
        /// <summary>
        /// Shared end of the synchronous and asynchronous paths. A null resource, or one that is
        /// not an ImageResource, fails the as-cast and is reported as a load failure.
        /// </summary>
        private void ResourceComplete(Resource r)
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
		
			m_resource = r as Jalnetia.Core.ImageResource;

            if (m_resource != null)
            {
                m_loaded = true;
                IncrementVisualAge();
                m_resourceLoadError = false;
                OnImageLoadCompleted(new EventArgs());
            }
            else
            {
                log.Error("Resource was loaded, but is not of expected type " + m_imageTypeRef.TypeName);
                m_resource = null;
                m_resourceLoadError = true;
                IncrementVisualAge();
                OnImageLoadFailed(new EventArgs());
            }
		}

		/// <summary>
		/// Does nothing when no job is pending. Otherwise it cancels the job and detaches the
		/// handler, so a late completion cannot touch this node.
		/// </summary>
		private void CancelLoadResourceJob()
		{
            if (m_createResourceJobId != null)
            {
                ResourceService.Instance.CancelAsync(m_createResourceJobId);
                m_createResourceJobId = null;
                ResourceService.Instance.CreateResourceCompleted -= CreateResourceCompletedHandler;
            }
		}
		
		private void LoadResource()
		{
            log4net.ILog log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
			
			
			// With no type reference or an empty type name, any pending job is cancelled and no
			// flags or events change.
			if (m_imageTypeRef == null || m_imageTypeRef.TypeName.Length == 0)
			{
				CancelLoadResourceJob();
				return;
			}
            
            
            ResourceService svc = ResourceService.Instance;
			
			try
			{
			    // Cancelling first ensures that a result of an earlier job, loaded with a previous
			    // Image, cannot overwrite the new load.
			    CancelLoadResourceJob();
    			
			
			    if (!this.SynchrounousLoad)
			    {
				    // The handler is attached before the job starts, so it is in place by the time
				    // the job can complete.
				    svc.CreateResourceCompleted += CreateResourceCompletedHandler;
				
				    m_createResourceJobId = new object();
				
				    svc.CreateResourceAsync(m_imageTypeRef, this.Scene.Using, m_createResourceJobId);
			    }
			    else
			    {
    				m_createResourceJobId = null;
				
				    Jalnetia.Core.Resource resource = svc.CreateResource(m_imageTypeRef, this.Scene.Using);
                    ResourceComplete(resource);
			    }
			}
			catch (Jalnetia.Core.TypeNotFoundResourceServiceException)
			{
                log.Error("Unable to load resource " + m_imageTypeRef.TypeName);
                m_resource = null;
                m_resourceLoadError = true;
                IncrementVisualAge();
                OnImageLoadFailed(new EventArgs());
			}
			
		}
		
        public bool IsLoaded()
        {
            return m_loaded;
        }


        public bool IsError
        {
            get { return m_resourceLoadError; }
        }

        /// <summary>
        /// The load begins only after the base start succeeds. If the base fails, false is returned
        /// and nothing is loaded.
        /// </summary>
        protected override bool OnStart()
		{
			if (!base.OnStart())
			{
                return false;
			}
			
			LoadResource();

            return true;
		}

        /// <summary>
        /// Cancels before releasing, so no completion can store a resource after it has been
        /// dropped.
        /// </summary>
        protected override bool OnStop()
		{
            CancelLoadResourceJob();
            ReleaseResources();
            return base.OnStop();
		}

        /// <summary>
        /// Returns the loaded image's MemoryFile bytes, or null when no resource is held.
        /// </summary>
        public byte[] GetData()
        {
            if (m_resource != null)
            {
                return m_resource.MemoryFile;
            }
            else
            {
                return null;
            }
        }

        private void ReleaseResources()
        {
            m_resource = null;
            m_loaded = false;
            IncrementVisualAge();
        }

		[PropertyAttribute]
		public TypeReference Image
		{
			get
			{
				return m_imageTypeRef;
			}
			// Clears the current resource at once. While the node is stopped, loading waits for
			// OnStart; otherwise it starts right away.
			set
			{
				m_imageTypeRef = value;
                m_resource = null;
                m_loaded = false;

				if (this.CurrentRunState != RunState.Stopped)
				{
					LoadResource();
				}

                OnPropertyChanged("Image");
			}
		}


        protected virtual void OnImageLoadCompleted(EventArgs e)
        {
            ImageLoadCompleted?.Invoke(this, e);
        }

        protected virtual void OnImageLoadFailed(EventArgs e)
        {
            ImageLoadFailed?.Invoke(this, e);
        }

		/// <summary>
		/// Wraps Apply in a push and pop of the node path, so the visitor sees this node on the
		/// path and the path stays balanced. No children are visited.
		/// </summary>
		public override void Accept(NodeVisitor visitor)
		{
			visitor.PushOntoNodePath(this);
			visitor.Apply(this);
			visitor.PopFromNodePath();
		}

		[EventAttribute]
		public event EventHandler<EventArgs> ImageLoadCompleted;

		[EventAttribute]
		public event EventHandler<EventArgs> ImageLoadFailed;
	}
    
	/// <summary>
	/// Render target description whose NodeAttribute names a render-side proxy type.
	/// </summary>
	[NodeAttribute(DefaultReferenceTypes="visual,scene", NodeProxyType=typeof(Jalnetia.Core.Rendering.RenderTextureNodeProxy))]
	public class RenderTextureNode : TextureBaseNode, IRenderTextureNode
	{
		public RenderTextureNode()
		{
		}

		public RenderTextureNode(string name) : base(name)
		{
		}

		bool			m_mipmap	    = false;
		bool 			m_stereo 		= false;

		[DefaultValueAttribute(typeof(PixelFormat), "R8G8B8")]
		[PropertyAttribute]
		public PixelFormat PixelFormat
		{
			get
			{
				return m_pixelFormat;
			}
			// These setters bump the visual age before raising the notification, which is the
			// reverse of the order used by the geometry nodes.
			set
			{
				m_pixelFormat = value;
				IncrementVisualAge();
				OnPropertyChanged("PixelFormat");
			}
		}
		PixelFormat 	m_pixelFormat	= PixelFormat.R8G8B8;
		
		[DefaultValueAttribute(typeof(TextureType), "Tex2D")]
		[PropertyAttribute]
		public TextureType TextureType
		{
			get
			{
				return m_textureType;
			}
			set
			{
				m_textureType=value;
				IncrementVisualAge();
				OnPropertyChanged("TextureType");
			}
		}
		TextureType m_textureType   = TextureType.Tex2D;

		[DefaultValueAttribute(false)]
		[PropertyAttribute]
		public bool Mipmap
		{
			get
			{
				return m_mipmap;
			}
			set
			{
				m_mipmap = value;
				IncrementVisualAge();
				OnPropertyChanged("Mipmap");
			}
		}

		[DefaultValueAttribute(false)]
		[PropertyAttribute]
		public bool Stereo
		{
			get
			{
				return m_stereo;
			}
			set
			{
				m_stereo = value;
				IncrementVisualAge();
				OnPropertyChanged("Stereo");
			}
		}

        /// <summary>
        /// Width and height default to 512 each and are stored without any range check.
        /// </summary>
        int             m_width         = 512;
		[DefaultValueAttribute(512)]
		[PropertyAttribute]
		public int Width
		{
			get
			{
				return m_width;
			}
			set
			{
				m_width=value;
				IncrementVisualAge();
				OnPropertyChanged("Width");
			}
		}
        
        int             m_height        = 512;
		[DefaultValueAttribute(512)]
		[PropertyAttribute]
		public int Height
		{
			get
			{
				return m_height;
			}
			set
			{
				m_height=value;
				IncrementVisualAge();
				OnPropertyChanged("Height");
			}
		}

        /// <summary>
        /// Plain flag; setting it raises no notification and does not bump the visual age.
        /// </summary>
        bool renderToImage	= false;
	    public bool RenderToImage
		{
			get
			{
				return renderToImage;
			}
            set
			{
				renderToImage = value;
			}
		}


	    RawImage	  m_image = null;
	    public RawImage   Image
		{
			get
			{
				return m_image;
			}
		}

	    /// <summary>
	    /// Asks RenderService for a new read-back on each call. The result is returned to the
	    /// caller and is not kept in Image.
	    /// </summary>
	    public RawImage	   ReadBufferImage()
		{
			return RenderService.Instance.ReadRenderTexture(this);
		}
	}
}
