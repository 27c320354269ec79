using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Jalnetia.Core.Animation {
	/// <summary>
	/// A node implementing a rotation keyframe interpolation.
	/// </summary>
	[Node]
	public class RotationKeyframeNode : AnimationNode
	{
		/// <summary>
		/// Constructs a RotationKeyframe node.
		/// </summary>
		public RotationKeyframeNode()
			: this( "" )
		{
		}


		private SortedList<double, QuaternionKeyframe> m_keyframes = new SortedList<double, QuaternionKeyframe>();

		public SortedList<double, QuaternionKeyframe> Keyframes
		{
			set
			{
					m_keyframes = value;
			}	
			get
			{
				return m_keyframes;
			}
		}

		private SimpleListProperty<QuaternionKeyframe> keyframeList;
		/// <summary>
		/// A property to contain a list of keyframes of the type Node. Use this to create animations.
		/// </summary>
		[Property]
		public SimpleListProperty<QuaternionKeyframe> KeyframeList
		{
			get { return keyframeList; }
		}

		private SimpleProperty<bool> keyframesHasChanged;
		/// <summary>
		/// <para>A property indicating whether the keyframe animation might need updating.</para>
		/// <para>Internal property! Don't connect to it and do not expect it to be any specific value!</para>
		/// </summary>
		[Property]
		public SimpleProperty<bool> KeyframesHasChanged
		{
			get { return keyframesHasChanged; }
		}

		/// <summary>
		/// <para>Returns the end time of the last keyframe in the animation.</para>
		/// </summary>
		/// <returns>The end time of the whole animation</returns>
		public override double GetEndTime()
		{
			// End time is the largest key time, since SortedList keeps its values in ascending key
			// order.
			if (m_keyframes.Values.Count == 0)
			{
				return 0;
			}
			return m_keyframes.Values[m_keyframes.Values.Count - 1].Time;
		}

		private void Init()
		{
			this.keyframeList = new SimpleListProperty<QuaternionKeyframe>( this, "KeyframeList" );
			this.keyframesHasChanged = new SimpleProperty<bool>( this, "KeyframesHasChanged" );
			this.keyframesHasChanged.Value = false;
		}

		/// <summary>
		/// Handles list property changes
		/// </summary>
		protected override void OnPropertyChanged( NodePropertyChangedEventArgs e )
		{
			base.OnPropertyChanged( e );
			if ( e.PropertyName == "KeyframeList" )
			{
				// Any change to the keyframe list sets this flag; the sorted list is rebuilt only
				// in OnStart.
				keyframesHasChanged.Value = true;
			}
		}

		/// <summary>
		/// <para>Constructs a RotationKeyframe node.</para>
		/// </summary>
		/// <param name="name">The name of the Node.</param>
		public RotationKeyframeNode( string name )
		{
			this.Init();
		}

		/// <summary>
		///	<para>returns the quaternion keyframe that is associated with a time</para>
		/// </summary>
		/// <param name="time">The time of the keyframe</param>
		/// <returns>The retrieved keyframe</returns>
		public QuaternionKeyframe GetKeyframe( double time )
		{
			if( m_keyframes.ContainsKey( time ) )
			{
				return m_keyframes[time];
			}
			// A missing time returns null instead of throwing, so callers have to check the
			// result.
			Console.WriteLine( "No key was found" );
			return null;
		}

		/// <summary>
		/// Sets a keyframe at the specified keyframe's time.
		/// </summary>
		/// <param name="keyframe">The keyframe to set</param>
		public void SetKeyframe( QuaternionKeyframe keyframe )
		{
			try
			{
				// Add throws ArgumentException when the time key already exists; the catch turns
				// that into replacing the existing keyframe.
				m_keyframes.Add( keyframe.Time, keyframe );
				// A negative time shifts every keyframe so the earliest one sits at 0. Example:
				// keys at 0 and 2 plus a new key at -1 become -1→0, 0→1, 2→3.
				if( keyframe.Time < 0 )
				{
					UpdateList();
				}
			}
			catch( ArgumentException )
			{
				// This catch also runs if UpdateList throws, in which case the keyframe is written
				// again under its original time.
				m_keyframes[keyframe.Time] = keyframe;
			}
		}

		/// <summary>
		/// Static variant for an external list. It may return a new list after re-basing, so
		/// callers must use the return value rather than the list passed in.
		/// </summary>
		public static SortedList<double, QuaternionKeyframe> SetKeyframe( SortedList<double, QuaternionKeyframe> list, QuaternionKeyframe keyframe )
		{
			try
			{
				list.Add( keyframe.Time, keyframe );
				if( keyframe.Time < 0 )
				{
					list = UpdateList( list );
				}
			}
			catch( ArgumentException )
			{
				list[keyframe.Time] = keyframe;
			}
			return list;
		}

		/// <summary>
		/// Moves the keyframe at the "currentTime" to the "destinationTime".
		/// </summary>
		public void MoveKeyframe( double currentTime, double destinationTime )
		{
			// The indexer throws KeyNotFoundException when no keyframe exists at currentTime.
			int index = m_keyframes.IndexOfKey( currentTime );
			QuaternionKeyframe original = m_keyframes[currentTime];

			QuaternionKeyframe keyframe = new QuaternionKeyframe( destinationTime, original.Value, original.Tension, original.Continuity, original.Bias );

			// The keyframe is removed without rebasing and inserted at destinationTime; when the
			// moved keyframe was the first, the whole list is rebased afterwards. Example: keys
			// 0, 1, 3; moving 0 to 2 gives 1, 2, 3, rebased to 0, 1, 2.
			this.m_keyframes.Remove( currentTime );
			this.SetKeyframe( keyframe );
			if( index == 0 )
			{
				UpdateList();
			}
		}

		public static SortedList<double, QuaternionKeyframe> MoveKeyframe( SortedList<double, QuaternionKeyframe> list, double currentTime, double destinationTime )
		{
			int index = list.IndexOfKey( currentTime );
			QuaternionKeyframe original = list[currentTime];

			QuaternionKeyframe keyframe = new QuaternionKeyframe( destinationTime, original.Value, original.Tension, original.Continuity, original.Bias );

			list.Remove( currentTime );
			list = SetKeyframe( list, keyframe );
			if( index == 0 )
			{
				list = UpdateList( list );
			}

			return list;
		}

		/// <summary>
		/// Scales the time of all keyframes.
		/// </summary>
		/// <param name="factor">Scale factor. If greater than 1, the animation is slower. Between 0 and 1, animation is faster.</param>
		public void ScaleTime( double factor )
		{
			// Times are multiplied into a new list. A factor of 0 collapses all keys to time 0 and
			// the second Add throws; a negative factor reverses their order.
			SortedList<double, QuaternionKeyframe> tempList = new SortedList<double, QuaternionKeyframe>();

			for( int i = 0; i < m_keyframes.Count; i++ )
			{
				QuaternionKeyframe frameToChange = m_keyframes.Values[i];
				QuaternionKeyframe postFrame = new QuaternionKeyframe( frameToChange.Time * factor, frameToChange.Value, frameToChange.Tension, frameToChange.Continuity, frameToChange.Bias );
				tempList.Add( postFrame.Time, postFrame );
			}
			this.m_keyframes = tempList;
			// The list property is scaled too, since OnStart rebuilds the sorted keyframes from it.
			for( int i = 0; i < keyframeList.Count; i++ )
			{
				QuaternionKeyframe key = keyframeList[i];
				keyframeList[i] = new QuaternionKeyframe( key.Time * factor, key.Value, key.Tension, key.Continuity, key.Bias );
			}
		}

		/// <summary>
		/// Removes the keyframe that starts at a given time
		/// </summary>
		/// <param name="time">Time of the keyframe to remove</param>
		public void RemoveKeyframe( double time )
		{
			int index = this.m_keyframes.IndexOfKey( time );
			this.m_keyframes.Remove( time );
			// After the first keyframe is removed, times are shifted so the new first keyframe is
			// at 0. An absent time gives index -1 and changes nothing.
			if( index == 0 )
			{
				UpdateList();
			}
		}

		public static SortedList<double, QuaternionKeyframe> RemoveKeyframe( SortedList<double, QuaternionKeyframe> list, double time )
		{
			int index = list.IndexOfKey( time );
			list.Remove( time );
			if( index == 0 )
			{
				list = UpdateList( list );
			}

			return list;
		}

		/// <summary>
		/// Returns an AnimationValue according to the specified time
		/// </summary>
		/// <param name="time">Current time in the AnimationNode</param>
		/// <returns>The animation value at the given animation time</returns>
		public override object GetAnimationValue( double time )
		{
			Math.Quaternion timeValue = Interpolator.RotationInterpolation( m_keyframes, time );

			return timeValue;
		}

		public override object GetAnimationValue( double time, object relativeValue )
		{
			// Relative mode composes the captured start rotation with the interpolated rotation,
			// start first. A start value that is not a Quaternion becomes null here.
			Math.Quaternion timeValue = ( relativeValue as Math.Quaternion ) * Interpolator.RotationInterpolation( m_keyframes, time );
			return timeValue;
		}

		/// <summary>
		/// Re-bases all keyframe times so the earliest is 0, building new keyframe objects.
		/// Example: 2, 5 become 0, 3.
		/// </summary>
		private void UpdateList()
		{
			if( this.m_keyframes.Count == 0 )
				return;

			IEnumerator<KeyValuePair<double, QuaternionKeyframe>> e = this.m_keyframes.GetEnumerator();
			// SortedList enumerates in key order, so this is the earliest keyframe.
			e.MoveNext();
			QuaternionKeyframe firstKey = e.Current.Value;

			double removed = firstKey.Time;

			SortedList<double, QuaternionKeyframe> tempList = new SortedList<double, QuaternionKeyframe>();
			QuaternionKeyframe keyframe;
			foreach( QuaternionKeyframe item in this.m_keyframes.Values )
			{
				keyframe = new QuaternionKeyframe( item.Time - removed, item.Value, item.Tension, item.Continuity, item.Bias );
				tempList.Add( keyframe.Time, keyframe );
			}

			this.m_keyframes = tempList;
		}

		private static SortedList<double, QuaternionKeyframe> UpdateList( SortedList<double, QuaternionKeyframe> list )
		{
			if( list.Count == 0 )
				return list;

			IEnumerator<KeyValuePair<double, QuaternionKeyframe>> e = list.GetEnumerator();
			e.MoveNext();
			QuaternionKeyframe firstKey = e.Current.Value;

			double removed = firstKey.Time;

			SortedList<double, QuaternionKeyframe> tempList = new SortedList<double, QuaternionKeyframe>();
			QuaternionKeyframe keyframe;
			foreach( QuaternionKeyframe item in list.Values )
			{
				keyframe = new QuaternionKeyframe( item.Time - removed, item.Value, item.Tension, item.Continuity, item.Bias );
				tempList.Add( keyframe.Time, keyframe );
			}

			return tempList;
		}

		/// <summary>
		/// Sets a slower interpolation at the beginning in order to achieve a smooth start
		/// </summary>
		public static SortedList<double, QuaternionKeyframe> SetSmoothStart( SortedList<double, QuaternionKeyframe> list )
		{
			if( list.Count == 0 )
				return list;

			QuaternionKeyframe firstKey = list.Values[0];
			// A tension of 1.0 on the first key gives the eased start; time, value, continuity and
			// bias are copied unchanged.
			QuaternionKeyframe smoothKeyframe = new QuaternionKeyframe( firstKey.Time, firstKey.Value, 1.0, firstKey.Continuity, firstKey.Bias );
			list[firstKey.Time] = smoothKeyframe;

			return list;
			
		}

		public static SortedList<double, QuaternionKeyframe> SetSmoothStop( SortedList<double, QuaternionKeyframe> list )
		{
			if( list.Count == 0 )
				return list;

			QuaternionKeyframe lastKey = list.Values[list.Count - 1];
			QuaternionKeyframe smoothKeyframe = new QuaternionKeyframe( lastKey.Time, lastKey.Value, 1.0, lastKey.Continuity, lastKey.Bias );
			list[lastKey.Time] = smoothKeyframe;

			return list;
			
		}

		/// <summary>
		/// Linear search by exact double equality; it returns -1 when no keyframe has this time.
		/// </summary>
		public static int IndexOfKey( List<QuaternionKeyframe> array, double time )
		{
			int returnvalue = -1;
			for( int i = 0; i < array.Count; i++ )
			{
				if( array[i].Time == time )
					return i;
			}
			return returnvalue;
		}

		/// <summary>
		/// Rebuilds the sorted keyframes from the list property on each start. When several entries
		/// share a time, the first one wins and later ones are dropped.
		/// </summary>
		protected override bool OnStart()
		{
			m_keyframes.Clear();
			foreach( QuaternionKeyframe key in this.keyframeList )
			{
				if( !m_keyframes.ContainsKey( key.Time ) )
				{
					m_keyframes.Add( key.Time, key );
				}
			}
			return base.OnStart();
		}

	}

}

namespace Jalnetia.Core.Animation
{
	/// <summary>
	/// Argument for <see cref="SequencerNode.AnimationFinished"/> event 
	/// </summary>
	[Serializable]
	public class AnimationFinishedArgs : EventArgs
	{
		internal AnimationFinishedArgs() { }
	}

	/// <summary>
	/// Argument for the <see cref="SequencerNode.AnimationProgress"/> event
	/// </summary>
	[Serializable]
	public class AnimationProgressEventArgs : EventArgs
	{
		private double currentTime;

		/// <summary>
		/// The current time in the animation
		/// </summary>
		public double CurrentTime
		{
			get { return currentTime; }
		}

		internal AnimationProgressEventArgs( double time )
		{
			currentTime = time;
		}
	}
}

namespace Jalnetia.Core.Animation
{
	/// <summary>
	/// <para>RemoteObject for the SequencerNode</para>
	/// </summary>
	public class SequencerRemoteObject : RuntimeRemoteObject, ISequencer
	{
		/// <summary>
		/// <para>Construct a new RemoteObject to a Sequencer.</para>
		/// </summary>
		/// <param name="host">The host that should be the node this RemoteObject is attached to.</param>
		public SequencerRemoteObject( object host ) : base( host )
		{
		}

		/// <summary>
		/// Receives and re-raises event <see cref="AnimationFinished"/>
		/// </summary>
		public void AnimationFinishedReceiver( Object sender, EventArgs e )
		{
			// The cast throws InvalidCastException if the host sends any other EventArgs type.
			OnAnimationFinished( ( AnimationFinishedArgs )e );
		}

		/// <summary>
		/// Animation is finished
		/// </summary>
		public event EventHandler<AnimationFinishedArgs> AnimationFinished
		{
			add
			{
				// The host is asked to subscribe only when the first local handler is attached.
				// All later handlers share that single remote subscription.
				if( myAnimationFinishedEventHandler == null )
				{
					// Send request to host
					Invoke( System.Reflection.MethodBase.GetCurrentMethod().Name, new object[] {
						new EventHandler<AnimationFinishedArgs>( AnimationFinishedReceiver )
					} );
				}
				myAnimationFinishedEventHandler += value;
			}
			remove
			{
				// When the last local handler is removed, the host is called again with a new
				// receiver delegate under the remove accessor's name, so the host side can drop
				// the subscription.
				myAnimationFinishedEventHandler -= value;
				if( myAnimationFinishedEventHandler == null )
				{
					// Send request to host
					Invoke( System.Reflection.MethodBase.GetCurrentMethod().Name, new object[] {
						new EventHandler<AnimationFinishedArgs>( AnimationFinishedReceiver )
					} );
				}
			}
		}
		private EventHandler<AnimationFinishedArgs> myAnimationFinishedEventHandler;

		/// <summary>
		/// Raises event <see cref="AnimationFinished"/>
		/// </summary>
		protected virtual void OnAnimationFinished( AnimationFinishedArgs e )
		{
			// The handler is copied to a local first so a concurrent unsubscribe cannot make it
			// null between the check and the call.
			EventHandler<AnimationFinishedArgs> handler = myAnimationFinishedEventHandler;
			if( handler != null )
			{
				handler( this, e );
			}
		}

		/// <summary>
		/// Receives and re-raises event <see cref="AnimationProgress"/>
		/// </summary>
		public void AnimationProgressReceiver( Object sender, EventArgs e )
		{
			OnAnimationProgress( ( AnimationProgressEventArgs )e );
		}

		/// <summary>
		/// Animation progress
		/// </summary>
		public event EventHandler<AnimationProgressEventArgs> AnimationProgress
		{
			add
			{
				if( myAnimationProgressEventHandler == null )
				{
					// Send request to host
					Invoke( System.Reflection.MethodBase.GetCurrentMethod().Name, new object[] {
						new EventHandler<AnimationProgressEventArgs>( AnimationProgressReceiver )
					} );
				}
				myAnimationProgressEventHandler += value;
			}
			remove
			{
				myAnimationProgressEventHandler -= value;
				if( myAnimationProgressEventHandler == null )
				{
					// Send request to host
					Invoke( System.Reflection.MethodBase.GetCurrentMethod().Name, new object[] {
						new EventHandler<AnimationProgressEventArgs>( AnimationProgressReceiver )
					} );
				}
			}
		}
		private EventHandler<AnimationProgressEventArgs> myAnimationProgressEventHandler;

		/// <summary>
		/// Raises event <see cref="AnimationProgress"/>
		/// </summary>
		protected virtual void OnAnimationProgress( AnimationProgressEventArgs e )
		{
			EventHandler<AnimationProgressEventArgs> handler = myAnimationProgressEventHandler;
			if( handler != null )
			{
				handler( this, e );
			}
		}
	}
}

namespace Jalnetia.Core.Animation {

	///<summary>
	///<para>
	///A node that can be used as a timer to update animation values or drive
	///any kind of control that is implemented in script. Can also be used as a
	///base class for more advanced sequencers.
	///</para>
	///</summary>
	public class SequencerNode : Node, IAnimation, ISequencer, IRemotable, Core.Overlay.ITriggable
	{
		private double playTime;
		private bool isRootSequencer;
		private double currentTime;
		private bool subscribing;
		private RemoteObject remoteObject = null;

		/// <summary>
		/// For localhost communication this method returns the RemoteObject. (Used by RemoteObject)
		/// </summary>
		/// <returns>the RemoteObject of the Sequencer</returns>
		public RemoteObject RemoteObject
		{
			get { return remoteObject; }
		}

		/// <summary>
		/// <para>An event that is called whenever the animation reaches the end of the animation.</para>
		/// </summary>
		public event EventHandler<AnimationFinishedArgs> AnimationFinished;

		/// <summary>
		/// <para>An event that is called whenever the animation progresses.</para>
		/// </summary>
		public event EventHandler<AnimationProgressEventArgs> AnimationProgress;

		private ReferenceProperty animation;
		private SimpleProperty<double> duration;
		private SimpleProperty<double> offset;
		private SimpleProperty<AnimationRepeatMode> repeatMode;
		private SimpleProperty<bool> active;
		private SimpleProperty<bool> playForward;
		private SimpleProperty<double> scale;
		private ReferenceListProperty targets;
		private SimpleProperty<string> targetProperty;
		private SimpleProperty<bool> relative;
		private SimpleProperty<bool> resetsOnFinished;
		private List<object> startValue = new List<Object>();

		private void Init()
		{
			animation = new ReferenceProperty( this, "Animation" );
			duration = new SimpleProperty<double>( this, "Duration" );
			duration.Value = 0.0;
			repeatMode = new SimpleProperty<AnimationRepeatMode>( this, "RepeatMode" );
			repeatMode.Value = AnimationRepeatMode.Single;
			active = new SimpleProperty<bool>( this, "Active" );
			active.Value = true;
			offset = new SimpleProperty<double>( this, "Offset" );
			offset.Value = 0.0;
			relative = new SimpleProperty<bool>( this, "Relative" );
			relative.Value = true;
			resetsOnFinished = new SimpleProperty<bool>( this, "ResetsOnFinished" );
			resetsOnFinished.Value = true;
			scale = new SimpleProperty<double>( this, "Scale" );
			scale.Value = 1.0;
			playForward = new SimpleProperty<bool>( this, "PlayForward" );
			playForward.Value = true;
			targets = new ReferenceListProperty( this, "Targets" );

			targetProperty = new SimpleProperty<string>( this, "TargetProperty" );
		}

		/// <summary>
		/// <para>Construct a new sequencer.</para>
		/// </summary>
		/// <remarks>
		/// Note that sequencer nodes are put in an inactive state by default, and should
		/// therefore be made active after creation.
		/// </remarks>
		public SequencerNode()
			: this( "" )
		{
		}

		private string guiName = "";
		private int slotId;

		/// <summary>
		/// <para>Construct a new sequencer and sets your given name for the node.</para>
		/// </summary>
		/// <param name="name">The name of the Node.</param>
		public SequencerNode( string name )
			: base( name )
		{
			Init();
			DesiredRunState = Jalnetia.RunStateSystem.RunState.Stopped;
			remoteObject = new SequencerRemoteObject( this );
		}

		/// <summary>
		/// Returns the end time of the animation.
		/// </summary>
		public double GetEndTime()
		{
			// A sequencer with an animation reports that animation's length, which its repeat
			// mode repeats or clamps to. Without an animation it reports the latest child end,
			// each child's offset plus its length; with no children this is 0.
			if( this.Animation.Value.Target != null )
			{
				return ( ( this.Animation.Value.Target as AnimationNode ).GetEndTime() );
			}
			else
			{
				IEnumerable<SequencerNode> sequencers = getSequencerChildren();
				double highest = 0;
				foreach( SequencerNode seq in sequencers )
				{
					double currentKeyEnd = seq.Offset.Value + seq.GetEndTime();
					if( currentKeyEnd > highest )
						highest = currentKeyEnd;
				}

				return highest;
			}
		}

		/// <summary>
		/// Handles list property changes
		/// </summary>
		protected override void OnPropertyChanged( NodePropertyChangedEventArgs e )
		{
			base.OnPropertyChanged( e );
		}

		/// <summary>
		/// Captures one value per target, index-aligned with targets, so ResetToStartValues and
		/// relative animation can pair them by index. If TargetProperty is null, nothing is
		/// captured and the list stays empty.
		/// </summary>
		private void GetStartValues()
		{
			startValue.Clear();
			for( int i = 0; i < targets.Count; i++ )
			{
				if( targetProperty.Value != null )
				{
					startValue.Add( targets[i].Target.GetPropertyValueByName( targetProperty.Value ) );
				}
			}
		}

		/// <summary>
		/// Resets the targets whose start values were captured; none are captured without an
		/// animation or a TargetProperty, and targets added after capture keep their values.
		/// </summary>
		private void ResetToStartValues()
		{
			for( int i = 0; i < startValue.Count; i++ )
			{
				targets[i].Target.SetPropertyByName( targetProperty.Value, startValue[i] );
			}
		}

		/// <summary>
		/// Updates targets to a given time
		/// </summary>
		/// <param name="time">The time in the sequence to update the targets to</param>
		/// <remarks>
		/// Note that this does not require the sequencer node to be running, just active, since
		/// the purpose of this method is to make it possible to change the behaviour from 
		/// script. In particular the animation duration can be changed from script in order 
		/// to 'follow' the speed of some moving object.
		/// </remarks>
		public void UpdateTarget( double time )
		{
			// Stored first so Time and the progress event report the raw time passed in, before
			// any offset or repeat transform.
			currentTime = time;
			// Only the root checks Duration and raises the finish and progress events; nested
			// sequencers receive already-transformed times from their parent.
			if( isRootSequencer )
			{
				// Past the end, the targets are driven once more at exactly Duration so they land
				// on the final pose, then the run state is dropped to Uninitialised, which leads
				// to OnStop and may reset values.
				if( time > Duration.Value )
				{
					this.UpdateTarget( this.Duration.Value );
					this.DesiredRunState = Jalnetia.RunStateSystem.RunState.Stopped;
					if( AnimationFinished != null )
					{
						AnimationFinished( this, new AnimationFinishedArgs() );
					}
					return;
				}
				if( this.Animation.Value.Target != null )// This is not allowed for Sequence but needed for use from script
				{
					var animationTime = time - (double)this.offset;
					// Nothing is animated until the offset has elapsed; at exactly the offset time
					// the targets are not touched either.
					if( animationTime > 0 )
					{
						double animationTimeAfterRepeatTransform = GetAnimationTime( this, animationTime );
						this.AnimateTarget( animationTimeAfterRepeatTransform );
					}
				}


				IEnumerable<SequencerNode> sequencers = getSequencerChildren();
				foreach( SequencerNode s in sequencers )
				{
					// A child's offset is measured on this sequencer's clock. Children are driven
					// with the time after their own repeat transform, and a child runs this same
					// method again for its own children.
					double placement = time - (double)s.offset;
					if( placement > 0 )
					{
						double placementTime = GetAnimationTime( s, placement );
						s.UpdateTarget( placementTime );
					}

				}
				if( AnimationProgress != null )
				{
					AnimationProgress( this, new AnimationProgressEventArgs( this.currentTime ) );
				}
			}
			else
			{
				// Non-root order is the reverse of the root branch: children are updated before
				// this node's own animation, so when both write the same property, this node's
				// value wins.
				IEnumerable<SequencerNode> sequencers = getSequencerChildren();
				foreach( SequencerNode s in sequencers )
				{
					double placement = time - (double)s.offset;
					if( placement > 0 )
					{
						double placementTime = GetAnimationTime( s, placement );
						s.UpdateTarget( placementTime );
					}

				}
				if( this.Animation.Value.Target != null )// This is not allowed for Sequence but needed for use from script
				{
					// The parent has already taken this sequencer's offset off and applied its
					// scale and repeat mode, so the time is played as it comes.
					this.AnimateTarget( time );
				}
			}
		}

		/// <summary>
		/// Maps elapsed time since this sequencer's offset to a time inside the animation, applying
		/// Scale, RepeatMode and PlayForward from parameterProvider. Example: Scale 2, end time 4,
		/// elapsed 3 gives 6; Loop gives 2, PingPong gives 4 - 2 = 2 on the backward pass, Single
		/// clamps to 4.
		/// </summary>
		private double GetAnimationTime( SequencerNode parameterProvider, double animationTimeAfterStart )
		{
			// The check reads this node's Scale, while the multiplication below uses
			// parameterProvider's Scale; for a child sequencer these are different nodes.
			if( scale.Value < 0.0 )
			{
				throw new ArgumentOutOfRangeException( "The sequencer is played with an invalid speed", "Scale" );
			}
			var timeAfterStart = animationTimeAfterStart * (double)parameterProvider.Scale;
			double animationTimeAfterRepeat;
			switch( parameterProvider.RepeatMode.Value )
			{
				case AnimationRepeatMode.Single:
					if( timeAfterStart <= parameterProvider.GetEndTime() )
						return correctTime( parameterProvider, timeAfterStart );
					else
						return parameterProvider.GetEndTime();

				case AnimationRepeatMode.Loop:
					// When the end time is 0 (no keyframes, or no child sequencers), the double
					// modulo yields NaN rather than throwing.
					animationTimeAfterRepeat = timeAfterStart % parameterProvider.GetEndTime();

					return correctTime( parameterProvider, animationTimeAfterRepeat );

				case AnimationRepeatMode.PingPong:
					// Parity of the completed-cycle count: 0 for even cycles plays forward, 1 for
					// odd cycles plays backward. Example: end 4, time 9 gives Floor(2.25) = 2, so
					// parity 0 and the result is 9 % 4 = 1.
					double procedureParity = System.Math.Floor( timeAfterStart / parameterProvider.GetEndTime() ) % 2;
					if( procedureParity == 0 )
					{
						animationTimeAfterRepeat = timeAfterStart % parameterProvider.GetEndTime();

						return correctTime( parameterProvider, animationTimeAfterRepeat );
					}
					// Backward half of a ping-pong cycle. Example: end 4, time 5 gives 4 - 1 = 3.
					animationTimeAfterRepeat = parameterProvider.GetEndTime() - ( timeAfterStart % parameterProvider.GetEndTime() );

					return correctTime( parameterProvider, animationTimeAfterRepeat );

				default:
					throw new ArgumentOutOfRangeException( "animation" );
			}
		}

		/// <summary>
		/// Reverse play mirrors the time against Duration, not against the animation end time, so
		/// the two values should match for reverse play to cover the whole animation.
		/// </summary>
		private double correctTime( SequencerNode parameterProvider, double time )
		{
			if( (bool)parameterProvider.playForward )
				return time;
			else
				return (double)parameterProvider.duration - time;
		}

		/// <summary>
		/// Receives tick signal
		/// </summary>
		/// <param name="tick">Signal</param>
		protected void OnTick( object sender, TickEventArgs tick )
		{
			if( CurrentRunState == Jalnetia.RunStateSystem.RunState.Started )
			{
				// Time accumulates one frame duration per tick, so the playback rate follows the
				// simulation timer's frame duration and not wall-clock time.
				playTime = playTime + SimulationService.Instance.Timer.FrameDuration;
				UpdateTarget( playTime );
			}
		}

		/// <summary>
		/// A sequencer is root when none of its scene parents is a sequencer; only the root
		/// subscribes to ticks.
		/// </summary>
		private bool IsRootSequencer()
		{
			IEnumerable<Node> parentList = this.SceneParents;
			foreach( Node parent in parentList )
			{
				if( typeof( SequencerNode ).IsAssignableFrom( parent.GetType() ) )
				{
					return false;
				}
			}
			return true;
		}

		private Collection<SequencerNode> getSequencerChildren()
		{
			Collection<SequencerNode> list = new Collection<SequencerNode>();
			foreach( Node child in this.SceneChildren )
			{
				if( typeof( SequencerNode ).IsAssignableFrom( child.GetType() ) )
				{
					list.Add( (SequencerNode)child );
				}
			}
			return list;
		}

		/// <summary>
		/// For each target, computes the animation value at the given time (relative to the
		/// captured start value when Relative is set and start values exist) and writes it to
		/// TargetProperty.
		/// </summary>
		private void AnimateTarget( double time )
		{
			for( int i = 0; i < targets.Count; i++ )
			{
				object animationValue;
				// Relative mode is ignored when no start values were captured, so the first run
				// falls back to absolute values until GetStartValues has filled the list.
				if( relative.Value && startValue.Count > 0 )
					animationValue = ( this.Animation.Value.Target as AnimationNode ).GetAnimationValue( time, startValue[i] );
				else
					animationValue = ( this.Animation.Value.Target as AnimationNode ).GetAnimationValue( time );


				// For a Transform target, only translation and rotation come from the animation;
				// the target's current scale, scale orientation and mirroring are kept. This needs
				// the target to be a TransformNode and the animation value to be a Transform.
				if( targetProperty.Value == "Transform" )
				{
					TransformNode temp = targets[i].Target as TransformNode;
					animationValue = new Jalnetia.Math.Transform( ( animationValue as Jalnetia.Math.Transform ).Translation, ( animationValue as Jalnetia.Math.Transform ).Rotation, temp.Transform.Scale, temp.Transform.ScaleOrientation, temp.Transform.Mirrored );
				}

				targets[i].Target.SetPropertyByName( targetProperty.Value, animationValue );
			}
		}

		/// <summary>
		/// The animation node to use as a driver when the local timer is used
		/// </summary>
		[Property]
		public ReferenceProperty Animation { get { return animation; } }

		/// <summary>
		/// The duration, in seconds, of the local timer
		/// </summary>
		[Property]
		[System.ComponentModel.DefaultValue( typeof( double ), "0" )]
		public SimpleProperty<double> Duration { get { return duration; } }

		/// <summary>
		/// The start offset, in seconds, of the local timer when a sequencer is part
		/// of a hierarchy of sequencers
		/// </summary>
		[Property]
		[System.ComponentModel.DefaultValue( typeof( double ), "0" )]
		public SimpleProperty<double> Offset { get { return offset; } }

		/// <summary>
		/// The repeat mode for the local timer
		/// </summary>
		[Property]
		[System.ComponentModel.DefaultValue( typeof( AnimationRepeatMode ), "Single" )]
		public SimpleProperty<AnimationRepeatMode> RepeatMode { get { return repeatMode; } }

		/// <summary>
		/// The sequencer is active
		/// </summary>
		[Property]
		[System.ComponentModel.DefaultValue( typeof( bool ), "True" )]
		public SimpleProperty<bool> Active { get { return active; } }

		/// <summary>
		/// To play the animation in the forward/backward direction.
		/// </summary>
		[Property]
		[System.ComponentModel.DefaultValue( typeof( bool ), "True" )]
		public SimpleProperty<bool> PlayForward { get { return playForward; } }

		///<summary>
		///A variable to control the speed of the sequence. if Scale is 1 it will play with normal speed, above 1 = faster, below 1 = slower.only positive values!
		///</summary>
		[Property]
		[System.ComponentModel.DefaultValue( typeof( double ), "1" )]
		public SimpleProperty<double> Scale { get { return scale; } }

		///<summary>
		///The targets that the sequencer will drive the animation on.
		///</summary>
		[Property]
		public ReferenceListProperty Targets { get { return targets; } }

		///<summary>
		///<para>
		///A stringproperty to connect the TargetNodeName with the targetproperty is controlling.
		///For instance ("Position" or "Rotation")
		///</para>
		///</summary>
		[Property]
		public SimpleProperty<string> TargetProperty { get { return targetProperty; } }

		///<summary>
		///Display property in PropertyView.
		///</summary>
		[Property]
		public SimpleProperty<bool> Relative { get { return relative; } }

		/// <summary>
		/// <para>
		/// A boolean to enable/disable if the position should reset afterwards.
		/// If set to false, then the position will be persistent. 
		/// </para>
		/// </summary>
		[Property]
		public SimpleProperty<bool> ResetsOnFinished { get { return resetsOnFinished; } }

		/// <summary>
		/// <para>
		/// The Current time within the sequence in seconds. 
		/// </para>
		/// </summary>
		[Property]
		public double Time { get { return currentTime; } }

		/// <summary>
		/// <para>String that represents GUI name of module.</para>
		/// </summary>
		[Property]
		public string GuiName { get { return guiName; } set { guiName = value; } }

		/// <summary>
		/// <para>int that represents slot id - used as identifier when building the scene.</para>
		/// </summary>
		[Property]
		public int SlotId { get { return slotId; } set { slotId = value; } }

		/// <summary>
		/// <para>Trigger the Sequencer</para>
		/// </summary>
		public void Trig()
		{
			// Toggles between running and uninitialised, so each trigger starts or stops playback.
			if( this.DesiredRunState == Jalnetia.RunStateSystem.RunState.Started )
			{
				this.DesiredRunState = Jalnetia.RunStateSystem.RunState.Stopped;
			}
			else
			{
				this.DesiredRunState = Jalnetia.RunStateSystem.RunState.Started;
			}
		}

		/// <summary>
		/// Starts the animation if the node is active.
		/// </summary>
		/// <returns> Boolean represents completion state </returns>
		protected override Boolean OnStart()
		{
			// isRootSequencer is recomputed on every start, so moving a node in the hierarchy
			// takes effect only at the next start.
			base.OnStart();
			isRootSequencer = IsRootSequencer();
			if( isRootSequencer )
			{
				if( this.Animation.Value.Target != null )
				{
					( this.Animation.Value.Target as Jalnetia.RunStateSystem.IRunState ).DesiredRunState = Jalnetia.RunStateSystem.RunState.Started;
					// Start values are captured only at playTime 0. Resuming after a pause keeps
					// the values from before the animation moved the targets, because only OnStop
					// clears playTime.
					if( playTime == 0 )
					{
						GetStartValues();
					}
				}
				// The subscribing flag keeps the tick handler from being attached twice when the
				// node is started again without being stopped.
				if( !subscribing )
				{
					SimulationService.Instance.Tick += OnTick;
					subscribing = true;
				}
			}
			return true;
		}

		/// <summary>
		/// Suspends the animation
		/// </summary>
		/// <returns> Boolean represents completion state </returns>
		protected override Boolean OnPause()
		{
			base.OnPause();
			// A root detaches from the timer on pause; playTime is kept, so a later start resumes
			// from where it stopped.
			if( isRootSequencer )
			{
				SimulationService.Instance.Tick -= OnTick;
				subscribing = false;
				if( this.Animation.Value.Target != null )
					( this.Animation.Value.Target as Jalnetia.RunStateSystem.IRunState ).DesiredRunState = Jalnetia.RunStateSystem.RunState.Stopped;
			}
			else
			{
				this.DesiredRunState = Jalnetia.RunStateSystem.RunState.Stopped;
				if( this.Animation.Value.Target != null )
					( this.Animation.Value.Target as Jalnetia.RunStateSystem.IRunState ).DesiredRunState = Jalnetia.RunStateSystem.RunState.Stopped;
			}
			return true;
		}

		/// <summary>
		/// Stops the animation and resets it to start values if that option is set
		/// </summary>
		/// <returns> Boolean represents completion state </returns>
		protected override Boolean OnStop()
		{
			base.OnStop();
			if( this.Animation.Value.Target != null )
				( this.Animation.Value.Target as Jalnetia.RunStateSystem.IRunState ).DesiredRunState = Jalnetia.RunStateSystem.RunState.Stopped;
			if( isRootSequencer )
			{
				SimulationService.Instance.Tick -= OnTick;
				subscribing = false;
				// Reset happens before playTime is cleared, so the next start captures fresh start
				// values again.
				if( ResetsOnFinished.Value )
				{
					ResetToStartValues();
				}
				// Only the root owns the accumulated clock; non-root sequencers only clear their
				// reported time.
				this.playTime = 0;
			}
			this.currentTime = 0;
			return true;
		}
	}
}

namespace Jalnetia.Core.Animation {

	///<summary>
	///<para>A keyframe that holds a Vector3 value.</para>
	///</summary>
	[Serializable]
	public class VectorKeyframe : Keyframe, IFormattable
	{
		private Math.Vector3 m_value; 
		/// <summary>
		/// <para>Returns a Vector</para>
		/// </summary>
		public Math.Vector3 Value { get { return m_value; } }

		/// <summary>
		/// Five argument VectorKeyframe constructor.
		/// </summary>
		public VectorKeyframe( double time, Math.Vector3 value, double tension, double continuity, double bias )
			: base( time, tension, continuity, bias )
		{
			this.m_value = value;
		}

		/// <summary>
		/// For ease of constructing vector keyframes on inputs
		/// </summary>
		public VectorKeyframe( double time, Math.Vector3 value )
			: base( time )
		{
			this.m_value = value;
		}

		/// <summary>
		/// Parse
		/// </summary>
		public static new VectorKeyframe Parse( String s, IFormatProvider formatProvider )
		{
			if( s == null )
			{
				throw new ArgumentNullException( "s" );
			}
			try
			{
				//Parsing
				String[] tokens = s.Split( new Char[] { ';' }, StringSplitOptions.RemoveEmptyEntries );
				double time = double.Parse( tokens[0], formatProvider );
				String[] vectorTokens = tokens[1].Split( new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries );
				Math.Vector3 vector = new Math.Vector3( double.Parse( vectorTokens[0], formatProvider ), double.Parse( vectorTokens[1], formatProvider ), double.Parse( vectorTokens[2], formatProvider ) );

				if( tokens.Length == 3 )
				{
					//+ tension, continuity and bias as specified

					String[] tcbTokens = tokens[2].Split( new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries );
					double tension = double.Parse( tcbTokens[0], formatProvider );
					double continuity = double.Parse( tcbTokens[1], formatProvider );
					double bias = double.Parse( tcbTokens[2], formatProvider );

					return new VectorKeyframe( time, vector, tension, continuity, bias );
				}
				return new VectorKeyframe( time, vector );
			}
			catch( Exception e )
			{
				throw new Exception( "VectorKeyframe parsing exception", e );
			}
		}

		/// <summary>
		/// ToString
		/// </summary>
		public override String ToString()
		{
			return ToString( null, null );
		}

		/// <summary>
		/// ToString
		/// </summary>
		public String ToString( String s, IFormatProvider fp )
		{
			// Always writes all three segments, so Parse reads back the TCB values; with the same
			// format provider the output round-trips.
			String str =
				this.Time.ToString( fp ) + ";" +
				this.Value.X.ToString( fp ) + " " + this.Value.Y.ToString( fp ) + " " + this.Value.Z.ToString( fp ) + ";" +
				this.Tension.ToString( fp ) + " " + this.Continuity.ToString( fp ) + " " + this.Bias.ToString( fp );
			return str;
		}

	}
}
