/*
 * Exercises the scene graph without a running runtime. It covers creating nodes at the top, into a
 * child list or into a property slot, setting and finding nodes by path, validation, deletion, and
 * how reference properties track their links. Each test builds its own Scene over a new, unstarted
 * RunStateBase, so no state passes between tests. The last test shows that a reference closing a
 * cycle is refused with an exception yet left in place, so Dag validation is what reports it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalnetia.Core;
using Jalnetia.Core.Visuals;
using Jalnetia.Math;
using Jalnetia.RunStateSystem;
using Xunit;

namespace Jalnetia.Tests.Core
{
	public class SceneTests
	{
		[Fact]
		public void BuildSceneSetPropertiesFindByPathValidateAndDelete()
		{
			Scene scene = new Scene(new RunStateBase());
			GroupNode group = (GroupNode)scene.CreateNode(typeof(GroupNode), "Group");
			scene.Root.Children.Add(Reference.CreateVisualScene(group));
			TransformNode move = (TransformNode)scene.CreateNode(group.Children, typeof(TransformNode), "Move");
			VisibilityNode shown = (VisibilityNode)scene.CreateNode(move.Properties, typeof(VisibilityNode), "Shown", ReferenceType.Property);
			List<string> changes = new List<string>();
			shown.AnyPropertyChangedEvent += (sender, e) => changes.Add(e.PropertyName);

			// Slashes step down through named children, and the dot selects a property on the last
			// node. The assignment raises exactly one change, named Visible.
			scene.SetProperty("Group/Move/Shown.Visible", false);

			Assert.Equal(new[] { "Visible" }, changes);
			Assert.Equal(false, shown.GetPropertyValueByName("Visible"));
			// A path can also index a list property; here it selects the first of Group's
			// children.
			Assert.Same(move, scene.FindNodeByPath("Group.Children[0]"));
			Assert.Same(group, move.SceneParents.Single());
			Assert.True(scene.Validate(ValidateTypes.Everything).Valid);

			// A link placed in Children, a list that holds scene references, makes
			// ReferenceProperties validation fail with one error on group.
			group.Children.Add(Reference.CreateLink(shown));
			ValidationResult result = scene.Validate(ValidateTypes.ReferenceProperties);
			Assert.Equal(group, result.ValidationErrorCollection.Single().Object);

			// Deleting move clears its scene and removes its references in both directions, to
			// group above and to shown below.
			scene.DeleteNode(move);
			Assert.Null(move.Scene);
			Assert.Empty(group.SceneChildren);
			Assert.Empty(shown.SceneParents);
			// Looking up a path that no longer exists throws instead of returning null.
			Assert.Throws<NodeNotFoundNodePathException>(() => scene.FindNodeByPath("Group/Move"));
		}

		[Fact]
		public void ReferencePropertyMovesItsLinkToTheNewTarget()
		{
			Scene scene = new Scene(new RunStateBase());
			RouteNode route = (RouteNode)scene.CreateNode(typeof(RouteNode), "Route");
			Node first = scene.CreateNode(typeof(GroupNode), "First");
			Node second = scene.CreateNode(typeof(GroupNode), "Second");

			route.SourceNode.Value = Reference.CreateLink(first);
			Assert.Same(route, first.LinkParents.Single());

			// Setting by name replaces the link: first loses route as a link parent, and second
			// gains it.
			route.SetPropertyByName("SourceNode", Reference.CreateLink(second));
			Assert.Empty(first.LinkParents);
			Assert.Same(route, second.LinkParents.Single());
			Assert.Equal(typeof(Reference), route.GetPropertyValueType("SourceNode"));
		}

		[Fact]
		public void FilledReferencePropertyIsNotOverwrittenByCreateNode()
		{
			Scene scene = new Scene(new RunStateBase());
			RouteNode route = (RouteNode)scene.CreateNode(typeof(RouteNode), "Route");
			scene.CreateNode(route.TargetNode, typeof(GroupNode), "Target");

			// A reference property that already holds a node refuses a second CreateNode instead
			// of replacing the node it holds.
			Assert.Throws<NodeException>(() => scene.CreateNode(route.TargetNode, typeof(GroupNode), "Other"));
			Assert.Equal("Target", ((Node)route.TargetNode.Value).Name);
		}

		[Fact]
		public void ListPropertyChangesNotifyAndReadsAreCopies()
		{
			CoordinatesNode coordinates = new CoordinatesNode("Points");
			List<NodePropertyChangedEventArgs> changes = new List<NodePropertyChangedEventArgs>();
			coordinates.AnyPropertyChangedEvent += (sender, e) => changes.Add(e);
			// Captured so the test can check that a list change raises the visual age.
			uint age = coordinates.VisualAge;

			coordinates.SetPropertyByName("Points", new List<Vector3> { new Vector3(1, 2, 3), new Vector3(4, 5, 6) });
			// Changing the list through Points also notifies, under the same property name.
			coordinates.Points.RemoveAt(0);

			Assert.True(changes.Count > 0);
			Assert.All(changes, e => Assert.Equal("Points", e.PropertyName));
			Assert.True(coordinates.VisualAge > age);
			// Reads by name return a copy, so clearing it leaves the one remaining point, (4, 5,
			// 6), in the node.
			IList<Vector3> copy = (IList<Vector3>)coordinates.GetPropertyValueByName("Points");
			copy.Clear();
			Assert.Equal(4.0, coordinates.Points.Single().X);
		}

		[Fact]
		public void SceneCycleIsKeptAndReportedByValidation()
		{
			Scene scene = new Scene(new RunStateBase());
			GroupNode a = (GroupNode)scene.CreateNode(typeof(GroupNode), "A");
			GroupNode b = (GroupNode)scene.CreateNode(a.Children, typeof(GroupNode), "B");
			Assert.True(scene.Validate(ValidateTypes.Dag).Valid);

			// Adding A under its own child B would close a cycle. Add throws, but the next lines
			// show that the reference stays in place.
			Assert.Throws<RunStateException>(() => b.Children.Add(Reference.CreateScene(a)));

			Assert.Same(b, a.SceneParents.Single());
			Assert.Equal("Scene has Cycles", scene.Validate(ValidateTypes.Dag).ValidationErrorCollection.Single().Message);
		}
	}
}
