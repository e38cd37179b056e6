/*
 * Records how often the user switches from one window to another, ranks windows with a
 * PageRank-style iteration over those counts, and turns pairwise switch activity into spring and k
 * ratios on the edges between windows. EventUpdate is driven by graph events: switch events add to
 * the counts, delete events strip a dead window's entries, and switch, delete and add events all
 * rerun the ranking. IdleUpdate runs RunHeuristic, which reads the stored ranks and counts and
 * writes ratios onto each edge. The two hashtables are shared state that must stay in step, since
 * SwitchRatio divides each pair count by the source window's total.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using Taskposé.Events;
using JouniHeikniemi.Tools.Strings;
namespace Taskposé.Heuristics
{
	/// <summary>
	/// Summary description for WindowRankHeuristic.
	/// </summary>
	public class WindowRankHeuristic : Heuristic
	{
		/// <summary>
		/// Keyed by ordered window pair, so switches A to B and B to A are counted separately.
		/// </summary>
		private Hashtable switchTable = new Hashtable();
		/// <summary>
		/// Total switches out of each window, keyed by the source WindowIcon; it should equal the
		/// sum of that window's pair counts in switchTable.
		/// </summary>
		private Hashtable numSwitchTable = new Hashtable();
		
		// These parameters represent the number of iterations and the dampening factor
		// in the window ranking calculation.
		private static readonly bool DEBUG = false;
		/// <summary>
		/// Forty passes are run per ranking, each starting from the ranks left by the previous
		/// pass.
		/// </summary>
		private static readonly double PAGERANK_ITERATIONS = 40;
        /// <summary>
        /// Each rank becomes 0.15 plus 0.85 times its incoming share, so an incoming share of 1.0
        /// leaves a rank of exactly 1.0.
        /// </summary>
        private static readonly double BUFFER = 0.85;

        /// <summary>
        /// tm.windows is the list that every ranking pass and every RunHeuristic call works over.
        /// </summary>
        private Taskposé tm;

        /// <summary>Creates the window ranking heuristic.
        /// </summary>
        public WindowRankHeuristic(Taskposé manager)
		{
			// Store a reference to the window manager for anything that might be necessary.
            tm = manager;
		}

        /// <summary>Adds a switch to the records for switch data.
        /// </summary>
        /// <param name="from">The window the switch is from.</param>
        /// <param name="to">The window the switch is to.</param>
        private void AddOneSwitch(WindowIcon from, WindowIcon to) {
            WindowPair pair = new WindowPair(from, to);
            try {
                // The pair count and the source total are raised together, which keeps the total
                // equal to the sum of that window's outgoing pair counts.
                if (switchTable.ContainsKey(pair)) {
                    switchTable[pair] = (int) switchTable[pair] + 1;
                } else {
                    switchTable.Add(pair, 1);
                }
                if (numSwitchTable.ContainsKey(from)) {
                    numSwitchTable[from] = (int) numSwitchTable[from] + 1;
                } else {
                    numSwitchTable.Add(from, 1);
                }
            } catch (Exception e) {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
            finally
            {
                // Logged in the finally block, so the pair's count is printed even after a caught
                // exception.
                Console.WriteLine(switchTable[pair] + " switches from " + from.WindowNumber + " to " + to.WindowNumber);
            }
        }

        /// <summary>Finds the number of switches that have been made from the source window
        /// to the destination window.
        /// </summary>
        private int NumberOfSwitches(WindowIcon from, WindowIcon to) {
            WindowPair pair = new WindowPair(from, to);
            // A pair never switched between counts as zero rather than a missing entry.
            if (switchTable.ContainsKey(pair)) {
                return (int) switchTable[pair];
            } else {
                return 0;
            }
        }

        /// <summary>
        /// Total switches out of a window across all destinations, zero for a window never switched
        /// from.
        /// </summary>
        private int NumberOfSwitches(WindowIcon from) {
            if (numSwitchTable.ContainsKey(from)) {
                return (int) numSwitchTable[from];
            } else {
                return 0;
            }
        }

        /// <summary>
        /// Prints both tables; only reached when DEBUG is true.
        /// </summary>
        private void SwitchTableDebug() {
            IDictionaryEnumerator enumerator = switchTable.GetEnumerator();
            while (enumerator.MoveNext()) {
                WindowPair pair = (WindowPair) enumerator.Key;
                Console.WriteLine(pair.Window1.WindowName + " to " + pair.Window2.WindowName + ": " + (int) enumerator.Value + " switches.");
            }
            IDictionaryEnumerator enumerator2 = numSwitchTable.GetEnumerator();
            while (enumerator2.MoveNext()) {
                WindowIcon window = (WindowIcon) enumerator2.Key;
                Console.WriteLine(window.WindowName + ": " + (int) enumerator2.Value + " total switches.");
            }
        }

        /// <summary>Triggered when a new event occurs.
        /// </summary>
        /// <param name="ge">The triggering event.</param>
        public void EventUpdate(GraphEvent ge)
        {
            if (ge is SwitchEvent) {
                SwitchEvent swEv = (SwitchEvent) ge;
                // The switch is recorded before ranking so the new count feeds straight into the
                // ranks.
                AddOneSwitch(swEv.oldWindow, swEv.newWindow);
                if (DEBUG) SwitchTableDebug();
                WindowRank();
            } else if (ge is DeleteEvent) {
                DeleteEvent delEv = (DeleteEvent) ge;
                // The dead window's own outgoing total is dropped whole, so its outgoing pairs
                // below need no total adjustment.
                numSwitchTable.Remove(delEv.deadWindow);
                // Only pairs with windows joined to the dead window by an edge are cleared.
                for (int i = 0; i < delEv.deadWindow.NumEdges(); i++) {
                    WindowIcon destination = delEv.deadWindow.GetEdge(i).GetAdjacentVertex(delEv.deadWindow);
                    WindowPair wp1 = new WindowPair(delEv.deadWindow, destination);
                    WindowPair wp2 = new WindowPair(destination, delEv.deadWindow);
                    if (switchTable.ContainsKey(wp1)) {
                        switchTable.Remove(wp1);
                    }
                    // A switch from the neighbour into the dead window was counted in the
                    // neighbour's total, so it is subtracted; a neighbour with 5 switches, 2 of
                    // them to the dead window, is left with 3.
                    if (switchTable.ContainsKey(wp2)) {
                        int origNumSwitches2 = (int) switchTable[wp2];
                        numSwitchTable[destination] = (int) numSwitchTable[destination] - origNumSwitches2;
                        switchTable.Remove(wp2);
                    }
                }
                WindowRank();
            } else if (ge is AddEvent) {
                // No counts change on an add, but the window count in SwitchRatio's denominator
                // does, so ranks are recomputed.
                WindowRank();
			}
		}

        public void IdleUpdate() {
            RunHeuristic();
        }

        /// <summary>Calls the window ranking iterations, to produce a ranking for each
        /// of the windows.
        /// </summary>
        public void WindowRank() {
            // Ranks are not reset first, so each call refines the ranks from the last one.
            for (int i = 0; i < PAGERANK_ITERATIONS; i++) {
                WindowRankIteration(tm.windows);
            }
        }

        /// <summary>Does the window ranking itself. Every window that is ranked is given
        /// a new rank.
        /// </summary>
        /// <param name="windowsToRank">The list of window icons to rank.</param>
        private void WindowRankIteration(ArrayList windowsToRank) {
            // Ranks are overwritten in place, so windows later in the list already see the new
            // ranks of earlier ones within the same pass.
            foreach (WindowIcon window in windowsToRank) {
                double incoming = 0;
                
                // Figure out how much incoming "rank" there is.
                foreach (WindowIcon source in windowsToRank) {
                    if (source != window) {
                        Debug.Assert(NumberOfSwitches(source, window) >= 0);
                        // look for the "incoming roll over rate"
                        incoming += IncomingRank(source, window, windowsToRank);
                    }
                    
                }
                double prevRank = window.WindowRank;
                window.WindowRank = (1 - BUFFER) + BUFFER * incoming;						
            }
        }

        /// <summary>
        /// Splits the source's rank evenly over the other windows: rank 1.0 with 5 windows gives
        /// 0.25.
        /// </summary>
        private double TestOne(WindowIcon source, WindowIcon destination, ArrayList windows) {
            double windowRank = source.WindowRank;
            int size = tm.windows.Count - 1;
            return windowRank/size;
        }

        /// <summary>
        /// Splits the source's rank over only the windows it has switched to; rank 0.8 with two
        /// such windows gives 0.4 each and 0 elsewhere, falling back to an even split when the
        /// source has no switches.
        /// </summary>
        private double TestTwo(WindowIcon source, WindowIcon destination, ArrayList windows) {
            double windowRank = source.WindowRank;
            int outgoing = 0;

            // Figure out how many windows this one has switched to.
            foreach (WindowIcon w in windows) {
                if (w != source) {
                    if (NumberOfSwitches(source, w) != 0) outgoing++;
                }
            }
            if (outgoing == 0) {
                return TestOne(source, destination, windows);
            } else if (NumberOfSwitches(source, destination) == 0) {
                return 0;
            } else {
                return windowRank/outgoing;
            }
        }

        /// <summary>
        /// Sorts a copy by WindowNumber and gives the whole rank to the window just before the
        /// source, the first wrapping round to the last: in order A, B, C, B gives to A and A gives
        /// to C.
        /// </summary>
        private double TestThree(WindowIcon source, WindowIcon destination, ArrayList windows) {
            ArrayList sortedWindows = windows.Clone() as ArrayList;
            sortedWindows.Sort(new WindowHandleSorter());
            int sourceIndex = sortedWindows.IndexOf(source);
            int destinationIndex = sortedWindows.IndexOf(destination);
            if ((sourceIndex == destinationIndex+1) || (sourceIndex == 0 && destinationIndex == sortedWindows.Count - 1)) {
                return source.WindowRank;
            }
            return 0;
        }

        /// <summary>
        /// Gives half the rank to each neighbour in the same sorted ring; with only two windows the
        /// first test matches and only one half is returned.
        /// </summary>
        private double TestFour(WindowIcon source, WindowIcon destination, ArrayList windows) {
            ArrayList sortedWindows = windows.Clone() as ArrayList;
            sortedWindows.Sort(new WindowHandleSorter());
            int sourceIndex = sortedWindows.IndexOf(source);
            int destinationIndex = sortedWindows.IndexOf(destination);
            if ((sourceIndex == destinationIndex+1) || (sourceIndex == 0 && destinationIndex == sortedWindows.Count - 1))
                return source.WindowRank/2;
            if ((sourceIndex == destinationIndex-1) || (sourceIndex == sortedWindows.Count - 1 && destinationIndex == 0))
                return source.WindowRank/2;
            return 0;
        }

        /// <summary>
        /// Same ring split as TestFour but over the list in its given order, without sorting.
        /// </summary>
        private double TestFive(WindowIcon source, WindowIcon destination, ArrayList windows) {
            int sourceIndex = windows.IndexOf(source);
            int destinationIndex = windows.IndexOf(destination);
            if ((sourceIndex == destinationIndex+1) || (sourceIndex == 0 && destinationIndex == windows.Count - 1))
                return source.WindowRank/2;
            if ((sourceIndex == destinationIndex-1) || (sourceIndex == windows.Count - 1 && destinationIndex == 0))
                return source.WindowRank/2;
            return 0;
		}

        /// <summary>
        /// The source's rank scaled by the share of its smoothed switches that go to the
        /// destination.
        /// </summary>
        private double IncomingRank(WindowIcon source, WindowIcon destination, ArrayList windows) {
            return source.WindowRank * SwitchRatio(source, destination, windows);
        }

        /// <summary>
        /// Each other window gets one extra switch, so the ratios from one source over all other
        /// windows sum to 1; with 4 windows, 6 switches out and 2 to the destination, the ratio is
        /// (2+1)/(6+3) = 1/3.
        /// </summary>
        private double SwitchRatio(WindowIcon source, WindowIcon destination, ArrayList windows) {
            int num = NumberOfSwitches(source, destination) + 1;
            int denom = NumberOfSwitches(source) + (windows.Count - 1);
            return (num + 0.0) / denom;
        }

        /// <summary>
        /// Scores each unordered pair, takes the mean and population standard deviation over all
        /// pairs, and maps each pair's distance from the mean onto its edge.
        /// </summary>
        private void RunHeuristic() {
            double[,] switchCount = new double[tm.windows.Count, tm.windows.Count];

            // This loop computes switch activity between windows
            // It is symmetric (switching from A to B and B to A have the same weight)
            double meanSwitchActivity = 0;
            for (int i = 0; i < tm.windows.Count; i++) {
                WindowIcon window1 = (WindowIcon) (tm.windows[i]);
                for (int j = i+1; j < tm.windows.Count; j++) {
                    WindowIcon window2 = (WindowIcon) (tm.windows[j]);
                    Edge connectingEdge = window1.GetEdgeForTarget(window2);
                    // Both halves of the matrix are filled, but only the upper triangle is summed
                    // so each pair counts once.
                    switchCount[j,i] = switchCount[i,j] = HeuristicHelper(window1,window2,connectingEdge);
                    meanSwitchActivity += switchCount[i,j];
                }
            }
            // n(n-1)/2 unordered pairs, so 4 windows give 6.
            double pairCount = tm.windows.Count * (tm.windows.Count - 1) / 2.0;
            meanSwitchActivity = meanSwitchActivity / pairCount;

            // Computing variance
            double meanSwitchVariance = 0;
            double[,] varianceContribution = new double[tm.windows.Count, tm.windows.Count];
            for (int i = 0; i < tm.windows.Count; i++) {
                for (int j = i+1; j < tm.windows.Count; j++) {
                    varianceContribution[j,i] = varianceContribution[i,j] = Math.Pow(switchCount[i,j] - meanSwitchActivity, 2);
                    meanSwitchVariance += varianceContribution[i,j];
                }
            }
            // The sum over pairs is divided by the pair count, as the mean is.
            meanSwitchVariance = meanSwitchVariance / pairCount;
            double standardDev = Math.Sqrt(meanSwitchVariance);

            // For each edge, compute its spring ratio based off of the current mean.
            for (int i = 0; i < tm.windows.Count; i++) {
                WindowIcon window1 = (WindowIcon) (tm.windows[i]);
                for (int j = i+1; j < tm.windows.Count; j++) {
                    WindowIcon window2 = (WindowIcon) (tm.windows[j]);
                    Edge connectingEdge = window1.GetEdgeForTarget(window2);

                    double kValue;
                    // std dev is 0
                    if (standardDev == 0) {
                        kValue = 0.5;
                    } else {
                        double relativeValue = (switchCount[i,j] - meanSwitchActivity) / standardDev;
                        // k is 0.5 plus 0.2 per standard deviation, clamped to 0 to 1: one
                        // deviation above the mean gives 0.7, and 2.5 deviations either side reach
                        // a bound.
                        kValue = Math.Max(Math.Min(0.5 + 0.2*relativeValue,1),0);
                    }
                    // The spring ratio and k ratio always sum to 1.
                    connectingEdge.SetSpringRatio(1 - kValue);
                    connectingEdge.SetKRatio(kValue);
                }
            }
        }

        /// <summary>
        /// Writes name.csv with a header row of window names, a matrix of pair scores with "same"
        /// on the diagonal, then after two blank lines each window's name and rank.
        /// </summary>
        public void ExportRelationships(string name, ArrayList windows) {
            using (CsvWriter csv = new CsvWriter(name + ".csv", false)) {
                // The leading comma leaves the top-left cell empty so names line up over the
                // columns.
                csv.Write(",");
                for (int i = 0; i < windows.Count; i++) {
                    csv.Write(((WindowIcon) windows[i]).WindowName + ",");
                    
                }
                csv.WriteLine();
                for (int j = 0; j < windows.Count; j++) {
                    csv.Write(((WindowIcon) windows[j]).WindowName + ",");
                    for (int g = 0; g < windows.Count; g++) {
                        if (j == g) csv.Write("same,");
                        else
                            csv.Write(HeuristicHelper((WindowIcon) windows[j], (WindowIcon) windows[g], ((WindowIcon) windows[j]).GetEdgeForTarget((WindowIcon) windows[g])) + ",");
                    }
                    csv.WriteLine();
                }
                csv.WriteLine();
                csv.WriteLine();
                foreach (WindowIcon window in windows) {
                    csv.Write(window.WindowName + "," + window.WindowRank);
                    csv.WriteLine();
                }
                
                csv.Close();
            }
        }

        /// <summary>
        /// Blends the two directed switch ratios, weighting each by its source's share of the
        /// pair's rank: ranks 3 and 1 give a weight of 0.75, and ratios 0.5 and 0.2 give 0.375 +
        /// 0.05 = 0.425.
        /// </summary>
        private double HeuristicHelper(WindowIcon window1, WindowIcon window2, Edge connectingEdge) {
            double switchRatio = SwitchRatio(window1, window2, tm.windows);
            double switchRatio2 = SwitchRatio(window2, window1, tm.windows);
            double pageRatio = window1.WindowRank / (window1.WindowRank + window2.WindowRank);

            return (switchRatio * pageRatio) + (switchRatio2 * (1 - pageRatio));
        }

        // Compare two windows based on their handle value.
	    private class WindowHandleSorter : IComparer {
		    /// <summary>
		    /// Orders windows by ascending WindowNumber, giving the ring used by TestThree and
		    /// TestFour.
		    /// </summary>
		    public int Compare(object x, object y) {
			    WindowIcon win1 = x as WindowIcon;
			    WindowIcon win2 = y as WindowIcon;
			    return win1.WindowNumber - win2.WindowNumber;
		    }
	    }
    }
}
