/*
 * Tests of the run state system. Each root has no parents and a StartedRunStateCombiner; each
 * child depends on the run states it is given. The tests check that a child follows its parent's
 * start, pause and stop and raises its events in order. They check that a transition is not made
 * when it goes above the parents, when OnStart refuses it, or when the dependencies form a cycle.
 * They also check what the combiners and RunStateUtils return.
 */
using System.Collections.Generic;
using Jalnetia.RunStateSystem;
using Xunit;

namespace Jalnetia.Tests.Base
{
	public class RunStateTests
	{
		static RunStateBase Root()
		{
			var root = new RunStateBase();
			root.RunStateDependencies.RunStateCombiner = new StartedRunStateCombiner();
			return root;
		}

		static RunStateBase Child(params IRunState[] parents)
		{
			var child = new RunStateBase();
			foreach (IRunState p in parents)
				child.RunStateDependencies.Add(p);
			return child;
		}

		/// <summary>
		/// OnStart returning false leaves Start without effect: the state stays Stopped and nothing
		/// is thrown.
		/// </summary>
		class Refusing : RunStateBase
		{
			protected override bool OnStart() { return false; }
		}

		[Fact]
		public void ChildFollowsParentThroughStartPauseStopAndRaisesEvents()
		{
			RunStateBase root = Root(), child = Child(root);
			var events = new List<string>();
			child.RunStateChanged += (s, e) => events.Add("changed:" + e.fromState + ">" + e.toState);
			child.Started += (s, e) => events.Add("started");
			child.Paused += (s, e) => events.Add("paused");
			child.Stopped += (s, e) => events.Add("stopped");

			root.Start();
			Assert.Equal(RunState.Started, child.CurrentRunState);
			root.Pause();
			Assert.Equal(RunState.Paused, child.CurrentRunState);
			root.Stop();
			Assert.Equal(RunState.Stopped, child.CurrentRunState);
			// Each RunStateChanged comes before the matching Started, Paused or Stopped event.
			Assert.Equal(new[] { "changed:Stopped>Started", "started", "changed:Started>Paused", "paused", "changed:Paused>Stopped", "stopped" }, events);
		}

		[Fact]
		public void TransitionsAboveParentsOrRefusedByHookOrCyclicAreNotMade()
		{
			RunStateBase root = Root(), child = Child(root);
			root.Pause();
			// With root Paused, the child may not go above it, so Start throws and the child stays
			// Paused.
			Assert.Throws<RunStateException>(() => child.Start());
			Assert.Equal(RunState.Paused, child.CurrentRunState);
			// The Try forms tell whether the state asked for was reached.
			Assert.False(child.TryStart());
			Assert.True(root.TryStart());

			var refusing = new Refusing();
			refusing.RunStateDependencies.RunStateCombiner = new StartedRunStateCombiner();
			refusing.Start();
			Assert.Equal(RunState.Stopped, refusing.CurrentRunState);
			Assert.False(refusing.TryStart());

			RunStateBase cycleRoot = Root(), a = Child(cycleRoot), b = Child(a);
			// a and b now depend on each other, so starting cycleRoot throws.
			a.RunStateDependencies.Add(b);
			Assert.Throws<RunStateException>(() => cycleRoot.Start());
		}

		[Fact]
		public void CombinersTakeWeakestOrStrongestParent()
		{
			RunStateBase started = Root(), paused = Root();
			started.Start();
			paused.Pause();
			RunStateBase child = Child(started, paused);
			// The child is made after its parents changed, so it is reevaluated by hand. With one
			// Started and one Paused parent it becomes Paused.
			child.RevaluateCurrentRunState(new Visited());

			Assert.Equal(RunState.Paused, child.CurrentRunState);
			Assert.Equal(RunState.Started, RunStateUtils.Max(new IRunState[] { started, paused }));
			// Min of no run states gives Stopped.
			Assert.Equal(RunState.Stopped, RunStateUtils.Min(new IRunState[0]));
		}
	}
}
