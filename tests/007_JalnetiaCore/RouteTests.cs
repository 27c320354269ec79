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
				RunStateBase owner = new RunStateBase();
				owner.RunStateDependencies.RunStateCombiner = new StartedRunStateCombiner();
				Scene scene = new Scene(owner);
				owner.Start();
				TextBlockNode source = (TextBlockNode)scene.CreateNode(typeof(TextBlockNode), "Source");
				TextBlockNode target = (TextBlockNode)scene.CreateNode(typeof(TextBlockNode), "Target");
				RouteNode route = new RouteNode("Route");
				route.SourceNode.Value = Reference.CreateLink(source);
				route.SourceEvent = "VisibilityChanged";
				route.TargetNode.Value = Reference.CreateLink(target);
				route.Target = "Visible";
				scene.AttachNode(route);
				scene.Root.Children.Add(Reference.CreateScene(route));
				Assert.Equal(RunState.Started, route.CurrentRunState);

				source.Visible = false;
				Assert.False(target.Visible);

				route.Stop();
				source.Visible = true;
				Assert.False(target.Visible);
			}
		}
	}
}
