using System;
using System.Collections.Generic;

using Jalnetia.RunStateSystem;
using Jalnetia.Deployment;
using Jalnetia.Graphics;
using Jalnetia.Math;

using Jalnetia.Core.Navigation;
using Jalnetia.Core.Overlay;
using Jalnetia.Core.Visuals;

namespace Jalnetia.Core.Animation
{
    /// <summary>
    /// Remote object for the sequencer manager node.
    /// </summary>
    public class SequencerManagerRemoteObject : RuntimeRemoteObject, ISequencerManager
    {
        #region Construction
        //------------------------------------------------------
        // SequencerManagerRemoteObject Constructor
        //
        /// <summary>
        /// Initializes an instance of the SequencerManagerRemoteObject.
        /// </summary>
        /// <param name="host">The plugin that hosts this remote object.</param>
        //
        //------------------------------------------------------
        public SequencerManagerRemoteObject(object host) : base(host) { }
        #endregion Construction


        #region ISequencerManager Members

         //------------------------------------------------------
        //
        // ISequencerManager Methods
        //
        //------------------------------------------------------
        

        /// <summary>
        /// Execute the SyncTrigBar method on the host SequencerManagerNode.
        /// </summary>
        public void SyncTrigBar()
        {
            Invoke(System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        #endregion //ISequencerManager Members
    }

    /// <summary>
    /// Node that handles the creation of an trigger bar and manages all the sequencer nodes in a scene graph.
    /// </summary>
    public class SequencerManagerNode : GroupNode, IRemotable, ISequencerManager
    {
        #region Scene Nodes

        /// <summary>
        /// The SceneViewingNode that contains our trigger bar container.
        /// </summary>
        private NavigationNode mySceneViewingNode;

        /// <summary>
        /// The trigger bar container that we will add our trigger bar to.
        /// </summary>
        private TriggerBarContainerNode myContainer;

        /// <summary>
        /// The material to use for the "neutral" trigger bar.
        /// </summary>
        private MaterialNode myTbMaterial;

        /// <summary>
        /// The texture to use for the "neutral" trigger bar.
        /// </summary>
        private TextureNode myTbTexture;

        /// <summary>
        /// The material for the button's "idle" state.
        /// </summary>
        private MaterialNode myBnMaterial;

        /// <summary>
        /// The texture for the button's "idle" state.
        /// </summary>
        private TextureNode myBnTexture;

        /// <summary>
        /// The material for the button's "mouse down" state.
        /// </summary>
        private MaterialNode myBnMdMaterial;

        /// <summary>
        /// The texture for the button's "mouse down" state.
        /// </summary>
        private TextureNode myBnMdTexture;

        /// <summary>
        /// The material for the icon button material.
        /// </summary>
        private MaterialNode myIbnMaterial;

        /// <summary>
        /// The texture for the icon button material.
        /// </summary>
        private TextureNode myIbnTexture;

        /// <summary>
        /// The material for the icon button animation "pinned" state.
        /// </summary>
        private MaterialNode myIbnpMaterial;

        /// <summary>
        /// The texture for the icon button animation "pinned" state.
        /// </summary>
        private TextureNode myIbnpTexture;

        /// <summary>
        /// The trigger bar we'll be creating.
        /// </summary>
        private TriggerBarNode myTrigBar;

        /// <summary>
        /// We keep a reference to our TriggerBarNode so that we can check if it has been added or not.
        /// </summary>
        private Reference myTrigBarReference;
        #endregion

        /// <summary>
        /// Booelan variable to denote whether we are adding to the trigger bar because we are syncronizing with any
        /// changes to the children SequencerNodes.
        /// </summary>
        bool syncronizing = false;

        /// <summary>
        /// The remote object used to sycronize the triggerbar from a sequencer node's remote object.
        /// </summary>
        private RemoteObject remoteObject;

        /// <summary>
        /// Boolean variable set to true when the trigger bar node has been attached.
        /// </summary>
        private bool attached=false;

        //Properties

        private SimpleProperty<bool> triggerBarVisible = null;

        private SimpleProperty<TypeReference> triggerButtonImage = null;

        private SimpleProperty<TypeReference> triggerButtonImagePinned = null;

        #region Properties

        [Property]
        public SimpleProperty<bool> TriggerBarVisible
        {
            get { return triggerBarVisible; }
        }

        [Property]
        public SimpleProperty<TypeReference> TriggerButtonImage
        {
            get { return triggerButtonImage; }
        }

        [Property]
        public SimpleProperty<TypeReference> TriggerButtonImagePinned
        {
            get { return triggerButtonImagePinned; }
        }

        #endregion

        #region Construction
        //------------------------------------------------------
        // SequencerManagerNode Constructor
        //
        /// <summary>
        /// Initializes an instance of the SequencerManagerNode class.
        /// </summary>
        //
        //------------------------------------------------------
        public SequencerManagerNode()
        {
            Init();
        }
        #endregion //Construction

        //Private Initialization Funcs
        #region Private Initialization Functions
        //------------------------------------------------------
        // Init
        //
        /// <summary>
        /// Initializes the sequencer manager node
        /// </summary>
        //
        //------------------------------------------------------
        private void Init()
        {
            triggerBarVisible = new SimpleProperty<bool>(this, "TriggerBarVisible");
            remoteObject = new SequencerManagerRemoteObject(this);
            triggerButtonImage = new SimpleProperty<TypeReference>(this, "TriggerButtonImage");
            triggerButtonImagePinned = new SimpleProperty<TypeReference>(this, "TriggerButtonImagePinned");
        }
        #endregion //Private Initialization Functions


        #region SequencerManagerNode Members : Base Overrides
        //------------------------------------------------------
        //
        // SequencerManagerNode Base Method Overrides
        //
        //------------------------------------------------------

        //------------------------------------------------------
        // OnPropertyChanged
        //
        /// <summary>
        /// This function is called when a Property on this node is modified.
        /// </summary>
        //------------------------------------------------------
        protected override void OnPropertyChanged(NodePropertyChangedEventArgs e)
        {
            // Child changes are ignored unless they happen during a synchronize; other properties
            // continue below.
            if (e.PropertyName == "Children" && !syncronizing)
                return;

            //If we are showing the trigger bar, make sure it's visible, otherwise, hide it.
            if (e.PropertyName == "TriggerBarVisible")
            {
                //If the trigger bar hasn't been set up yet, do nothing.
                if (myTrigBar != null)
                {
                    // The reference is checked before being added or removed so that setting the
                    // same value twice does not change the container's children.
                    if (TriggerBarVisible.Value)
                    {
                        if (!myContainer.Children.Contains(myTrigBarReference))
                            myContainer.Children.Add(myTrigBarReference);
                    }
                    else
                    {
                        if (myContainer.Children.Contains(myTrigBarReference))
                            myContainer.Children.Remove(myTrigBarReference);
                    }
                }
            }

            if (e.PropertyName == "TriggerButtonImage")
            {
                if (myIbnTexture != null)
                {
                    myIbnTexture.Image = triggerButtonImage;
                }
            }

            if (e.PropertyName == "TriggerButtonImagePinned")
            {
                if (myIbnpTexture != null)
                {
                    myIbnpTexture.Image = triggerButtonImagePinned;
                }
            }
        }
        //------------------------------------------------------
        // OnTick
        //
        /// <summary>
        /// This function is called every tick of the simulator.
        /// </summary>
        /// <param name="sender">The Object that sent this function.</param>
        /// <param name="tick">TickEventArgs</param>
        //------------------------------------------------------
        protected void OnTick(Object sender, TickEventArgs tick)
        {
            //We don't know at design time where the SceneViewingNode will be at, so we need to constantly be
            //checking at run time if it's ready to use.
            mySceneViewingNode = (NavigationNode)Scene.FindNodeById("__SceneNavigation__");

            // The lookup repeats each tick until the node with this id exists and is running; only
            // then does the tick handler unsubscribe and build the bar.
            if (mySceneViewingNode != null)
            {
                if (mySceneViewingNode.CurrentRunState == Jalnetia.RunStateSystem.RunState.Started)
                {
                    //Once the SceneViewingNode holding the trigger bar container is up and running,
                    //We can stop checking and apply our own trigger bar.
                    SimulationService.Instance.Tick -= new EventHandler<TickEventArgs>(OnTick);

                    SetupNode();
                }
            }
        }

        /// <summary>
        /// Restores the skin nodes after the navigation node rebuilds its container, mirroring the
        /// invalidated handler below.
        /// </summary>
        private void mySceneViewingNode_TriggerBarContainerRecreatedEvent(object sender, EventArgs e)
        {
            Scene.AttachNode(myTbMaterial);
            Scene.AttachNode(myTbTexture);
            Scene.AttachNode(myBnMaterial);
            Scene.AttachNode(myBnTexture);
            Scene.AttachNode(myBnMdMaterial);
            Scene.AttachNode(myBnMdTexture);
            Scene.AttachNode(myIbnMaterial);
            Scene.AttachNode(myIbnTexture);
            Scene.AttachNode(myIbnpMaterial);
            Scene.AttachNode(myIbnpTexture);
            attached = true;
        }

        private void mySceneViewingNode_TriggerBarContainerInvalidatedEvent(object sender, EventArgs e)
        {
            Scene.DetatchNode(myTbMaterial);
            Scene.DetatchNode(myTbTexture);
            Scene.DetatchNode(myBnMaterial);
            Scene.DetatchNode(myBnTexture);
            Scene.DetatchNode(myBnMdMaterial);
            Scene.DetatchNode(myBnMdTexture);
            Scene.DetatchNode(myIbnMaterial);
            Scene.DetatchNode(myIbnTexture);
            Scene.DetatchNode(myIbnpMaterial);
            Scene.DetatchNode(myIbnpTexture);
            attached = false;
        }

        //------------------------------------------------------
        // OnStart
        //
        /// <summary>
        /// This function is called when the state of the node changes to "RunState.Started".
        /// It sets up its own tick event so that it can create the trigger bar as soon as its
        /// scene viewing node has been created.
        /// </summary>
        /// <returns>Whether or not the node succesfully entered the running state.</returns>
        //------------------------------------------------------
        protected override bool OnStart()
        {
            // The bar is built lazily from OnTick, because the navigation node may not exist or be
            // running yet.
            SimulationService.Instance.Tick += new EventHandler<TickEventArgs>(OnTick);
            return base.OnStart();
        }

        //------------------------------------------------------
        // OnStop
        //
        /// <summary>
        /// Execute the Decompose function then call the base OnStop
        /// </summary>
        //------------------------------------------------------
        protected override bool OnStop()
        {
            SimulationService.Instance.Tick -= new EventHandler<TickEventArgs>(OnTick);
            Decompose();
            return base.OnStop();
        }

        #endregion //Base Overrides

        #region SequencerManagerNode Members : Private Methods


        //------------------------------------------------------
        // Decompose
        //
        /// <summary>
        /// Create the appropriate scene re-arrangements so that we clean up and get the old look.
        /// </summary>
        //------------------------------------------------------
        private void Decompose()
        {
            // The handlers are removed before cleanup, so a later container rebuild cannot
            // reattach nodes that have been deleted.
            if (mySceneViewingNode != null)
            {
                mySceneViewingNode.TriggerBarContainerInvalidatedEvent -= new EventHandler<EventArgs>(mySceneViewingNode_TriggerBarContainerInvalidatedEvent);
                mySceneViewingNode.TriggerBarContainerRecreatedEvent -= new EventHandler<EventArgs>(mySceneViewingNode_TriggerBarContainerRecreatedEvent);
            }

            // Nodes are deleted only while attached; when the container was invalidated they are
            // only dropped here.
            if (attached == true)
            {
                //Remove the actual instances that we created so that exiting the application proceeds normally.


                if (myTbMaterial != null)
                {
                    Scene.DeleteNode(myTbMaterial);
                    myTbMaterial = null;
                }

                if (myTbTexture != null)
                {
                    Scene.DeleteNode(myTbTexture);
                    myTbTexture = null;
                }

                if (myBnMaterial != null)
                {
                    Scene.DeleteNode(myBnMaterial);
                    myBnMaterial = null;
                }
                if (myBnTexture != null)
                {
                    Scene.DeleteNode(myBnTexture);
                    myBnTexture = null;
                }

                if (myBnMdMaterial != null)
                {
                    Scene.DeleteNode(myBnMdMaterial);
                    myBnMdMaterial = null;
                }

                if (myBnMdTexture != null)
                {
                    Scene.DeleteNode(myBnMdTexture);
                    myBnMdTexture = null;
                }

                if (myIbnMaterial != null)
                {
                    Scene.DeleteNode(myIbnMaterial);
                    myIbnMaterial = null;
                }

                if (myIbnTexture != null)
                {
                    Scene.DeleteNode(myIbnTexture);
                    myIbnTexture = null;
                }
                if (myIbnpMaterial != null)
                {
                    Scene.DeleteNode(myIbnpMaterial);
                    myIbnpMaterial = null;
                }

                if (myIbnpTexture != null)
                {
                    Scene.DeleteNode(myIbnpTexture);
                    myIbnpTexture = null;
                }

                if (myTrigBar != null)
                {
                    if (myContainer != null)
                    {
                        if (myContainer.Children.Contains(myTrigBarReference))
                        {
                            myContainer.Children.Remove(myTrigBarReference);
                        }
                    }

                    // The reference is removed from the container before the node is deleted, so
                    // the container holds no reference to a deleted node.
                    Scene.DeleteNode(myTrigBar);
                    myTrigBar = null;
                    myTrigBarReference = null;
                }
            }
            else
            {
                myTbMaterial =null;
                myTbTexture = null;
                myBnMaterial = null;
                myBnTexture = null;
                myBnMdMaterial = null;
                myBnMdTexture = null;
                myIbnMaterial = null;
                myIbnTexture = null;
                myIbnpMaterial = null;
                myIbnpTexture = null;
                myTrigBar = null;
                myTrigBarReference = null;
            }
        }


        //------------------------------------------------------
        // SetupNode
        //
        /// <summary>
        /// This function sets up the trigger bar.
        /// </summary>
        //------------------------------------------------------
        private void SetupNode()
        {
            if (mySceneViewingNode != null)
            {
                // Initialize Default Skin
                AssemblyLoader.Instance.Load("Jalnetia.Core.DefaultSkin");

                // Get the trigger bar container that we'll attach our trigger bar to.
                myContainer = mySceneViewingNode.TriggerBarContainer;

                // Create the trigger bar with our textures and materials
                myTbMaterial = new MaterialNode("MyTriggerbarMaterial");
                // Each node is attached to the scene before its properties are set, and a material
                // points at its texture only once that texture is attached.
                Scene.AttachNode(myTbMaterial);
                myTbMaterial.EmissiveColor = new ColorRGB(1, 1, 1);
                myTbMaterial.DiffuseColor = myTbMaterial.EmissiveColor;
                myTbMaterial.AmbientColor = myTbMaterial.EmissiveColor;
                myTbMaterial.SpecularColor = myTbMaterial.EmissiveColor;

                myTbTexture = new TextureNode("MyTriggerbarTexture");
                Scene.AttachNode(myTbTexture);
                myTbTexture.Image = new TypeReference("Jalnetia.Core.DefaultSkin.trigbar_bgResource");
                myTbMaterial.DiffuseTexture.Value = new NodeReferenceValue(myTbTexture, ReferenceType.Scene, ReferenceType.Visual);

                myBnMaterial = new MaterialNode("MyButtonMaterial");
                Scene.AttachNode(myBnMaterial);
                myBnMaterial.EmissiveColor = new ColorRGB(1, 1, 1);
                myBnMaterial.DiffuseColor = myBnMaterial.EmissiveColor;
                myBnMaterial.AmbientColor = myBnMaterial.EmissiveColor;
                myBnMaterial.SpecularColor = myBnMaterial.EmissiveColor;

                myBnTexture = new TextureNode("MyButtonTexture");
                Scene.AttachNode(myBnTexture);
                myBnTexture.Image = new TypeReference("Jalnetia.Core.DefaultSkin.button_idleResource");
                myBnMaterial.DiffuseTexture.Value = new NodeReferenceValue(myBnTexture, ReferenceType.Scene, ReferenceType.Visual);


                myBnMdMaterial = new MaterialNode("MyButtonMdMaterial");
                Scene.AttachNode(myBnMdMaterial);
                myBnMdMaterial.EmissiveColor = new ColorRGB(1, 1, 1);
                myBnMdMaterial.DiffuseColor = myBnMdMaterial.EmissiveColor;
                myBnMdMaterial.AmbientColor = myBnMdMaterial.EmissiveColor;
                myBnMdMaterial.SpecularColor = myBnMdMaterial.EmissiveColor;

                myBnMdTexture = new TextureNode("MyButtonMdTexture");
                Scene.AttachNode(myBnMdTexture);
                myBnMdTexture.Image = new TypeReference("Jalnetia.Core.DefaultSkin.button_pressedResource");
                myBnMdMaterial.DiffuseTexture.Value = new NodeReferenceValue(myBnMdTexture, ReferenceType.Scene, ReferenceType.Visual);


                myIbnMaterial = new MaterialNode("MyIconButtonMaterial");
                Scene.AttachNode(myIbnMaterial);
                myIbnMaterial.EmissiveColor = new ColorRGB(1, 1, 1);
                myIbnMaterial.DiffuseColor = myIbnMaterial.EmissiveColor;
                myIbnMaterial.AmbientColor = myIbnMaterial.EmissiveColor;
                myIbnMaterial.SpecularColor = myIbnMaterial.EmissiveColor;

                myIbnTexture = new TextureNode("MyIconButtonTexture");
                Scene.AttachNode(myIbnTexture);
                // This assigns the property object itself, while the pinned texture below uses its
                // Value.
                myIbnTexture.Image = triggerButtonImage;
                myIbnMaterial.DiffuseTexture.Value = new NodeReferenceValue(myIbnTexture, ReferenceType.Scene, ReferenceType.Visual);

                myIbnpMaterial = new MaterialNode("MyIconButtonPinnedMaterial");
                Scene.AttachNode(myIbnpMaterial);
                myIbnpMaterial.EmissiveColor = new ColorRGB(1, 1, 1);
                myIbnpMaterial.DiffuseColor = myIbnpMaterial.EmissiveColor;
                myIbnpMaterial.AmbientColor = myIbnpMaterial.EmissiveColor;
                myIbnpMaterial.SpecularColor = myIbnpMaterial.EmissiveColor;

                myIbnpTexture = new TextureNode("MyIconButtonPinnedTexture");
                Scene.AttachNode(myIbnpTexture);
                myIbnpTexture.Image = triggerButtonImagePinned.Value;
                myIbnpMaterial.DiffuseTexture.Value = new NodeReferenceValue(myIbnpTexture, ReferenceType.Scene, ReferenceType.Visual);

                myTrigBar = new TriggerBarNode();
                // At most nine buttons with 14-point black text.
                myTrigBar.MaxNumButtons.Value = 9;
                myTrigBar.ButtonFontSize.Value = 14;
                myTrigBar.ButtonTextColor.Value = new ColorRGBA(0, 0, 0, 1);
                myTrigBar.Material.Value = new NodeReferenceValue(myTbMaterial, ReferenceType.Scene, ReferenceType.Visual);
                myTrigBar.ButtonMaterial.Value = new NodeReferenceValue(myBnMaterial, ReferenceType.Scene, ReferenceType.Visual);
                myTrigBar.ButtonMousedownMaterial.Value = new NodeReferenceValue(myBnMdMaterial, ReferenceType.Scene, ReferenceType.Visual);
                myTrigBar.IconButtonMaterial.Value = new NodeReferenceValue(myIbnMaterial, ReferenceType.Scene, ReferenceType.Visual);
                myTrigBar.IconButtonPinnedMaterial.Value = new NodeReferenceValue(myIbnpMaterial, ReferenceType.Scene, ReferenceType.Visual);
                myTrigBar.Visible.Value = true;

                // Subscribed before the bar is attached, so a container rebuild that follows is
                // handled.
                mySceneViewingNode.TriggerBarContainerInvalidatedEvent += new EventHandler<EventArgs>(mySceneViewingNode_TriggerBarContainerInvalidatedEvent);
                mySceneViewingNode.TriggerBarContainerRecreatedEvent += new EventHandler<EventArgs>(mySceneViewingNode_TriggerBarContainerRecreatedEvent);

                Scene.AttachNode(myTrigBar);
                myTrigBarReference = Reference.CreateVisualScene(myTrigBar);

                // Bars hidden at setup are not added here and are added later when
                // TriggerBarVisible changes.
                if (TriggerBarVisible.Value && !myContainer.Children.Contains(myTrigBarReference))
                {
                    myContainer.Children.Add(myTrigBarReference);
                }

                attached = true;

                //call this to ensure that the trigger bar is synced with its SequencerNode children.
                SyncTrigBar();
            }
        }

        #endregion //SequencerManagerNode Privates

        #region SequencerManagerNode Members : ISequencerManager Members
        //------------------------------------------------------
        //
        // SequencerManagerNode Members : ISequencerManager Methods
        // 
        //------------------------------------------------------

        //------------------------------------------------------
        // SyncTrigBar
        //
        /// <summary>
        /// Remove all the reference's no longer in our children list from the trigger bar, 
        /// and add any missing children.
        /// </summary>
        //
        //------------------------------------------------------
        public void SyncTrigBar()
        {
            // Does nothing until SetupNode has created the bar, which is why SetupNode calls this
            // at its end.
            if (myTrigBar == null)
                return;

            bool found = false;

            //add missing references
            foreach (Reference refer in Children)
            {
                if (refer.Target as SequencerNode != null)
                {
                    found = false;
                    foreach (Reference refer2 in myTrigBar.Triggables)
                    {
                        if (refer2.Target == refer.Target)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        // A clone is stored so the bar does not share the Reference instance held
                        // in Children.
                        myTrigBar.Triggables.Add((Reference)refer.Clone()); 
                    }
                }
            }

            //remove old references
            List<Reference> tempReferences = new List<Reference>();
            // Stale references are gathered first and removed afterwards, because removing inside
            // the foreach would invalidate the enumeration.
            foreach (Reference refer in myTrigBar.Triggables)
            {
                found = false;
                foreach (Reference refer2 in Children)
                {
                    if (refer.Target == refer2.Target)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    tempReferences.Add(refer);
                }
            }
            foreach (Reference refer in tempReferences)
            {
                myTrigBar.Triggables.Remove(refer);
            }
        }



      

        //------------------------------------------------------
        // RemoteObject
        //
        //------------------------------------------------------
        public RemoteObject RemoteObject
        {
            get { return remoteObject; }
        }

        #endregion //SequencerManagerNode Members : ISequencerManager Members
    }
}
