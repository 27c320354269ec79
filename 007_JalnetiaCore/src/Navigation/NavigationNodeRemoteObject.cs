using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Serialization.Formatters;

using log4net;

using Jalnetia.Configuration;
using Jalnetia.Deployment;
using Jalnetia.Graphics;
using Jalnetia.Input;
using Jalnetia.Math;
using Jalnetia.Timing;

namespace Jalnetia.Core.Navigation
{
	/// <summary>
	/// Forwards navigation node calls and events to the remote runtime object.
	/// </summary>
	public class NavigationNodeRemoteObject : RuntimeRemoteObject, Jalnetia.Core.Navigation.INavigationNode
	{
		/// <summary>
		/// The host is handed to the base class, which performs every Invoke; this class holds no
		/// other state than the local subscriber lists.
		/// </summary>
		public
		NavigationNodeRemoteObject(
			object	host)
			:
			base(host)
		{
		
		}//NavigationNodeRemoteObject

		private EventHandler
		<
			Jalnetia.Core.Navigation.NavigationEventArgs
		>
		myNavigatedEventEventHandler;
		
		/// <summary>
		/// Relay target for the remote NavigatedEvent. Declared with plain EventArgs, so the cast
		/// fails if anything other than NavigationEventArgs arrives.
		/// </summary>
		private void
		NavigatedEventReceiver(
			object sender, 
			EventArgs e)
		{
			this.OnNavigatedEvent((Jalnetia.Core.Navigation.NavigationEventArgs)e);
		}

		/// <summary>
		/// Fired after camera move into position is finished.
		/// </summary>
		public event EventHandler
		<
			Jalnetia.Core.Navigation.NavigationEventArgs
		>
		NavigatedEvent
		{
			// Invoke is passed the name of this accessor method, so the remote call is routed by
			// that name; renaming or inlining the accessor changes what is called remotely.
			add
			{
				// The remote side gets only one relay handler per event, registered when the first
				// local subscriber arrives. Further local subscribers are combined locally and
				// cost no remote call.
				if (myNavigatedEventEventHandler ==null) 
					this.Invoke(
						MethodBase.GetCurrentMethod().Name, 
						new object[]{
							new
							EventHandler<Jalnetia.Core.Navigation.NavigationEventArgs>(this.NavigatedEventReceiver)
						});						
				// Combining after the remote registration means a failing Invoke throws before the
				// subscriber is recorded, leaving the local list unchanged.
				this.myNavigatedEventEventHandler = 
					(EventHandler
					<
						Jalnetia.Core.Navigation.NavigationEventArgs
					>)
					Delegate.Combine(this.myNavigatedEventEventHandler, value);
			}//add
			// The local list is updated before the null check, so the remote detach happens only
			// after the last subscriber has actually been removed.
			remove
			{
				
				this.myNavigatedEventEventHandler = 
					(EventHandler
					<
						Jalnetia.Core.Navigation.NavigationEventArgs
					>)
					Delegate.Remove(this.myNavigatedEventEventHandler, value);
				// Once the last local subscriber is gone, the relay handler is detached remotely
				// by passing a new delegate for the same receiver method. Removing a handler that
				// was never added still reaches this check and sends the remote removal again if
				// the list is empty.
				if (myNavigatedEventEventHandler == null) 
					this.Invoke(
						MethodBase.GetCurrentMethod().Name, 
						new object[]{
							new
							EventHandler<Jalnetia.Core.Navigation.NavigationEventArgs>(this.NavigatedEventReceiver)
						});											
			}//remove
		}
		
		/// <summary>
		/// Raised on whatever thread the relay receiver is called on; subscribers run synchronously
		/// in the order they were added.
		/// </summary>
		protected virtual void 
		OnNavigatedEvent(
			Jalnetia.Core.Navigation.NavigationEventArgs	e)
		{
			// Make a temporary copy of the event to avoid possibility of
			// a race condition if the last subscriber unsubscribes
			// immediately after the null check and before the event is raised.
			EventHandler<Jalnetia.Core.Navigation.NavigationEventArgs>	handler = 
				this.myNavigatedEventEventHandler;
			
			// Event will be null if there are no subscribers
			if (handler != null)
			{   
				// Use the () operator to raise the event.
				handler(this, e);
			}	

		}//OnNavigatedEvent
	
		private EventHandler
		<
			Jalnetia.Core.Navigation.NavigationEventArgs
		>
		myNavigatingEventEventHandler;
		
		/// <summary>
		/// Same relay pattern as NavigatedEventReceiver; the cast requires the remote side to send
		/// NavigationEventArgs.
		/// </summary>
		private void
		NavigatingEventReceiver(
			object sender, 
			EventArgs e)
		{
			this.OnNavigatingEvent((Jalnetia.Core.Navigation.NavigationEventArgs)e);
		}
		
		/// <summary>
		/// Fired  at the beginning of all navigation commands that cause motion
		/// </summary>
		public event EventHandler
		<
			Jalnetia.Core.Navigation.NavigationEventArgs
		>
		NavigatingEvent
		{
			add
			{
				// Registers the single remote relay only for the first local subscriber.
				if (myNavigatingEventEventHandler ==null) 
					this.Invoke(
						MethodBase.GetCurrentMethod().Name, 
						new object[]{
							new
							EventHandler<Jalnetia.Core.Navigation.NavigationEventArgs>(this.NavigatingEventReceiver)
						});		
				
				this.myNavigatingEventEventHandler = 
					(EventHandler
					<
						Jalnetia.Core.Navigation.NavigationEventArgs
					>)
					Delegate.Combine(this.myNavigatingEventEventHandler, value);
			}//add
			remove
			{
				
				this.myNavigatingEventEventHandler = 
					(EventHandler
					<
						Jalnetia.Core.Navigation.NavigationEventArgs
					>)
					Delegate.Remove(this.myNavigatingEventEventHandler, value);
				// Detaches the remote relay only when no local subscribers remain.
				if (myNavigatingEventEventHandler == null) 
					this.Invoke(
						MethodBase.GetCurrentMethod().Name, 
						new object[]{
							new
							EventHandler<Jalnetia.Core.Navigation.NavigationEventArgs>(this.NavigatingEventReceiver)
						});		
			}//remove
		}
		
		protected virtual void 
		OnNavigatingEvent(
			Jalnetia.Core.Navigation.NavigationEventArgs	e)
		{
			// Make a temporary copy of the event to avoid possibility of
			// a race condition if the last subscriber unsubscribes
			// immediately after the null check and before the event is raised.
			EventHandler<Jalnetia.Core.Navigation.NavigationEventArgs>	handler = 
				this.myNavigatingEventEventHandler;
			
			// Event will be null if there are no subscribers
			if (handler != null)
			{   
				// Use the () operator to raise the event.
				handler(this, e);
			}
	
		}//OnNavigatingEvent
	
		
		private EventHandler
		<
			Jalnetia.Core.Navigation.CycleNavModeEventArgs
		>
		myModeCycledEventEventHandler;
		
		/// <summary>
		/// Unlike the navigation receivers, this one is typed to CycleNavModeEventArgs, so no cast
		/// is needed before re-raising.
		/// </summary>
		private void
		ModeCycledEventReceiver(
			object sender, 
			Jalnetia.Core.Navigation.CycleNavModeEventArgs e)
		{
			this.OnModeCycledEvent(e);
		}
		
		/// <summary>
		/// Fired when the navigation mode is cycled
		/// </summary>
		public event EventHandler
		<
			Jalnetia.Core.Navigation.CycleNavModeEventArgs
		>
		ModeCycledEvent
		{
			add
			{
				// Registers the single remote relay only for the first local subscriber.
				if (myModeCycledEventEventHandler ==null) 
					this.Invoke(
						MethodBase.GetCurrentMethod().Name, 
						new object[]{
							new
							EventHandler<Jalnetia.Core.Navigation.CycleNavModeEventArgs>(
								this.ModeCycledEventReceiver)
						});		
				
				this.myModeCycledEventEventHandler = 
					(EventHandler
					<
						Jalnetia.Core.Navigation.CycleNavModeEventArgs
					>)
					Delegate.Combine(this.myModeCycledEventEventHandler, value);
			}//add
			remove
			{
				
				this.myModeCycledEventEventHandler = 
					(EventHandler
					<
						Jalnetia.Core.Navigation.CycleNavModeEventArgs
					>)
					Delegate.Remove(this.myModeCycledEventEventHandler, value);
				// Detaches the remote relay only when no local subscribers remain.
				if (myModeCycledEventEventHandler == null) 
					this.Invoke(
						MethodBase.GetCurrentMethod().Name, 
						new object[]{
							new
							EventHandler<Jalnetia.Core.Navigation.CycleNavModeEventArgs>(
								this.ModeCycledEventReceiver)
						});		
			}//remove
		}
		
		protected virtual void 
		OnModeCycledEvent(
			Jalnetia.Core.Navigation.CycleNavModeEventArgs	e)
		{
			// Make a temporary copy of the event to avoid possibility of
			// a race condition if the last subscriber unsubscribes
			// immediately after the null check and before the event is raised.
			EventHandler<Jalnetia.Core.Navigation.CycleNavModeEventArgs>	handler = 
				this.myModeCycledEventEventHandler;
			
			// Event will be null if there are no subscribers
			if (handler != null)
			{   
				// Use the () operator to raise the event.
				handler(this, e);
			}
		
		}//OnModeCycledEvent
	
		/// <summary>
		/// Restore a saved camera position
		/// </summary>
		/// <param name="aSlotId">id of the camera slot to restore</param>
		
		public void SetSavedCameraPosition(int aSlotId)
		{	this.Invoke(MethodBase.GetCurrentMethod().Name, new object[]{aSlotId});
		
		}//SetSavedCameraPosition
	
		/// <summary>
		/// Moves the camera to a new position.
		/// </summary>
		/// <param name="aTransform">a new camera position</param>
		/// <param name="aSendEventsFlag">true to raise Navigat* events to subscribers</param>
		
		public void
		SetCameraPosition(
			Jalnetia.Math.Transform	aTransform,
			bool				aSendEventsFlag)
		{	this.Invoke(MethodBase.GetCurrentMethod().Name, new object[]{aTransform,aSendEventsFlag});
		
		}//SetCameraPosition
	
		/// <summary>
		/// Called after a preview orbit point has been chosen
		/// </summary>
		public void
		SyncTrigBar()
		{	this.Invoke(MethodBase.GetCurrentMethod().Name, new object[]{});
		
		}//SyncTrigBar
			
		/// <summary>
		/// Called when a new orbit point is set from a preview.
		/// </summary>
		public void
		SetNewOrbitPoint()
		{	this.Invoke(MethodBase.GetCurrentMethod().Name, new object[]{});
		
		}//SetNewOrbitPoint
		
		/// <summary>
		/// Called when the verb has a new RuntimeOrbitPoint to preview
		/// </summary>
		public void
		PreviewRuntimeOrbitPoint()
		{	this.Invoke(MethodBase.GetCurrentMethod().Name, new object[]{});
		
		}//PreviewRuntimeOrbitPoint
	
		/// <summary>
		/// Show or remove visual overlays such as the inertial navigator controller
		/// </summary>
		/// <param name="aFlag">true to hide the overlays</param>
	
		public void	
		HideOverlays(
			bool	aFlag)
		{	this.Invoke(MethodBase.GetCurrentMethod().Name, new object[]{aFlag});
		
		}//HideOverlays
	
		/// <summary>
		/// Called when a Spin command is received.
		/// </summary>
		public void	
		Spin()
		{	this.Invoke(MethodBase.GetCurrentMethod().Name, new object[]{});
		
		}//Spin
	
		/// <summary>
		/// the normalized up vector
		/// </summary>
		
		public Vector3
		GetNormalizedUpVector()
		{	return ((Jalnetia.Math.Vector3)this.Invoke(MethodBase.GetCurrentMethod().Name, new object[]{}));
		
		}//GetNormalizedUpVector

		/// <summary>
		/// The normalized direction vector
		/// </summary>
	
		public Vector3
		GetNormalizedDirectionVector()
		{	return ((Jalnetia.Math.Vector3)this.Invoke(MethodBase.GetCurrentMethod().Name, new object[]{}));
		
		}//GetNormalizedDirectionVector
	
		/// <summary>
		/// Get the normalized right vector
		/// </summary>
		/// <returns>normalized right</returns>
	
		public Jalnetia.Math.Vector3
		GetNormalizedRightVector()
		{	return ((Jalnetia.Math.Vector3)this.Invoke(MethodBase.GetCurrentMethod().Name, new object[]{}));
		
		}//GetNormalizedRightVector
	
		/// <summary>
		/// Gets the current orbiter rho
		/// </summary>
		/// <returns>current rho</returns>
	
		public double	
		GetCurrentRho()
		{	return ((double)this.Invoke(MethodBase.GetCurrentMethod().Name, new object[]{}));
		
		}//GetCurrentRho
	
		/// <summary>
		/// Gets the current orbiter radius
		/// </summary>
		/// <returns>current orbiter radius</returns>
	
		public double	
		GetCurrentRadius()
		{	return ((double)this.Invoke(MethodBase.GetCurrentMethod().Name, new object[]{}));
		
		}//GetCurrentRadius
	
	}//NavigationNodeRemoteObject
}//Jalnetia.Core.Navigation
