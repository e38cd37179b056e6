/*
 * Checks the graph's arithmetic without a desktop. It covers edge stress and spring ratios, centre
 * and anchor edges, the rank heuristic's response to switch and delete events, window pairs, and
 * the text an event exports. Manager builds a Taskposé without running its constructor and joins
 * the given icons into a complete graph, which gives the heuristic and ElectricalShift windows and
 * edges to work on.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Taskposé.Events;
using Taskposé.Heuristics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Taskposé.Tests
{
	/// <summary>
	/// The graph's rules without the desktop: springs, anchors, the rank heuristic and the log lines.
	/// The manager is a Taskposé that was never constructed, holding only its window list.
	/// </summary>
	public class GraphTests
	{
		/// <summary>
		/// Gives a distinct window number to every icon made here, counting up from 90000.
		/// </summary>
		private static int nextNumber = 90000;

		private static Taskposé Manager(params WindowIcon[] icons)
		{
			// Skips the constructor, so no form or handle is created; finalization is suppressed
			// because the object was never fully built.
			Taskposé manager = (Taskposé)FormatterServices.GetUninitializedObject(typeof(Taskposé));
			GC.SuppressFinalize(manager);
			manager.windows = new ArrayList();
			foreach (WindowIcon icon in icons)
			{
				// Each new icon gets one edge, with both ratios 1, to every icon already added,
				// and both ends share it: three icons give three edges, two per icon.
				foreach (WindowIcon other in manager.windows)
				{
					Edge edge = new Edge(other, icon, 1, 1);
					other.AddEdge(edge);
					icon.AddEdge(edge);
				}
				manager.windows.Add(icon);
			}
			return manager;
		}

		private static WindowIcon Icon(string name, int x, int y)
		{
			return new WindowIcon(name, "app", "path", nextNumber++, x, y);
		}

		[Fact]
		public void StretchedSpringPullsBothEndsTogetherAndRatiosStayInRange()
		{
			WindowIcon left = Icon("left", 0, 0);
			WindowIcon right = Icon("right", 1200, 0);
			Edge edge = new Edge(left, right, 1, 1);
			// A 1200 px gap pulls each end 20 px toward the other.
			Assert.Equal(new Point(20, 0), edge.GetStress(left));
			Assert.Equal(new Point(-20, 0), edge.GetStress(right));
			Assert.Same(right, edge.GetAdjacentVertex(left));
			Assert.Null(edge.GetAdjacentVertex(Icon("stranger", 0, 0)));
			edge.SetSpringRatio(0.75);
			// A ratio of 0.75 gives 750, so the full spring length here is 1000.
			Assert.Equal(750, edge.GetSpringLength());
			Assert.Throws<Exception>(() => edge.SetSpringRatio(1.5));
			Assert.Throws<Exception>(() => edge.SetKRatio(-0.1));
		}

		[Fact]
		public void CentreEdgePullsTheTileOntoItsPoint()
		{
			WindowIcon icon = Icon("centre", 200, 0);
			StaticEdge centre = new StaticEdge(icon, 0, 0);
			Assert.Equal(new Point(-20, 0), centre.GetStress());
			centre.SetKRatio(0.15);
			// A K ratio of 0.15 scales the 20 px pull down to 3.
			Assert.Equal(new Point(-3, 0), centre.GetStress());
			Assert.Null(centre.GetAdjacentVertex(icon));
		}

		[Fact]
		public void TilesOnOneSpotPushEachOtherNowhere()
		{
			WindowIcon a = Icon("a", 50, 50), b = Icon("b", 50, 50);
			Assert.Equal(new Point(0, 0), new Edge(a, b, 1, 1).GetStress(a));
			object[] arguments = { a, new Point(0, 0) };
			// Reflection writes the by-reference second parameter back into the argument array.
			// Tiles on one spot must give no push at all.
			typeof(Taskposé).GetMethod("ElectricalShift", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Manager(a, b), arguments);
			Assert.Equal(new Point(0, 0), arguments[1]);
		}

		[Fact]
		public void AnchorResistsAMoveByItsKAndFollowsTheTile()
		{
			WindowIcon icon = Icon("anchored", 0, 0);
			AnchorEdge anchor = new AnchorEdge(icon, 0, 0);
			Assert.Equal(new Point(0, 0), anchor.GetStress(0, 0));
			Assert.Equal(5, anchor.DeltaDistance(3, 4));
			// At 101 px, the default K resists with 1 px and the strong K with 100.
			Assert.Equal(new Point(-1, 0), anchor.GetStress(101, 0));
			anchor.AnchorK = AnchorEdge.STRONG_ANCHOR_K;
			Assert.Equal(new Point(-100, 0), anchor.GetStress(101, 0));
			icon.Location = new Point(101, 0);
			// After the tile moves, UpdateLocation re-centres the anchor on it, so no distance
			// remains.
			anchor.UpdateLocation();
			Assert.Equal(0, anchor.DeltaDistance(0, 0));
		}

		[Fact]
		public void SwitchesRankTheirWindowsAndShortenTheirSprings()
		{
			WindowIcon a = Icon("a", 0, 0), b = Icon("b", 300, 0), c = Icon("c", 600, 0);
			Taskposé manager = Manager(a, b, c);
			WindowRankHeuristic heuristic = new WindowRankHeuristic(manager);
			for (int i = 0; i < 3; i++)
				heuristic.EventUpdate(new SwitchEvent(manager, a, b));
			heuristic.EventUpdate(new SwitchEvent(manager, b, a));
			// The three ranks sum to 3.0, a mean of 1, and c, which took part in no switch, ranks
			// lowest.
			Assert.Equal(1.119328, a.WindowRank, 5);
			Assert.Equal(1.200301, b.WindowRank, 5);
			Assert.Equal(0.680371, c.WindowRank, 5);

			heuristic.IdleUpdate();
			Assert.Equal(0.221828, a.GetEdgeForTarget(b).GetSpringRatio(), 5);
			Assert.Equal(0.683419, a.GetEdgeForTarget(c).GetSpringRatio(), 5);
			Assert.Equal(0.594753, b.GetEdgeForTarget(c).GetSpringRatio(), 5);
			// For any pair, the spring ratio and the K ratio add up to 1.
			Assert.Equal(1, a.GetEdgeForTarget(b).GetSpringRatio() + a.GetEdgeForTarget(b).GetKRatio(), 9);

			// With four windows, the six pairs' z-scores, (k - 0.5) / 0.2, have a variance of 1.
			WindowIcon[] four = { Icon("a", 0, 0), Icon("b", 300, 0), Icon("c", 600, 0), Icon("d", 900, 0) };
			manager = Manager(four);
			heuristic = new WindowRankHeuristic(manager);
			for (int i = 0; i < 3; i++)
				heuristic.EventUpdate(new SwitchEvent(manager, four[0], four[1]));
			heuristic.IdleUpdate();
			double squares = 0;
			for (int i = 0; i < 4; i++)
				for (int j = i + 1; j < 4; j++)
					squares += Math.Pow((four[i].GetEdgeForTarget(four[j]).GetKRatio() - 0.5) / 0.2, 2);
			Assert.Equal(6, squares, 9);
		}

		[Fact]
		public void DeletingAWindowForgetsTheSwitchesIntoIt()
		{
			WindowIcon a = Icon("a", 0, 0), b = Icon("b", 300, 0), c = Icon("c", 600, 0);
			Taskposé manager = Manager(a, b, c);
			WindowRankHeuristic heuristic = new WindowRankHeuristic(manager);
			for (int i = 0; i < 3; i++)
				heuristic.EventUpdate(new SwitchEvent(manager, a, b));
			manager.windows.Remove(b);
			heuristic.EventUpdate(new DeleteEvent(manager, b));
			// With a's switches into b gone, a and c are alike again.
			Assert.Equal(1.0, a.WindowRank, 5);
			Assert.Equal(1.0, c.WindowRank, 5);
		}

		[Fact]
		public void PairsCompareByTheirWindowsInOrderAndNeverEqualNull()
		{
			WindowIcon a = Icon("a", 0, 0), b = Icon("b", 300, 0);
			WindowPair pair = new WindowPair(a, b);
			// Equality compares both windows in order, so (a, b) differs from (b, a).
			Assert.True(pair == new WindowPair(a, b) && pair != new WindowPair(b, a));
			// Comparing with null on either side gives false for == and does not throw.
			Assert.False(pair == null);
			Assert.True(null != pair);
		}

		[Fact]
		public void AnEventIsLoggedWithEveryTileAndSpring()
		{
			WindowIcon a = Icon("a", 10, 20), b = Icon("b", 30, 40);
			Taskposé manager = Manager(a, b);
			using (MemoryStream stream = new MemoryStream())
			{
				StreamWriter file = new StreamWriter(stream);
				new AddEvent(manager, b).Export(file);
				new SwitchEvent(manager, null, a).Export(file);
				// Rewound so the reader starts at the first exported line.
				stream.Position = 0;
				string[] lines = new StreamReader(stream).ReadToEnd().Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
				Assert.Equal("A-" + b.WindowNumber + "-b-2", lines[0]);
				Assert.Equal("0-10-20-1-115-115", lines[2]);
				Assert.Equal("1-1000", lines[3]);
				Assert.Equal("1-30-40-1-115-115", lines[4]);
				// A switch with no source window writes NoWindow in its place.
				Assert.Equal("S-NoWindow-" + a.WindowNumber, lines[5]);
			}
		}
	}
}
