/*
 * Checks DagSynchronizer, which keeps its own right-hand copy of a DAG of N nodes up to date and
 * reports each edit through a DagEdit. N nodes are equal by name, so a freshly built tree matches
 * the nodes of the previous one, and CreateRight makes the childless copy that the synchronizer
 * then fills. Text prints a tree as nested fields. Counts reads the create, delete, add-child,
 * remove-child and sync counters and then resets them, so each check sees only the edits of the
 * last pass.
 */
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
			/// <summary>
			/// Children given without a field go under the field "c".
			/// </summary>
			public N(string name, params N[] children) : this(name, "c", children) { }
			public N(string name, string field, params N[] children)
			{
				Name = name;
				foreach (N c in children)
					AddChild(field, c);
			}
			public int CompareTo(object o) { return string.CompareOrdinal(Name, ((N)o).Name); }
			public override bool Equals(object o) { return o is N && ((N)o).Name == Name; }
			public override int GetHashCode() { return Name.GetHashCode(); }
			public override DagNode CreateRight() { return new N(Name); }
		}

		class Sync : DagSynchronizer
		{
			public readonly DagEdit Edit = new DagEdit();
			protected override IDagEdit DagEdit { get { return Edit; } }
			public DagNode Right { get { return InternalDagRoot; } }
		}

		static string Text(DagNode node)
		{
			var fields = new List<string>();
			foreach (string field in node.GetChildrenFields().Keys)
			{
				var names = new List<string>();
				foreach (DagNode c in node.GetChildrenList(field).Keys)
					names.Add(Text(c));
				if (names.Count > 0)
					fields.Add(field + ":[" + string.Join(" ", names) + "]");
			}
			return ((N)node).Name + (fields.Count > 0 ? "{" + string.Join(",", fields) + "}" : "");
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

			Assert.Equal("r{c:[a{c:[s]} b{c:[s]}]}", Text(sync.Right));
			DagNode rightA = (DagNode)sync.Right.GetChildrenList("c").GetKey(0);
			DagNode rightB = (DagNode)sync.Right.GetChildrenList("c").GetKey(1);
			// The shared s gets a single right node, reached from both a and b.
			Assert.Same(rightA.GetChildrenList("c").GetKey(0), rightB.GetChildrenList("c").GetKey(0));
			// Four child links (a and b under r, then s under each) and four nodes synced: r, a, b
			// and s.
			Assert.Equal(new[] { 3, 0, 4, 0, 4 }, Counts(sync.Edit));

			sync.Synchronize(new N("r", new N("b", new N("s")), new N("c")));

			Assert.Equal("r{c:[b{c:[s]} c]}", Text(sync.Right));
			// a is deleted and unlinked from r, c is created and linked, and r, b, s and c are
			// synced.
			Assert.Equal(new[] { 1, 1, 1, 1, 4 }, Counts(sync.Edit));
		}

		[Fact]
		public void MovedNodesKeepTheirSubtreesAndEachDroppedNodeIsDeletedOnce()
		{
			// X moves under its former child Y and gains a field it never had.
			var sync = new Sync();
			sync.Synchronize(new N("R", "a", new N("A"), new N("X", "b", new N("Y"))));
			sync.Synchronize(new N("R", "a", new N("Y", "a", new N("X", "a", new N("A")))));
			Assert.Equal("R{a:[Y{a:[X{a:[A]}]}]}", Text(sync.Right));

			// B comes back while A's children are detached; D, queued after it, still loses F.
			sync = new Sync();
			sync.Synchronize(new N("R", new N("B", new N("A", new N("C"))), new N("D", new N("F"))));
			// Clears the first pass's counters.
			Counts(sync.Edit);
			sync.Synchronize(new N("R", new N("A", new N("B"))));
			Assert.Equal("R{c:[A{c:[B]}]}", Text(sync.Right));
			// Deletes C, D and F; links A under R and B under A; unlinks B from R, A from B, C
			// from A, D from R and F from D; syncs R, A and B.
			Assert.Equal(new[] { 0, 3, 2, 5, 3 }, Counts(sync.Edit));

			// A, shared by R and a deleted E, stays under R.
			sync = new Sync();
			var a = new N("A");
			sync.Synchronize(new N("R", a, new N("B", new N("E", a))));
			Counts(sync.Edit);
			sync.Synchronize(new N("R", new N("A"), new N("E")));
			Assert.Equal("R{c:[A E]}", Text(sync.Right));
			// Only B is deleted and only E is newly linked; B leaves R, E leaves B and A leaves E;
			// R, A and E are synced.
			Assert.Equal(new[] { 0, 1, 1, 3, 3 }, Counts(sync.Edit));
		}
	}
}
