using System;
using System.Threading;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Runtime.CompilerServices;


using Jalnetia.Core;
using Jalnetia.Deployment;
using Jalnetia.RunStateSystem;

namespace Jalnetia.Core
{
  /// <summary>Exception from the ResourceService domain.</summary>
  [Serializable()]
  public class ResourceServiceException : Exception
  {
    /// <summary>Default Constructor</summary>
    public ResourceServiceException() {}

    /// <summary>Constructor including a message.</summary>
    /// <param name="message">Exception message.</param>
    public ResourceServiceException(string message) : base(message) {}

    /// <summary>Constructor including a message and an inner exception.</summary>
    /// <param name="message">Exception message.</param>
    /// <param name="inner">Inner exception.</param>
    public ResourceServiceException(string message, Exception inner) : base(message, inner) {}

    /// <summary>Constructor for serialization.</summary>
    /// <param name="info">Serialize Info</param>
    /// <param name="context">Streaming Context</param>
    protected ResourceServiceException(
      System.Runtime.Serialization.SerializationInfo info,
      System.Runtime.Serialization.StreamingContext context)
    : base(info, context) {}
  }


  /// <summary>Exception when Type is not found in the ResourceService domain.</summary>
  [Serializable()]
  public class TypeNotFoundResourceServiceException : ResourceServiceException
  {
    /// <summary>Default Constructor</summary>
    public TypeNotFoundResourceServiceException() : base() {}

    /// <summary>Constructor including a message.</summary>
    /// <param name="message">Exception message.</param>
    public TypeNotFoundResourceServiceException(string message) : base(message) {}

    /// <summary>Constructor including a message and an inner exception.</summary>
    /// <param name="message">Exception message.</param>
    /// <param name="inner">Inner exception.</param>
    public TypeNotFoundResourceServiceException(string message, Exception inner) : base(message, inner) {}

    /// <summary>Constructor for serialization.</summary>
    /// <param name="info">Serialize Info</param>
    /// <param name="context">Streaming Context</param>
    protected TypeNotFoundResourceServiceException(
      System.Runtime.Serialization.SerializationInfo info,
      System.Runtime.Serialization.StreamingContext context)
    : base(info, context) {}
  }
  
  /// <summary>Event Args for the AsyncCreateResourceCompletedEventArgs.</summary>
  [Serializable()]
  public class CreateResourceCompletedEventArgs : AsyncCompletedEventArgs
  {
    /// <summary>Constructor</summary>
    public CreateResourceCompletedEventArgs( TypeReference resourceTypeReference,
                                             Resource resource, Exception e,
                                             bool canceled, object state )
    : base (e, canceled, state)
    {
      m_resourceTypeReference = resourceTypeReference;
      m_resource              = resource;
    }

    public TypeReference ResourceTypeReference { get {return m_resourceTypeReference;} }
    private TypeReference m_resourceTypeReference;

    public Resource Resource { get {return m_resource;} }
    private Resource m_resource;
  }
  
  /// <summary>Resource Service.</summary>
  public sealed class ResourceService : Jalnetia.Core.Service
  {
    private bool disposed = false;

    private object m_resourcesMutex = new object();
    private System.Collections.Generic.Dictionary<System.Type, ResourceData> m_resources
      = new Dictionary<System.Type, ResourceData>();

    private object m_preCreatedResourcesMutex = new object();
    private System.Collections.Generic.Dictionary<string, ResourceData> m_preCreatedResources;

    private HybridDictionary userStateToLifetime = new HybridDictionary();

    #region Singleton/Constructor pattern

    private static readonly object s_singletonLock = new object();

    private ResourceService() : base() {}

    /// <value>Singleton instance.</value>
    public static ResourceService Instance
    {
      get
      {
        // The Runtime check comes first so the caller gets a clear error instead of the one
        // ServiceManager.Initialize would throw.
        if (Jalnetia.Core.Runtime.Instance == null)
          throw new System.InvalidOperationException("Services can not exist without a Runtime. Create an instance of Jalnetia.Core.Runtime.");

        // Goes through the manager, so the first access creates the service through Create.
        return (ResourceService)ServiceManager.Instance.GetService( typeof( global::Jalnetia.Core.ResourceService ) );
      }
    }

    public static ResourceService GetInstance( Jalnetia.Core.Runtime runtime )
    {
      if ( runtime == null )
      {
        throw new ArgumentNullException( "runtime" );
      }

      // Resolves through the given Runtime rather than the shared ServiceManager.
      return (ResourceService)runtime.GetService( typeof( global::Jalnetia.Core.ResourceService ) );
    }

    /// <value>Returns true if Instance has been created.</value>
    public static bool IsInstanced { get { return ServiceManager.Instance.IsCreated(typeof(ResourceService)); }}

    #endregion

    #region IDisposable pattern
    
    static public ResourceService Create()
    {
      // Serializes creation; combined with the IsCreating check, only one instance is built per
      // manager request.
      lock (s_singletonLock)
      {
        ResourceService theService;

        if (Jalnetia.Core.Runtime.Instance == null)
          throw new System.InvalidOperationException("Services can not exist without a Runtime. Create an instance of Jalnetia.Core.Runtime.");

        // make sure only the ServiceManager can create the singleton
        if (!ServiceManager.Instance.IsCreating(typeof(ResourceService)))
          throw new System.InvalidOperationException("Services can only be created by ServiceManager.");

        theService = new ResourceService();
        theService.Initialize();

        return theService;
      }
    }

    #endregion
    
    /// <summary>Pushes the object into Dispose Pattern</summary> 
    /// <param name="disposing">If true, deterministically releases resources. If false, then ignore.</param>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    protected override void Dispose(bool disposing)
    {
      if (!disposed)
      {
        if (disposing)
        {
          // make sure only the ServiceManager can dispose
          if (!ServiceManager.Instance.IsDisposing(typeof(ResourceService)))
            throw new System.InvalidOperationException("Services can only be disposed by ServiceManager.");

          Uninitialize();
        }

        // Clearing the task map makes every outstanding async task look cancelled to IsCanceled.
        // The finalizer path runs this too.
        lock(userStateToLifetime.SyncRoot)
        {   
          userStateToLifetime.Clear();
        }

        disposed = true;
      }

      base.Dispose(disposing);
    }

    private void Initialize()
    {
    }

    private void Uninitialize()
    {
      // After this, methods that use m_resources would throw NullReferenceException. Background
      // workers avoid that by checking the disposed flag first.
      m_resources = null;
    }

    #region IRunState Members

    /// <summary>Runs the base start steps.</summary>
    /// <returns>bool for success.  If false is return start will be pushed back as the desired run state.</returns>
    protected override bool OnStart()
    {
      if ( !base.OnStart() ) { return false; }

      return true;
    }

    /// <summary>Runs the base stop steps.</summary>
    /// <returns>true, unless there is a problem.  If false stop will be pushed back as the desired run state.</returns>
    protected override bool OnStop()
    {
      if ( !base.OnStop() ) { return false; }

      return true;
    }

    /// <summary>Runs the base pause steps.</summary>
    /// <returns>true, unless there is a problem.  If false pause will be pushed back as the desired run state.</returns>
    protected override bool OnPause()
    {
      // From Stop, the base pause step must succeed. From Start it also runs, and from any other
      // state pausing reports success without calling the base.
      if ( CurrentRunState == RunState.Stopped && !base.OnPause() ) { return false; }

      if ( CurrentRunState == RunState.Started )
      {
        if ( !base.OnPause() ) { return false; }

        return true;
      }

      return true;
    }

    #endregion

    /// <summary>Asynchronous callback creation helper</summary>
    private delegate void WorkerEventHandler( Type t, TypeReference resourceType,
                                      IEnumerable<string> usingList, object taskID );

    private EventHandler<CreateResourceCompletedEventArgs> createResourceCompleted;

    /// <summary>Raised when an asynchronous resource creation has completed.</summary>
    public event EventHandler<CreateResourceCompletedEventArgs> CreateResourceCompleted
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { this.createResourceCompleted += value; }

      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { this.createResourceCompleted -= value; }
    }

    private void OnCreateResourceCompleted( CreateResourceCompletedEventArgs e )
    {
      if ( this.createResourceCompleted != null )
      {
        createResourceCompleted( this, e );
      }
    }

    private void GenerateCompletionEvent( CreateResourceCompletedEventArgs e )
    {
      // Completion events are dropped entirely unless the service is in Start, so a paused or
      // stopped service never notifies listeners.
      if ( createResourceCompleted != null &&
           CurrentRunState == RunState.Started )
      {
        Delegate[] dels = createResourceCompleted.GetInvocationList();
        foreach ( Delegate del in dels )
        {
          // Handlers owned by a Node are posted through SimulationService, not called on the pool
          // thread. Any other handler runs synchronously on the worker, and an exception it throws
          // escapes the worker.
          if ( del.Target is Jalnetia.Core.Node )
          {
            SimulationService.Instance.BeginInvoke( del, new object[] { this, e } );
          }
          else
          {
            del.DynamicInvoke( new object[] { this, e } );
          }
        }
      }
    }

    private bool IsCanceled( object taskId )
    {
      object result;
      lock(userStateToLifetime.SyncRoot)
      {
        result = userStateToLifetime[taskId];
      }

      // A task counts as cancelled once its id is gone from the map, whether it was removed by
      // CancelAsync, by completion, or by Dispose.
      return (result == null);
    }

    private void CreateResourceWorker( System.Type t, TypeReference resourceType,
                                       IEnumerable<string> usingList, object taskID )
    {
      // Threads may still be running after the service has been disposed.
      if (disposed == true) return;

      Exception  e  = null;
      Resource   r = null;

      CreateResourceCompletedEventArgs a;

      if ( IsCanceled( taskID ) )
      {
        // Cancelled tasks still raise a completion event, with canceled = true and no resource or
        // error.
        a = new CreateResourceCompletedEventArgs( resourceType, r, e, true, taskID );
        GenerateCompletionEvent( a );
        return;
      }

      // A t argument takes precedence; the type-reference path is used only when t is null.
      // Exceptions are captured into the event args instead of being raised on the pool thread.
      try
      {
        if ( t != null )
        {
          r = CreateResource( t );
        }
        else
        {
          r = CreateResource( resourceType, usingList );
        }
      }
      catch ( Exception ex )
      {
        e = ex;
      }

      lock(userStateToLifetime.SyncRoot)
      {
        // The id is removed before the event is raised, so a handler may reuse the same task id
        // right away.
        userStateToLifetime.Remove( taskID );
      }

      a = new CreateResourceCompletedEventArgs( resourceType, r, e, false, taskID );

      GenerateCompletionEvent( a );
    }

    /// <summary>
    /// Finds or adds the entry under m_resourcesMutex, so one type maps to exactly one ResourceData
    /// and one Handle.
    /// </summary>
    private ResourceData GetCreateResourceData( System.Type t )
    {
      lock ( m_resourcesMutex )
      {
        if ( m_resources.ContainsKey( t ) )
        {
          return m_resources[t];
        }
        else
        {
          ResourceData rid = new ResourceData( t );
          m_resources.Add( t, rid );
          return rid;
        }
      }
    }

    /// <summary>Checks to see if Resource type exists in Dictionary and if so returns the Resource.
    /// <return>Resource if it exists and is alive, else null</return></summary>
    public Resource GetResourceInstanceIfLive( System.Type t )
    {
      lock ( m_resourcesMutex )
      {
        if ( m_resources.ContainsKey( t ) )
        {
          // Only looks at the weak reference. A collected resource returns null and is not
          // recreated here.
          return m_resources[t].GetResourceInstanceIfLive();
        }
        else
        {
          return null;
        }
      }
    }

    /// <summary>Locate the resource node instance.  This method will throw a TypeNotFoundResourceServiceException
    /// if the type of Resource hasn't been registered, added to the system, or created.</summary>
    /// <param name="r">Resource instance</param>
    /// <returns>Resource Node ID</returns>
    [CLSCompliant(false)]
    public Handle GetResourceHandle(Resource r)
    {
      // Pre-registered resources are searched first, then type-created ones. Matching is by
      // reference identity, and only live instances can match.
      lock (m_preCreatedResourcesMutex)
      {
        if(m_preCreatedResources!= null)
        {
          foreach ( ResourceData rd in m_preCreatedResources.Values )
          {
            Resource testr = rd.GetResourceInstanceIfLive();
            if ( (object)r == (object)testr )
            {
              return rd.Handle;
            }
          }
        }
      }

      lock ( m_resourcesMutex ) // sanity check
      {
        foreach ( ResourceData rd in m_resources.Values )
        {
          Resource testr = rd.GetResourceInstanceIfLive();
          if ( (object)r == (object)testr )
          {
            return rd.Handle;
          }
        }
      }

      throw new TypeNotFoundResourceServiceException( "Resource not found" );
    }

    /// <summary>Locate the resource instance.  This method will return null
    /// if the Resource instance isn't found.</summary>
    [CLSCompliant( false )]
    public Resource FindResourceByNodeID( Handle id )
    {
      lock ( m_resourcesMutex ) // sanity check
      {
        foreach ( ResourceData rd in m_resources.Values )
        {
          // Only type-created entries are searched; pre-registered handles never resolve here. A
          // match whose resource has been collected returns null.
          if ( id.Equals( rd.Handle ) )
          {
            return rd.GetResourceInstanceIfLive();
          }
        }
      }

      return null;
    }

    private static void DoWork( object jobdata )
    {
      CreateResourceTaskData data = (CreateResourceTaskData)jobdata;
      data.resourceService.CreateResourceWorker(
      	data.resourceType, data.resourceTypeReference, data.usingList, data.taskId );
    }

    /// <summary>Creates the resource as data by type.  Type "MyResource" and
    /// namespace "MyNamespace" create Resource with the full type name "MyNamespace.MyResource"
    /// No assemblies need to be loaded until the resource is created.</summary>
    /// <param name="t">Resource type.</param>
    /// <returns>Resource using the System.Type argument passsed.</returns>
    public Resource CreateResource( System.Type t )
    {
      // A null type returns null rather than throwing.
      if ( t == null ) return null;

      ResourceData rd = GetCreateResourceData( t );

      // Recreates the resource when its weak reference has been collected, so repeated calls can
      // return different instances.
      return rd.GetResourceInstance();
    }

    /// <summary>Creates the resource as data by type.  Type "MyResource" and
    /// namespace "MyNamespace" create Resource with the full type name "MyNamespace.MyResource"
    /// No assemblies need to be loaded until the resource is created.</summary>
    /// <param name="t">Resource type.</param>
    /// <param name="taskId">Task ID to identify each CreateResourceAsync call
    /// made along with cancellation.</param>
    public void CreateResourceAsync( System.Type t, object taskId )
    {
      CreateResourceTaskData taskData = new CreateResourceTaskData(this, t, null, null, taskId);

      lock(userStateToLifetime.SyncRoot)
      {
        // Task ids must be unique only among tasks still pending; once a task completes or is
        // cancelled, its id can be used again.
        if ( userStateToLifetime.Contains( taskId ) )
        {
          throw new ArgumentException(
            "Task ID parameter must be unique", "taskId" );
        }

        userStateToLifetime[taskId] = taskData;
      }

      // The work runs on the ThreadPool, and its result arrives only through
      // CreateResourceCompleted.
      ThreadPool.QueueUserWorkItem( new WaitCallback( DoWork ), taskData );
    }

    /// <summary>Creates the resource as data by type.  Type "MyResource" and
    /// namespace "MyNamespace" create Resource with the full type name "MyNamespace.MyResource"
    /// No assemblies need to be loaded until the resource is created.</summary>
    /// <param name="resType">Resource type.</param>
    /// <param name="usingList">Using list used to make a full type name.</param>
    /// <returns>Resource created with the type name passsed.</returns>
    public Resource CreateResource( TypeReference resType, IEnumerable<string> usingList )
    {
      if ( resType == null ) { return null; }

      string typename = resType.TypeName;

      // Names get a "Resource" suffix: "Tree" becomes "TreeResource", and "TreeResource" is left
      // unchanged.
      if ( !typename.EndsWith( "Resource" ) )
      {
        typename += "Resource";
      }

      lock (m_preCreatedResourcesMutex)
      {
        if(m_preCreatedResources != null)
        {
          // The bare name is checked first, then each using prefix in order: with usings "A" and
          // "B", the lookup tries "TreeResource", then "A.TreeResource", then "B.TreeResource".
          // The first match wins.
          if ( m_preCreatedResources.ContainsKey( typename ) )
          {
            return m_preCreatedResources[typename].GetResourceInstance();
          }
          else
          {
            // A null usingList throws here when pre-registered resources exist and the bare name
            // missed.
            foreach ( string use in usingList )
            {
              string usedTypeName = use + "." + typename;
              if ( m_preCreatedResources.ContainsKey( usedTypeName ) )
              {
                return m_preCreatedResources[usedTypeName].GetResourceInstance();
              }
            }
          }
        }
      }

      // Pre-registered entries take priority; type lookup is reached only when none of them
      // matched.
      Type t = TypeLoader.FindType( typename, usingList );

      if ( t == null )
      {
        throw new TypeNotFoundResourceServiceException( "Type not found" );
      }

      ResourceData rd = GetCreateResourceData( t );

      return rd.GetResourceInstance();
    }

    /// <summary>Creates the resource as data by type.  Type "MyResource" and
    /// namespace "MyNamespace" create Resource with the full type name "MyNamespace.MyResource"
    /// No assemblies need to be loaded until the resource is created.</summary>
    /// <param name="resType">Resource type.</param>
    /// <param name="usingList">Using list used to make a full type name.</param>
    /// <param name="taskId">Task ID to identify each CreateResourceAsync call
    /// made along with cancellation.</param>
    public void CreateResourceAsync( TypeReference resType,
                                     IEnumerable<string> usingList, object taskId )
    {
      CreateResourceTaskData taskData =
        new CreateResourceTaskData(
          this, null, resType, usingList, taskId);

      lock(userStateToLifetime.SyncRoot)
      {
        if ( userStateToLifetime.Contains( taskId ) )
        {
          throw new ArgumentException(
            "Task ID parameter must be unique", "taskId" );
        }
        
        userStateToLifetime[taskId] = taskData;
      }

      ThreadPool.QueueUserWorkItem( new WaitCallback( DoWork ), taskData );
    }

    /// <summary>Cancel Asynchronous operations by task ID.</summary>
    /// <param name="taskId">Task Id to cance.</param>
    public void CancelAsync( Object taskId )
    {
      // The check reads the map without the lock. Removing an absent id is harmless.
      object r = userStateToLifetime[taskId];

      if ( r != null )
      {
        lock(userStateToLifetime.SyncRoot)
        {
          userStateToLifetime.Remove( taskId );
        }
      }
    }

    /// <summary>Register a Resource to be returned by a Resource Creator function.  Resource Creator functions
    /// are used for the delayed creation of resources for both wide support of functionality and optimization
    /// of memory resources.  This has no direct application in the C# version of Jalnetia since
    /// classes are not serialized to disk and therefore their complete definition is always around.</summary>
    /// <param name="fullTypename">Type name.</param>
    /// <param name="c">Method pointer.</param>
    public void RegisterResourceCreator( string fullTypename, CreateResource c )
    {
      lock (m_preCreatedResourcesMutex)
      {
        if ( m_preCreatedResources == null )
        {
          m_preCreatedResources = new Dictionary<string, ResourceData>();
        }

        // Registering a name again replaces the earlier entry, which also gives it a new Handle.
        if ( m_preCreatedResources.ContainsKey( fullTypename ) )
        {
          m_preCreatedResources.Remove( fullTypename );
        }

        ResourceData cri = new ResourceData( fullTypename, c );

        m_preCreatedResources.Add( fullTypename, cri );
      }
    }

    /// <summary>Unregisters the resource creator function for a resource.  Resource creators
    /// are optimizations.  This has no direct application in the C# version of Jalnetia since
    /// classes are not serialized to disk and therefore their complete definition is always around.</summary>
    /// <param name="fullTypename">Resource Full type name.</param>
    public void UnregisterResourceCreator( string fullTypename )
    {
      // Creators and instances share one name map, so unregistering either kind removes whatever
      // is stored under that name.
      UnregisterCreatedResource( fullTypename );
    }

    /// <summary>Registers an instance of a resource as a type.  This instance is persistent and does not
    /// get created and destroyed between frames.  If you do not want the instance to exist
    /// after the UnregisterCreatedResource has been called then update the resource at
    /// least once after the call.  An example of this would be an empty root node instance representing
    /// the root of a world.</summary>
    /// <param name="fullTypename">Type name of the resource.</param>
    /// <param name="resourceInstance">Instance of a resource type.  Must be a Resource or derrived type.</param>
    public void RegisterCreatedResource( string fullTypename, Resource resourceInstance )
    {
      lock (m_preCreatedResourcesMutex)
      {
        if ( m_preCreatedResources == null )
        {
          m_preCreatedResources = new Dictionary<string, ResourceData>();
        }

        if ( m_preCreatedResources.ContainsKey( fullTypename ) )
        {
          // The replaced entry is dropped without calling its Dispose.
          m_preCreatedResources.Remove( fullTypename );
        }
        ResourceData cri = new ResourceData( fullTypename, resourceInstance );

        m_preCreatedResources.Add( fullTypename, cri );
      }
    }

    /// <summary>Unregisters the resource instance.</summary>
    /// <param name="fullTypename">Resource Full type name.</param>
    public void UnregisterCreatedResource( string fullTypename )
    {
      lock (m_preCreatedResourcesMutex)
      {
        if ( m_preCreatedResources == null )
        {
          return;
        }
        if ( m_preCreatedResources.ContainsKey( fullTypename ) )
        {
          m_preCreatedResources.Remove( fullTypename );
        }
      }
    }

    /// <summary>Resource data block.  This data block has the Resource ID, Type, Full Type name, Instance and optionally
    /// the creator.</summary>
    private class ResourceData
    {
      private Handle m_id;
      private string m_typename;
      private Resource m_hardReference;
      private CreateResource m_resourceCreator;
      private WeakReference m_resource;
      private Type m_resourceType;

      private bool disposed = false;
      
      /// <summary>Locks instance creation</summary>
      private object m_lock = new Object();

      /// <summary>Resource Data as a resource but no Full Type Name (creator, etc.)</summary>
      /// <param name="r">Resource instance.</param>
      public ResourceData( Resource r )
      {
        if ( r == null )
          throw new ArgumentNullException( "r" );

        m_resourceType = r.GetType();
        m_resource     = new WeakReference( r );
        // Every ResourceData gets a new handle when it is constructed, and the handle never
        // changes afterward.
        m_id           = Handle.GenerateNewHandle(AppDomain.CurrentDomain);
      }

      /// <summary>Preloaded resource, resource creator delegate with the Type name argument.</summary>
      /// <param name="typename">Type name.</param>
      /// <param name="creator">Resource creator.</param>
      public ResourceData( string typename, CreateResource creator )
      {
        if ( creator == null )
          throw new ArgumentNullException( "creator" );
        
        m_resourceType    = null;
        m_resource        = new WeakReference( null );
        m_resourceCreator = creator;
        m_id              = Handle.GenerateNewHandle(AppDomain.CurrentDomain);
      }

      /// <summary>Pre-created resource contructor with Type name argument.  Hard holds onto the resource.</summary>
      public ResourceData( string typename, Resource r )
      {
        if ( r == null )
          throw new ArgumentNullException( "r" );
       
        m_typename        = typename;
        m_resourceType    = null;
        m_resource        = new WeakReference( r );
        // The strong reference keeps the registered instance from being collected, so the weak
        // reference always resolves for it.
        m_hardReference   = r;
        m_id              = Handle.GenerateNewHandle(AppDomain.CurrentDomain);
      }

      /// <summary>ResourceData Type.</summary>
      public ResourceData( System.Type t )
      {
        m_resourceType = t;
        m_resource     = new WeakReference( null );
        m_id           = Handle.GenerateNewHandle(AppDomain.CurrentDomain);
      }

      /// <summary>ResourceData constructor via TypeReference.</summary>
      public ResourceData( TypeReference typeref )
      {
        m_id = Handle.GenerateNewHandle(AppDomain.CurrentDomain);
      }

      /// <summary>Handle of the resource.</summary>
      public Handle Handle { get { return m_id; } }

      /// <summary>If the resource instance is destroyed then the resource is (re)created using
      /// either the creator function or (re)loading the assembly.</summary>
      /// <returns>Resource instance pointer, or null if it can't be created.</returns>
      public Resource GetResourceInstance()
      {
        lock ( m_lock )
        {
          Resource r = m_resource.Target as Resource;
          if ( r == null )
          {
            if ( m_resourceType != null )
            {
              System.Type[] constTypes =
                new System.Type[] {};

              // Requires a public parameterless instance constructor. If the type has none,
              // myConstructor is null and the Invoke call below throws.
              System.Reflection.ConstructorInfo myConstructor =
                m_resourceType.GetConstructor(
                System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.Instance,
                null,
                System.Reflection.CallingConventions.HasThis,
                constTypes, null );

              object[] constValues = new Object[]{};

              r = (Resource)myConstructor.Invoke(constValues);

              // The weak reference is replaced so later live checks find the new instance.
              m_resource = new WeakReference( r );
            }
            else if ( m_resourceCreator != null )
            {
              // A creator may return null; the null is stored and returned to the caller.
              r = (Resource)m_resourceCreator();

              m_resource = new WeakReference( r );
            }
          }
          // Null when the type is not set, no creator exists, and the instance has been collected.
          return r;
        }
      }

      /// <summary>If the resource instance exists return it other return null.</summary>
      /// <returns>Resource instance pointer.</returns>
      public Resource GetResourceInstanceIfLive()
      {
        // Takes no lock and never creates, so it can return null while GetResourceInstance is
        // rebuilding the resource.
        return m_resource.Target as Resource;
      }

      #region IDisposable pattern
      
      /// <summary>Destructor</summary>
      ~ResourceData() // the finalizer
      {
        Dispose( false );
      }

      /// <summary>Dispose the object.</summary>
      public void Dispose()
      {
        Dispose( true );
        GC.SuppressFinalize( this );
      }

      /// <summary>Pushes the object into Dispose Pattern</summary> 
      /// <param name="disposing">If true, deterministically releases resources. If false, then ignore.</param>
      [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
      protected virtual void Dispose( bool disposing )
      {
        if ( !disposed )
        {
          if ( disposing )
          {
            m_typename = null;
            m_resourceType = null;

            // Disposes the resource even though it came from outside, so ownership passes here at
            // registration.
            if (m_hardReference != null)
              m_hardReference.Dispose();

            m_hardReference = null;

            Resource r = m_resource.Target as Resource;
            if ( r != null )
            {
              r.Dispose();
            }
            r = null;
            // After this, any further call on the entry dereferences a null weak reference.
            m_resource =  null;
          }

          disposed = true;
        }
      }

      #endregion

    }

    /// <summary>
    /// Carries one async request to the pool thread. Exactly one of resourceType and
    /// resourceTypeReference is set by the public callers.
    /// </summary>
    private struct CreateResourceTaskData
    {
      public object taskId;
      public ResourceService resourceService;
      public System.Type resourceType;
      public TypeReference resourceTypeReference;
      public IEnumerable<string> usingList;

      public CreateResourceTaskData(
        ResourceService resourceService, System.Type resourceType,
        TypeReference resourceTypeReference, IEnumerable<string> usingList,
        object taskId)
      {
        this.resourceService      = resourceService;
        this.resourceType         = resourceType;
        this.resourceTypeReference= resourceTypeReference;
        this.usingList            = usingList;
        this.taskId               = taskId;
      }
    }
  }
}
