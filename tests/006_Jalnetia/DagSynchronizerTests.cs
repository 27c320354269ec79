using System;
using System.Collections.Generic;
using Jalnetia.Dag;
using Xunit;

namespace Jalnetia.Tests.Base
{
	public class DagSynchronizerTests
	{
		class N : DagNode, IComparable
		{
			public readonly string Name;
			public N(string name, params N[] children)
			{
				Name = name;
				foreach (N c in children)
					AddChild("c", c);
			}
			public int CompareTo(object o) { return string.CompareOrdinal(Name, ((N)o).Name); }
			public override DagNode CreateRight() { return new N(Name); }
		}

		class Sync : DagSynchronizer
		{
			public readonly DagEdit Edit = new DagEdit();
			protected override IDagEdit DagEdit { get { return Edit; } }
			public DagNode Right { get { return InternalDagRoot; } }
		}

		static string Names(DagNode node)
		{
			var names = new List<string>();
			foreach (N n in node.GetChildrenList("c").Keys)
				names.Add(n.Name);
			return string.Join(",", names);
		}

		static int[] Counts(ISynchronizerDiagnostics d)
		{
			int[] counts = { d.CreateCount, d.DeleteCount, d.AddChildCount, d.RemoveChildCount, d.SyncCount };
			d.ResetCounters();
			return counts;
		}

		[Fact]
		public void SynchronizeCreatesThenEditsOnlyTheDifferences()
		{
			var sync = new Sync();
			var shared = new N("s");
			sync.Synchronize(new N("r", new N("a", shared), new N("b", shared)));

			Assert.Equal("a,b", Names(sync.Right));
			DagNode rightA = (DagNode)sync.Right.GetChildrenList("c").GetKey(0);
			DagNode rightB = (DagNode)sync.Right.GetChildrenList("c").GetKey(1);
			Assert.Same(rightA.GetChildrenList("c").GetKey(0), rightB.GetChildrenList("c").GetKey(0));
			Assert.Equal(new[] { 3, 0, 4, 0, 4 }, Counts(sync.Edit));

			sync.Synchronize(new N("r", new N("b", new N("s")), new N("c")));

			Assert.Equal("b,c", Names(sync.Right));
			Assert.Equal(new[] { 1, 1, 1, 1, 4 }, Counts(sync.Edit));
		}
	}
}
