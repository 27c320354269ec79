/*
 * Checks that a route node copies the value carried by one node's event into a property of another
 * node, and does so only while the route is started. It also checks that an event carrying no
 * value changes nothing. Both tests get their scene from RouteToVisible, which wires source, event
 * name, target and property before attaching the route. The Runtime collection keeps these tests
 * from running in parallel with the other tests in that collection.
 */
using System;
using Jalnetia.Core;
using Jalnetia.RunStateSystem;
using Xunit;

namespace Jalnetia.Tests.Core
{
	[Collection("Runtime")]
	public class RouteTests
	{
		[Fact]
		public void RouteNodeDeliversTheEventValueUntilItStops()
		{
			using (Jalnetia.Core.Runtime runtime = Jalnetia.Core.Runtime.Create())
			{
				TextBlockNode source, target;
				// The route joins an owner that is already started, so it is expected to be
				// Started at once.
				RouteNode route = RouteToVisible("VisibilityChanged", out source, out target);
				Assert.Equal(RunState.Started, route.CurrentRunState);

				// VisibilityChanged carries false, and the route writes that value into
				// target.Visible.
				source.Visible = false;
				Assert.False(target.Visible);

				route.Stop();
				// After Stop, the true value of this change does not reach the target, so the
				// target stays false.
				source.Visible = true;
				Assert.False(target.Visible);
			}
		}

		[Fact]
		public void AnEventWithoutAValueIsNotDeliveredToAProperty()
		{
			using (Jalnetia.Core.Runtime.Create())
			{
				TextBlockNode source, target;
				RouteToVisible("Shown", out source, out target);

				// Shown carries no value, so the target keeps its own Visible, which the test
				// expects to be true.
				source.Visible = true;
				Assert.True(target.Visible);
			}
		}

		/// <summary>
		/// A started scene holding two text blocks and a route from the source's event to the target's Visible.
		/// </summary>
		static RouteNode RouteToVisible(string sourceEvent, out TextBlockNode source, out TextBlockNode target)
		{
			RunStateBase owner = new RunStateBase();
			owner.RunStateDependencies.RunStateCombiner = new StartedRunStateCombiner();
			Scene scene = new Scene(owner);
			// The owner is started before any node exists, so the route attached below joins a
			// started scene.
			owner.Start();
			source = (TextBlockNode)scene.CreateNode(typeof(TextBlockNode), "Source");
			target = (TextBlockNode)scene.CreateNode(typeof(TextBlockNode), "Target");
			RouteNode route = new RouteNode("Route");
			route.SourceNode.Value = Reference.CreateLink(source);
			route.SourceEvent = sourceEvent;
			route.TargetNode.Value = Reference.CreateLink(target);
			route.Target = "Visible";
			scene.AttachNode(route);
			scene.Root.Children.Add(Reference.CreateScene(route));
			return route;
		}
	}
}
