/*
 * Checks the sequence differ, the patcher and the longest common subsequence on lists of words
 * split from a string. A diff yields a SequencePatch of hunks, and the patcher applies it in place
 * to the list it is given.
 */
using System;
using System.Collections.Generic;
using Jalnetia.Merging;
using Xunit;

namespace Jalnetia.Tests.Base
{
	public class MergingTests
	{
		static List<string> Items(string s) { return new List<string>(s.Split(' ')); }

		[Fact]
		public void DiffThenPatchTurnsOldIntoNew()
		{
			List<string> oldItems = Items("a b c d e f g h i j"), newItems = Items("z a b c d E f g h i j");
			// The inserted z forms one hunk. The e→E change, with one neighbour on each side,
			// spans old items 4–6, and because z shifts it, new items 5–7.
			var patch = (SequencePatch<List<string>, string>)new SequenceDiffer<List<string>, string>(1).Diff(oldItems, newItems);

			Assert.Equal(2, patch.Hunks.Count);
			Assert.Contains("@@ -4,3 +5,3 @@", patch.ToString());
			Assert.True(new SequencePatcher<List<string>, string>().Patch(patch, oldItems, null).Succeeded);
			Assert.Equal(newItems, oldItems);
		}

		[Fact]
		public void EqualSequencesGiveAnEmptyPatch()
		{
			// Compared without case, the two lists are equal.
			var differ = new SequenceDiffer<List<string>, string>(StringComparer.OrdinalIgnoreCase);
			var patch = (SequencePatch<List<string>, string>)differ.Diff(Items("a b c d"), Items("A b C d"));
			Assert.Empty(patch.Hunks);
		}

		[Fact]
		public void PatchThatDoesNotMatchOrDryRunLeavesTargetUnchanged()
		{
			var patch = new SequenceDiffer<List<string>, string>().Diff(Items("a b c"), Items("a x c"));
			var patcher = new SequencePatcher<List<string>, string>();

			List<string> other = Items("a q c");
			// A target that does not match fails and is left as it was.
			Assert.False(patcher.Patch(patch, other, null).Succeeded);
			Assert.Equal(Items("a q c"), other);

			List<string> target = Items("a b c");
			// DryRun reports that the patch fits without changing the list.
			Assert.True(patcher.Patch(patch, target, new PatcherSettings { DryRun = true }).Succeeded);
			Assert.Equal(Items("a b c"), target);
		}

		[Fact]
		public void LongestCommonSubsequenceFindsLengthAndItems()
		{
			// For ABCBDAB and BDCABA the subsequence has length 4, and BackTrace yields BCBA.
			var lcs = new LongestCommonSubsequence<char>("ABCBDAB".ToCharArray(), "BDCABA".ToCharArray());
			Assert.Equal(4, lcs.LcsLength());
			Assert.Equal("BCBA", new string(lcs.BackTrace().ToArray()));
		}
	}
}
