using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Timers;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using JouniHeikniemi.Tools.Strings;
using Taskposé.Heuristics;
using Taskposé.Events;
using VALTAZO.Guardian.RuntimeComponents;

namespace Taskposé
{
	/// <NEWREADME>
	/// This is the main class of the application.
	/// It handles all the execution and event cues of Taskposé.
	/// </NEWREADME>
	
	public class Taskposé : System.Windows.Forms.Form
	{
		
		////////////// Win32 DLL stuff /////////////////
		
		// Fancy windows stuff
		[DllImport("User32.dll")]
		public static extern bool AnimateWindow(IntPtr hWnd, int time, uint flags);
		
		// constants passed to RegsiterHotKey for MOD_KEY, taken from winuser.h in SDK
		private const int MOD_ALT = 0x1;
		private const int MOD_CONTROL = 0x2;
		private const int MOD_SHIFT = 0x4;
		private const int MOD_WIN = 0x8;
		
		/// <SPECIAL>
		/// Uses P/Invoke to register a global hotkey that the window can utilize.
		/// </SPECIAL>
		[DllImport("user32", SetLastError=true)]
		private static extern int RegisterHotKey(IntPtr hwnd, int id, int fsModifiers, int vk);

		/// <SPECIAL>
		/// Uses P/Invoke to unregister the aforementioned hotkey.
		/// </SPECIAL>
		[DllImport("user32", SetLastError=true)]
		private static extern int UnregisterHotKey(IntPtr hwnd, int id);
		
		// unique ID system for each hotkey passed to Win32, similar to a thread ID
		[DllImport("kernel32", SetLastError=true)]
		private static extern short GlobalAddAtom(string lpString);
		[DllImport("kernel32", SetLastError=true)]
		private static extern short GlobalDeleteAtom(short nAtom);
		// id for the current session's hotkey
		private short hotkeyID;

		///////// Non-Win32 stuff ///////////////
		private static readonly double ELECTRIC_K = 9 * Math.Pow(10, 2.5);
		
		public ArrayList windows = new ArrayList();
		private int totalWindows = 0;
		private WindowTracker tracker;
		private SpringDialog springDialog;
		public ArrayList simpleWindows = new ArrayList();
		
		private Hashtable windowHandles = new Hashtable();
		private StreamWriter file;
		
		private WindowIcon currentWindow = null;
		private static readonly bool SWITCH_SOUND = false;
		private static readonly int SCREENS_PER_TICK = 1;
		public static readonly bool DEBUG = false; // shows the ctrl panel, status bar, etc.
		private bool showSpringLabels = false;
		private bool useSpringForce = true;
		private bool useElectricForce = true;
		// Filled on the UI thread and emptied on the refresh clock's, so each call takes its lock.
		public Queue actions = Queue.Synchronized(new Queue());
		
		private static Random random = new Random();
		private ArrayList activeHeuristics = new ArrayList();

		private System.Timers.Timer RefreshClock = new System.Timers.Timer();
		private System.Timers.Timer OpenProgramClock = new System.Timers.Timer();
		private System.Timers.Timer ScreenshotClock = new System.Timers.Timer();
		private System.Timers.Timer SizeAndAnchorClock = new System.Timers.Timer();
		
		private int lastScreenshot = 0;
		
		////////////// Window Job/Activity stuff ////////////////
		/// <SPECIAL>
		/// WinEventDelegate gets set to WinHooker
		/// </SPECIAL>
		private static Win32.WinEventProc wep; 
		private static int foreHook;
		private ShadowLabel titleOverlay;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button tickButton;
		private System.Windows.Forms.CheckBox tickBox;
		private System.Windows.Forms.Button resetButton;
		private System.Windows.Forms.Button scatterButton;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem fileItem;
		private System.Windows.Forms.MenuItem forcesItem;
		private System.Windows.Forms.Panel ControlPanel;
		private System.Windows.Forms.MenuItem quitItem;
		private System.Windows.Forms.MenuItem exportItem;
		private System.Windows.Forms.MenuItem springItem;
		private System.Windows.Forms.MenuItem electricItem;
		private System.Windows.Forms.MenuItem showLabelsItem;
		private System.Windows.Forms.MenuItem importItem;
		private System.Windows.Forms.MenuItem springConstantsItem;
		private System.Windows.Forms.NotifyIcon trayIcon;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.MenuItem exportRelationshipsItem;
		private System.Windows.Forms.Label taskposeLabel;

		
		/// <NEWREADME date="9/10/05">
		/// This is the main application execution routine.
		/// </NEWREADME>
		public Taskposé()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			tracker = new WindowTracker(this);
			InitializeNewFile();
			SetWindowSwitchListener();
			InitializeTitleOverlay();
			DebugCheck();
			
			
			Console.Error.WriteLine("Turned off all timers!");
			OpenProgramClock.Interval = 2000;
			OpenProgramClock.Elapsed += new ElapsedEventHandler(OpenProgramClockTick);
			OpenProgramClock.Start();
			// The refresh clock is not started here. The first open-program tick or the tick box
			// starts it.
			RefreshClock.Interval = 50;
			RefreshClock.Elapsed += new ElapsedEventHandler(RefreshClockTick);
			SizeAndAnchorClock.Interval = 5000;
			SizeAndAnchorClock.Elapsed += new ElapsedEventHandler(SizeAndAnchorClockTick);
			SizeAndAnchorClock.Start();
			ScreenshotClock.Interval = 150;
			ScreenshotClock.Elapsed += new ElapsedEventHandler(ScreenshotClockTick);
			trayIcon.Visible = true;
			// This buys us some flickerless drawing for the titleOverlay
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			this.UpdateStyles();
			ShowTaskpose();
		}

		private void DebugCheck()
		{
			if(!DEBUG)
			{
				ControlPanel.Enabled = false;
				ControlPanel.Visible = false;
				tracker.Enabled = false;
				tracker.Visible = false;
				mainMenu.MenuItems.Remove(forcesItem);
			}
		}
	///<summary>
	///Repaints the Window and graphically represents anchoring and the spring forces.
	///</summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			if(showSpringLabels)
			{
				ArrayList drawnSpringEdges = new ArrayList();
				foreach(WindowIcon curWin in windows)
				{
					for(int i = 0; i < curWin.NumEdges(); i++)
					{
						// Each shared edge would otherwise be painted twice, once from each end.
						if(!drawnSpringEdges.Contains(curWin.GetEdge(i)))
						{
							curWin.GetEdge(i).Paint(g);
							drawnSpringEdges.Add(curWin.GetEdge(i));
						}
					}
					if(curWin.LocationAnchor != null)
						curWin.LocationAnchor.Paint(g);
					curWin.CenterAnchor.Paint(g);
				}
				
			}
		}
		
		private void RefreshClockTick(Object sender, ElapsedEventArgs args)
		{
			// The System.Timers ticks run on thread-pool threads. Locking the form keeps the
			// refresh, resize and screenshot passes from interleaving, and all control changes
			// inside them go through Invoke.
			lock(this)
			{
				HeuristicUpdate();
				GraphUpdate();
			}
		}

		private void SizeAndAnchorClockTick(Object sender, ElapsedEventArgs args)
		{
			lock(this)
			{
				SizeAndAnchorUpdate();
			}
		}
		private void ScreenshotClockTick(Object sender, ElapsedEventArgs args)
		{
			lock(this)
			{
				if(windows.Count == 0)
					return;
				// Screenshots go round-robin, SCREENS_PER_TICK icons per 150 ms tick. With 10
				// windows, each thumbnail is refreshed about every 1.5 s.
				for(int screen = 0; screen < SCREENS_PER_TICK; screen++)
				{
					lastScreenshot++;
					if(lastScreenshot >= windows.Count)
						lastScreenshot = 0;
					WindowIcon win = (WindowIcon) windows[lastScreenshot];
					win.UpdateScreenshot();
				}
			}
			// The collection runs after leaving the lock, so other ticks are not held up while
			// bitmaps from the replaced screenshots are reclaimed.
			GC.Collect();

		}
		///<summary>
		///Main idle handler for Taskposé.  In charge of making the various heuristics recalculate sizes (this.windows[].WindowRank) and locations (this.windows[].LocationAnchor['s and .CenterAnchor']'s AnchorK's) when an change-inducing event triggers it.
		///If no event cues are found, just let the heuristics go about their business and apply to set and location.
		///</summary>
		private void HeuristicUpdate()
		{
			while(actions.Count > 0)
			{
				GraphEvent newEvent = (GraphEvent)actions.Dequeue();

				// Queued events are handled before the idle update, so a heuristic's idle pass
				// already reflects this tick's switches, additions and removals.
				foreach (Heuristic h in activeHeuristics)
				{
					h.EventUpdate(newEvent);
				}
				
				// Each event is written to the log only after every heuristic has seen it.
				newEvent.Export(file);
			}
			
			foreach (Heuristic h in activeHeuristics)
			{
				h.IdleUpdate();
			}

		}
	///<summary>
	///Resizes the windows when a size-change event is triggered.
	///</summary>
		private void SizeAndAnchorUpdate()
		{
			if(windows.Count == 0)
				return;
			// The mean and population standard deviation of WindowRank decide each icon's scale
			// and anchor pull. For example, ranks 1, 2, 3 and 10 give mean 4, variance
			// (9+4+1+36)/4 = 12.5 and sigma ≈ 3.54.
			double totalRank = 0;
			foreach(WindowIcon icon in windows)
				totalRank += icon.WindowRank;
			
			double rankMean = totalRank / windows.Count;
			double sigmaSquared = 0;

			foreach(WindowIcon win in windows)
			{
				sigmaSquared += Math.Pow(win.WindowRank - rankMean, 2);
			}
			
			sigmaSquared = sigmaSquared / windows.Count;
			double sigma = Math.Sqrt(sigmaSquared);

			foreach(WindowIcon win in windows)
			{
				double zScore;
				// When every rank is equal, sigma is zero, so every z-score is forced to 0 instead
				// of dividing by zero. All icons then keep scale 1 and K 0.5.
				if(sigma == 0)
					zScore = 0;
				else
					zScore = (win.WindowRank - rankMean) / sigma;
				double scale;
				
				// There are only three size steps. |z| < 1 keeps scale 1, z ≥ 1 grows by 1.5 and z
				// ≤ -1 shrinks to 1/1.5 ≈ 0.667. With the ranks above, rank 10 (z ≈ 1.70) grows
				// and rank 1 (z ≈ -0.85) keeps its size.
				if(Math.Abs(zScore) < 1)
				{
					scale = 1;
				}
				else if(zScore >= 1)
				{
					scale = Math.Pow(1.5, 1);
				}
				else
				{
					scale = Math.Pow(1.5, -1);
				}
				Size newSize = CalculateSize(win, scale);
				// UpdateSize is only marshalled to the UI thread when the size actually changes,
				// so unchanged icons cost no cross-thread call.
				if(newSize.Height != win.Size.Height || newSize.Width != win.Size.Width)
				{					
					UpdateSizeDelegate d = new UpdateSizeDelegate(UpdateSize);
					this.Invoke(d,new object[]{win,newSize});
				}
				// Anchors the user has placed by hand keep their own K.
				if(!win.ManualAnchor)
				{
					// K is clamped to 0..1, so above-average icons are pulled harder toward their
					// location anchor. For example, z = 1.70 gives 0.84, z = -0.85 gives 0.33, and
					// z = -3 gives -0.1, which is clamped to 0.
					double K = Math.Max(Math.Min(0.5 + 0.2*zScore, 1), 0);
					win.LocationAnchor.AnchorK = K;
				}
			}
		}
	///<summary>
	///Updates the size of the window (keeps the top-left, and creates a new rectangle of the provided newSize to resize the window) (called by this.SizeAndAnchorUpdate())
	///</summary>
		private void UpdateSize(WindowIcon win, Size newSize)
		{
			Rectangle newBounds = ResizeFixOverlaps(win, newSize);
			win.Bounds = newBounds;
			win.UpdateScreenshot();
			win.LocationAnchor.UpdateLocation();
			win.Invalidate();
		}
	
	///<summary>
	///This is called when a window is oversized and will step on the side of the another window.  The window moves itself to be next to that of its neighbor.
	///</summary>
		public Rectangle ResizeFixOverlaps(WindowIcon cur, Size newSize)
		{
			Rectangle bounds = new Rectangle(cur.Location.X, cur.Location.Y, newSize.Width, newSize.Height);
			foreach(WindowIcon win in windows)
			{
				if(win != cur)
				{
					Rectangle intersect = new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height);
					intersect.Intersect(win.Bounds);
					if(intersect.Width != 0)
					{
						// Overlap is resolved per axis. If the overlap starts at the icon's own
						// left (or top) edge, the icon is pushed right (or down) by the overlap,
						// otherwise left (or up).
						if(intersect.X == cur.Bounds.X)
						{
							bounds.Location = new Point(bounds.X + intersect.Width, bounds.Y);
						}
						else
						{
							bounds.Location = new Point(bounds.X - intersect.Width, bounds.Y);
						}
					}
					if(intersect.Height != 0)
					{
						if(intersect.Y == cur.Bounds.Y)
						{
							bounds.Location = new Point(bounds.X, bounds.Y + intersect.Height);
						}
						else
						{
							bounds.Location = new Point(bounds.X, bounds.Y - intersect.Height);
						}
					}
					// After each neighbour, the position is clamped back into the client area
					// above the control panel.
					bounds.Location = new Point(Math.Max(Math.Min(bounds.X, this.ClientSize.Width - cur.Size.Width), 0), Math.Max(Math.Min(bounds.Y, this.ClientSize.Height - cur.Size.Height - this.ControlPanel.ClientSize.Height), 0));
				}
			}
			return bounds;
		}

	///<summary>
	/// Get the aspect ratio of the screenshot of the window
	///</summary>
		private double WindowAspect(WindowIcon win)
		{
			Win32.Rect rect = new Win32.Rect();
			Win32.GetWindowRect((IntPtr)win.WindowNumber, ref rect);
			//Get the info on the window incase the GetWindowRect method isnt able to give accurate results, ie if the window is minimized
			if(rect.Height == 0 && rect.Width == 0)
			{
				
				Win32.WindowInfo info = new Win32.WindowInfo();
				Win32.GetWindowInfo((IntPtr)win.WindowNumber, ref info);
				
				rect = new Win32.Rect();
				rect.left = info.window.Left;
				rect.right = info.window.Right;
				rect.bottom = info.window.Bottom;
				rect.top = info.window.Top;
			}
			
			return GetAspectRatio(rect.Width,rect.Height);
			
		}

		private double GetAspectRatio(int width, int height)
		{
			return ((double)width) / ((double)height);
		}
		
		private Size CalculateSize(WindowIcon win, double sizeMultiplier)
		{
			bool useDefaultBitmapSize = Win32.IsIconic((IntPtr)win.WindowNumber);
			if(useDefaultBitmapSize)
			{
				// A minimized window gets a square icon of DEFAULT_SIZE times the scale, with no
				// title strip added.
				return new Size((int)Math.Round(WindowIcon.DEFAULT_SIZE*sizeMultiplier), (int)Math.Round(WindowIcon.DEFAULT_SIZE*sizeMultiplier));
			}
			double aspectRatio = WindowAspect(win);
			// The longer side of the window is set to DEFAULT_SIZE times the scale and the other
			// side follows the aspect ratio. For example, aspect 2 at scale 1.5 gives width
			// 1.5·DEFAULT_SIZE and height 0.75·DEFAULT_SIZE plus TITLE_HEIGHT.
			if(aspectRatio > 1)
			{
				int width = (int)Math.Round(WindowIcon.DEFAULT_SIZE * sizeMultiplier);
				int height = (int)Math.Round(width/aspectRatio);
				return new Size(width, height + WindowIcon.TITLE_HEIGHT);
			}
			else
			{
				int height = (int)Math.Round(WindowIcon.DEFAULT_SIZE * sizeMultiplier); 
				int width = (int)Math.Round(height*aspectRatio);
				return new Size(width, height + WindowIcon.TITLE_HEIGHT);
			}
		}
		
		private void GraphUpdate()
		{
			
			// All deltas are computed from the current positions before any icon moves, so the
			// forces in one tick do not depend on the order of the windows list.
			Point[] deltaVals = new Point[windows.Count];
			for(int i = 0; i < windows.Count; i++)
			{
				deltaVals[i] = new Point(0, 0);
				CenterAnchorShift( (WindowIcon)windows[i], ref deltaVals[i]);
				if(useSpringForce)
				{
					SpringShift( (WindowIcon)windows[i], ref deltaVals[i]);
				}
				if(useElectricForce)
				{
					ElectricalShift( (WindowIcon)windows[i], ref deltaVals[i]);
				}
				AnchorShift((WindowIcon)windows[i], ref deltaVals[i]);
			}
			
			for(int i = 0; i < windows.Count; i++)
			{
				WindowIcon source = (WindowIcon)windows[i];
				// The second pass applies each delta, clamped to the client area above the control
				// panel.
				int newLocX = source.Location.X + deltaVals[i].X;
				newLocX = Math.Max(newLocX, 0);
				newLocX = Math.Min(newLocX, this.ClientSize.Width - source.Size.Width);
				// A move of exactly one pixel on an axis is dropped, so rounding residue from the
				// forces does not shift the icon back and forth.
				if(Math.Abs(source.Location.X - newLocX) == 1)
				{
					newLocX = source.Location.X;
				}
								
				int newLocY = source.Location.Y + deltaVals[i].Y;
				newLocY = Math.Max(newLocY, 0);
				newLocY = Math.Min(newLocY, this.ClientSize.Height - source.Size.Height - this.ControlPanel.ClientSize.Height);
				if(Math.Abs(source.Location.Y - newLocY) == 1)
				{
					newLocY = source.Location.Y;
				}

				Rectangle newBounds = new Rectangle(newLocX, newLocY, source.Size.Width, source.Size.Height);

				bool intersects = false;
				foreach(WindowIcon win in windows)
				{
					if(win != source)
					{
						if(newBounds.IntersectsWith(win.Bounds))
						{
							intersects = true;
							break;
						}
					}
				}

				// A move that would overlap any other icon is skipped whole for this tick. Invoke
				// is synchronous, so later icons in this loop test against positions already
				// moved.
				if(!intersects)
				{
					UpdateLocationDelegate d = new UpdateLocationDelegate(UpdateLocation);
					this.Invoke(d,new object[]{source,newBounds.Location});	
				}
			}
		}

		// change the location of the window to 'newLocation'
		private void UpdateLocation(WindowIcon win, Point newLocation)
		{
			win.Location = newLocation;
			win.LocationAnchor.UpdateLocation();			
		}
	///<summary>
	/// Limits the delta of a window by the stress of its location anchor.
	/// </summary>
		private void AnchorShift(WindowIcon win, ref Point delta)
		{
			if(win.LocationAnchor == null)
				return;

			Point stress = win.LocationAnchor.GetStress(delta.X, delta.Y);
						
			// The anchor stress is added to the delta but can never reverse its sign. For example,
			// delta.X = 5 with stress -8 gives 0, not -3. A zero delta takes the else branch, so
			// only a negative stress can act on it.
			if(delta.X > 0)
				delta.X = Math.Max(stress.X + delta.X, 0);
			else
				delta.X = Math.Min(stress.X + delta.X, 0);
			
			if(delta.Y > 0)
				delta.Y = Math.Max(stress.Y + delta.Y, 0);
			else
				delta.Y = Math.Min(stress.Y + delta.Y, 0);

		}

		private void CenterAnchorShift(WindowIcon win, ref Point delta)
		{
			Point centerStress = win.CenterAnchor.GetStress();
			
			delta.X += centerStress.X;
			delta.Y += centerStress.Y;
		
		}

		private void SpringShift(WindowIcon source, ref Point delta)
		{
			
			for(int j = 0; j < source.NumEdges(); j++)
			{
				Edge edge = source.GetEdge(j);
				Point shift = edge.GetStress(source);
				delta.X += shift.X;
				delta.Y += shift.Y;
			}
		}

		private void ElectricalShift(WindowIcon sourceIcon, ref Point delta)
		{
			double xDelta = 0;
			double yDelta = 0;
			
			foreach(WindowIcon destWin in windows)
			{
				// A tile on the same spot pushes in no direction.
				if(destWin != sourceIcon && destWin.Location != sourceIcon.Location)
				{ 
					// The repulsion falls with the square of the distance. ELECTRIC_K is 9·10^2.5
					// ≈ 2846, so an icon 50 px away pushes by about 1.14 px per tick, and one 100
					// px away by about 0.28 px, which rounds away on its own.
					double eucDist = Math.Sqrt(Math.Pow(sourceIcon.Location.X - destWin.Location.X, 2) + Math.Pow(sourceIcon.Location.Y - destWin.Location.Y, 2));
					double xComponent = (sourceIcon.Location.X - destWin.Location.X)/eucDist;
					double yComponent = (sourceIcon.Location.Y - destWin.Location.Y)/eucDist;
					double multiple = ELECTRIC_K/Math.Pow(eucDist,2);
					xDelta += multiple * xComponent;
					yDelta += multiple * yComponent;
				}
			}
			delta.X += (int)Math.Round(xDelta);
			delta.Y += (int)Math.Round(yDelta);
		}

		public WindowIcon GetCurrentWindow()
		{
			return currentWindow;
		}

		public void SetCurrentWindow(WindowIcon newCurrent)
		{
			// The first switch only records the current window and enqueues no event. A switch to
			// an unknown handle (null) leaves the current window unchanged. Only a switch between
			// two known, different icons becomes a SwitchEvent.
			if(newCurrent == currentWindow)
			{
				Console.WriteLine("Switching to same window -- getting some kind of double message?");
			}
			else if(currentWindow == null)
			{
				Console.WriteLine("First switch.");
				currentWindow = newCurrent;
			}
			else if(newCurrent == null)
			{
				Console.WriteLine("Switching to an unrecognized window.  Escaping.");
			}
			else
			{
				WindowIcon oldWindow = currentWindow;
				currentWindow = newCurrent;
				String oldName = "";
				String newName = "";
				if(oldWindow != null)
					oldName = oldWindow.WindowName;
				if(currentWindow != null)
					newName = currentWindow.WindowName;
				Console.WriteLine("-----------New Switch Detected -------------");
				Console.WriteLine("Switch from " + oldName + " to " + newName);
				actions.Enqueue(new SwitchEvent(this, oldWindow, currentWindow));
			}
		}
		
	///<summary>
	/// Adds a new window icon for the given handle at a random location that doesn't overlap other windows.
	///</summary>
		private void AddWindow(Int32 handle, String title)
		{
			// Handles already tracked are ignored. CreateNewWindow adds to the windowHandles
			// Hashtable, which throws on a duplicate key.
			if(windowHandles.ContainsKey(handle))
				return;
			
			totalWindows++;

			// random.Next needs a non-negative bound, so the client area must be at least
			// DEFAULT_SIZE wide and DEFAULT_SIZE plus the control panel high.
			int x = random.Next(this.ClientRectangle.Width - WindowIcon.DEFAULT_SIZE);
			int y = random.Next(this.ClientRectangle.Height - WindowIcon.DEFAULT_SIZE - ControlPanel.ClientSize.Height);
			WindowIcon newWindow = CreateNewWindow(title, "MSWord", @"C:\dev\test.doc", handle, x, y);
			newWindow.Size = CalculateSize(newWindow, 1);
			// New random positions are tried until the icon's bounds intersect no other icon, or
			// for a thousand tries where the client area has no free place left.
			for(int tries = 0; tries < 1000; tries++)
			{
				bool overlap = false;
				foreach(WindowIcon win in windows)
				{
					if(win != newWindow && win.Bounds.IntersectsWith(newWindow.Bounds))
					{
						newWindow.Location = new Point(random.Next(this.ClientRectangle.Width - WindowIcon.DEFAULT_SIZE), random.Next(this.ClientRectangle.Height - WindowIcon.DEFAULT_SIZE - ControlPanel.ClientSize.Height));
						overlap = true;
						break;
					}
				}
				if(!overlap)
					break;
			}
	
			newWindow.Icon = IconCapture.GetWindowLargeIconAsBitmap(handle);
			newWindow.LocationAnchor = new AnchorEdge(newWindow, newWindow.Location.X, newWindow.Location.Y);
			UpdateCenterEdge(newWindow);
			// UpdateWindow reads windowHandles[handle], so it must run after CreateNewWindow has
			// registered the handle.
			UpdateWindow(handle, title);
			AddWindowControl(newWindow);
			actions.Enqueue(new AddEvent(this,newWindow));
		}
	
		delegate void AddWindowCallback(WindowIcon win);

		private void AddWindowControl(WindowIcon win)
		{
			try
			{
				if (this.InvokeRequired)
				{
					AddWindowCallback d = new AddWindowCallback(AddWindowControl);
					this.Invoke(d, new object[] { win });
				}
				else
				{
					Console.Write("Adding window icon...");
					this.Controls.Add(win);
					Console.WriteLine("Done.");
					// The full-size title overlay is sent behind every icon, so it never covers
					// the icons or takes their mouse events.
					titleOverlay.SendToBack();
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
		}


		private void UpdateCenterEdge(WindowIcon icon)
		{
			// The centre anchor is the middle of the client rectangle plus one pixel, with a K
			// ratio of 0.15.
			icon.CenterAnchor = new StaticEdge(icon, this.ClientRectangle.Width/2 + 1, this.ClientRectangle.Height/2 + 1);
			icon.CenterAnchor.SetKRatio(0.15);
		}

		public WindowIcon FindWindow(int num)
		{
			foreach(WindowIcon cur in windows)
			{
				if(cur.WindowNumber == num)
					return cur;
			}
			return null;
		}

		private WindowIcon CreateNewWindow(String name, String application, String path, int windowNumber, int x, int y)
		{
			Console.WriteLine("Creating new window: " + name + ".");
			WindowIcon newIcon = new WindowIcon(name, application, path, windowNumber, x, y);
			InitializeEdges(newIcon);
			windows.Add(newIcon);
			windowHandles.Add(windowNumber, newIcon);
			tracker.AddNewWindow(newIcon.WindowName, newIcon.WindowNumber);
			return newIcon;
		}

		private void InitializeEdges(WindowIcon newIcon)
		{
			foreach(WindowIcon cur in windows)
			{
				// Every pair of icons shares one Edge object, so the graph stays complete. This is
				// why OnPaint skips edges it has already drawn.
				Edge tempEdge = new Edge(cur, newIcon, 1, 1);
				newIcon.AddEdge(tempEdge);
				cur.AddEdge(tempEdge);
			}
		}

		//Removes the passed window from the windows ArrayList and removes its edges from the other windows.
		private void RemoveWindow(WindowIcon toRemove)
		{
			if(currentWindow == toRemove)
				currentWindow = null;
			// The icon leaves the list and the handle table before the other icons drop their
			// edges to it, so no later pass reaches it.
			windows.Remove(toRemove);
			windowHandles.Remove(toRemove.WindowNumber);
			tracker.RemoveWindow(toRemove);
			this.totalWindows--;
			// Disposed while still on the form, a tile gets no more mouse messages, whose handlers
			// expect a parent; the disposal also takes it off the form.
			toRemove.Dispose();
			this.Controls.Remove(toRemove);

			foreach (WindowIcon win in windows)
			{
				win.RemoveEdge(toRemove);
			}
			Console.WriteLine("Removing: " + toRemove.WindowName);
			actions.Enqueue(new DeleteEvent(this,toRemove));
		}

		private void InitializeNewFile()
		{
			//Get the filename to be appended with the extension '.txt'.
			String filename = DateTime.Now.ToString().Replace("/", ".").Replace(":", ".") + ".txt";
			// Any earlier log is closed before a new one is opened, so Reset starts a fresh file.
			if(this.file != null)
				this.file.Close();
			//set file to be equal to a new writer to the filename
			this.file = new StreamWriter(filename);
			
			//write out on a new line a start event
			file.WriteLine("START" + GraphEvent.DIVIDER + DateTime.Now);

			//for every window in the windows array...
			foreach(WindowIcon win in this.windows)
			{
				win.Dispose();
				this.Controls.Remove(win);
			}
			currentWindow = null;
			totalWindows = 0;
			windows.Clear();
			windowHandles.Clear();
			tracker.RemoveAllWindows();
			actions.Clear();
			activeHeuristics.Clear();
			// The rank heuristic must stay at index 0, because exportRelationshipsItem_Click casts
			// activeHeuristics[0] to it.
			activeHeuristics.Add(new WindowRankHeuristic(this));
		}
		
		private void loadBtn_Click(object sender, System.EventArgs e)
		{
			Import();
		}

		// resets all windows and records, then reloads the windows from the saved file
		private void Import()
		{
			// Before any export there is nothing to reload, so the current tiles stay.
			if(!File.Exists("SaveLoad.csv"))
				return;
			Reset();
			CsvReader reader = new CsvReader("SaveLoad.csv");
			String[] readFields;
			using(reader)
			{
				while((readFields = reader.GetCsvLine()) != null)
				{
					// Each CSV row holds name, application, path, handle, x and y, in the order
					// Export writes the first six fields.
					WindowIcon newWindow = CreateNewWindow(readFields[0], readFields[1], readFields[2], Convert.ToInt32(readFields[3]), Convert.ToInt32(readFields[4]), Convert.ToInt32(readFields[5]));
					newWindow.LocationAnchor = new AnchorEdge(newWindow, newWindow.Location.X, newWindow.Location.Y);
					UpdateCenterEdge(newWindow);
					AddWindowControl(newWindow);
					totalWindows++;
				}
			}
		}

		private void Export()
		{
			CsvWriter csvOut = new CsvWriter("SaveLoad.csv");
			using(csvOut)
			{
				foreach(WindowIcon win in this.windows)
				{
					csvOut.WriteFields(win.WindowName, win.Application, win.Path, win.WindowNumber, win.Location.X, win.Location.Y, win.WindowRank, win.Size);
				}
				csvOut.Close();
			}
		}

		// used for existing windows, sets new title, updates graph statics
		private void UpdateWindow(Int32 handle, String title)
		{
			WindowIcon updateWindow = (WindowIcon) windowHandles[handle];
			String oldTitle = updateWindow.WindowName;
			updateWindow.WindowName = title;
			tracker.UpdateWindowInfo(oldTitle, updateWindow);
		}

		private void tickButton_Click(object sender, System.EventArgs e)
		{
			RefreshClockTick(null, null);
			UpdateOpenWindows();
		}

		private void tickBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if(tickBox.Checked)
			{
				this.RefreshClock.Start();
				tickButton.Enabled = false;
			}
			else
			{
				this.RefreshClock.Stop();
				tickButton.Enabled = true;
			}
		}

		// reset, invalidate

		private void Reset()
		{
			InitializeNewFile();
			this.Invalidate();
		}

		private void resetButton_Click(object sender, System.EventArgs e)
		{
			foreach(WindowIcon win in this.windows)
			{
				this.Controls.Remove(win);
			}
			Reset();
		}

		// scatter
		private void scatterButton_Click(object sender, System.EventArgs e)
		{
			foreach(WindowIcon win in this.windows)
			{
				int x = random.Next(this.ClientRectangle.Width - WindowIcon.DEFAULT_SIZE);
				int y = random.Next(this.ClientRectangle.Height - WindowIcon.DEFAULT_SIZE - ControlPanel.ClientSize.Height);
				win.Location = new Point(x, y);
			}
			actions.Enqueue(new ScatterEvent(this));
					
		}

		private void exportRelationshipsItem_Click(object sender, System.EventArgs e)
		{
			((WindowRankHeuristic)this.activeHeuristics[0]).ExportRelationships("relationships", this.windows);
		}
		
		private void quitItem_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

		private void exportItem_Click(object sender, System.EventArgs e)
		{
			Export();
		}

		private void importItem_Click(object sender, System.EventArgs e)
		{
			Import();
		}

		private void showLabelsItem_Click(object sender, System.EventArgs e)
		{
			SetViewSpringLabels(!showLabelsItem.Checked);
		}

		private void SetViewSpringLabels(bool canView)
		{
			this.showSpringLabels = canView;
			this.showLabelsItem.Checked = canView;
		}

		private void springItem_Click(object sender, System.EventArgs e)
		{
			SetSpringForce(!springItem.Checked);
		}
	
		private void SetSpringForce(bool inUse)
		{
			this.useSpringForce = inUse;
			springItem.Checked = inUse;
		}

		private void SetElectricForce(bool inUse)
		{
			this.useElectricForce = inUse;
			electricItem.Checked = inUse;
		}

		private void electricItem_Click(object sender, System.EventArgs e)
		{
			SetElectricForce(!electricItem.Checked);
		}


		private void exportBtn_Click(object sender, System.EventArgs e)
		{
			Export();
		}

		private void textBox1_TextChanged(object sender, System.EventArgs e)
		{

		}
		
		private void springConstantsItem_Click(object sender, System.EventArgs e)
		{
			springDialog = new SpringDialog();
		}

		private void trayIcon_DoubleClick(object sender, System.EventArgs e)
		{
			ToggleShowHide();
		}

	///<summary>
	///	Sets the WinEventHook that listens for foreground window switches (from winuser.h in User32.dll)
	///</summary>
		private void SetWindowSwitchListener()
		{
			// Add hook and register the delegate
			wep = new Win32.WinEventProc(WinHooker);  // Register Delegate
			// The delegate is held in a static field so the garbage collector does not collect it
			// while the native hook still calls it.
			foreHook = Win32.SetWinEventHook(Win32.EVENT_SYSTEM_FOREGROUND,
				Win32.EVENT_SYSTEM_FOREGROUND, 0, 
				wep,		//Our eventListenerDelegate for window tracking
				0,0, //Listen to all valid process ids
				0);	//Listen to all valid thread ids
		}
	///<summary>
	///Listens (with some event cuing) for System level changes to the windows desktop, and queues the proper actions for Taskposé to take that align to these changes.
	///</summary>
		public void WinHooker(int hWinEventHook, uint theEvent, int handle, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime)
		{
			if(theEvent == Win32.EVENT_SYSTEM_FOREGROUND)
			{
				// A zero handle is let through as well and maps to no icon, so SetCurrentWindow
				// receives null.
				if(IsTaskbarWindow((IntPtr) handle) || (IntPtr) handle == IntPtr.Zero)
				{
					if(SWITCH_SOUND)
						Win32.PlaySound("Windows XP Default.wav", this);
					SetCurrentWindow(windowHandles[handle] as WindowIcon);
					// Outside DEBUG, the overlay hides itself whenever another window comes to the
					// foreground.
					if(!DEBUG && TaskposeInForeground())
					{
						HideTaskpose();
					}
				}
			}
		}

	///<summary>
	///Identifies windows that have a specific set of attributes, and either ignores them or uses them in the taskposé fly-in view screens.
	///</summary>
		public static bool IsTaskbarWindow(IntPtr hWnd)
		{
			long exstyle = Win32.GetWindowLongPtr(hWnd, Win32.GWL_EXSTYLE);
			IntPtr owner = Win32.GetParent(hWnd);
			bool visible = Win32.IsWindowVisible(hWnd);
			// Only unowned windows whose parent is none or the desktop count. Visible tool windows
			// are left out.
			bool ownerApp = (Win32.GetWindow(hWnd, Win32.GW_OWNER) == 0) && (owner == IntPtr.Zero || owner == Win32.GetDesktopWindow());
			bool toolwin = ((exstyle & Win32.WS_EX_TOOLWINDOW) == Win32.WS_EX_TOOLWINDOW);
			return visible  && ownerApp && !toolwin;
		}
	///<summary>
	///Called by the EnumWindows API for each top-level window; collects the handles of the taskbar windows.
	///</summary>
		public bool WindowCallback(IntPtr hWnd, IntPtr lParam)
		{
			try {
				if(IsTaskbarWindow(hWnd))
				{
					// The managed list travels through the native lParam as a GCHandle. It stays
					// valid because EnumWindows returns only after every callback, and the handle
					// is freed afterwards.
					GCHandle gch = (GCHandle) lParam;
					ArrayList list = (ArrayList) gch.Target;
					list.Add((int) hWnd);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("GetWindowText() Error:\r\n\r\nMessage: " + ex.Message + "\r\nSource: " + ex.Source + "\r\nTarget Site: " + ex.TargetSite + "\r\nStack Trace: " + ex.StackTrace, "Application Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return true;
		}
		private void OpenProgramClockTick(Object sender, ElapsedEventArgs args)
		{
			lock(this)
			{
				UpdateOpenWindows();
			}
			// The refresh clock starts on the first open-program tick, after at least one
			// enumeration has filled the window list, unless Tick Automatically is off.
			if(!RefreshClock.Enabled && tickBox.Checked)
				RefreshClock.Start();
		}

		private void UpdateOpenWindows()
		{
			Win32.EnumWindowEventHandler callWinEnum = new Win32.EnumWindowEventHandler(WindowCallback);
			ArrayList foundHandles = new ArrayList();
			GCHandle lp = GCHandle.Alloc(foundHandles);
			Win32.EnumWindows(callWinEnum, (IntPtr) lp);		
			lp.Free();
							
			foreach(int win in foundHandles)
			{		
				string name = Win32.GetWindowText(win);
				if(windowHandles.ContainsKey(win))
				{
					UpdateWindowDelegate d = new UpdateWindowDelegate(UpdateWindow);
					this.Invoke(d, new object[]{win, name});
				}
				else if(!isBlacklisted(name))
				{
					try
					{
						AddWindowDelegate n = new AddWindowDelegate(AddWindow);
						this.Invoke(n,new object[]{win,name});
					}
					catch (Exception ex)
					{
						Console.WriteLine(ex);
					}
				}
			}

			// Icons whose handles were not enumerated are collected first and removed afterwards,
			// because changing the Hashtable while enumerating it throws.
			IDictionaryEnumerator en = windowHandles.GetEnumerator();
			ArrayList foundWindows = new ArrayList();
			while (en.MoveNext())
			{

				if (!foundHandles.Contains(en.Key))
				{

					foundWindows.Add((WindowIcon)en.Value);
				}
			}
			// RemoveWindow changes Controls, so it is marshalled to the UI thread.
			foreach (Object o in foundWindows)
			{
				RemoveWindowDelegate n = new RemoveWindowDelegate(RemoveWindow);
				this.Invoke(n, new object[] { o});
				
			}
			
		}
		private delegate void RemoveWindowDelegate(WindowIcon toRemove);
		private delegate void UpdateWindowDelegate(Int32 handle, String title);
		private delegate void AddWindowDelegate(Int32 handle, String title);
		private delegate void UpdateSizeDelegate(WindowIcon win, Size newSize);
		private delegate void UpdateLocationDelegate(WindowIcon win, Point newLocation);
	///<summary>
	///Checks whether the title contains one of the blacklisted window titles.
	///</summary>
		private bool isBlacklisted(String title)
		{
			// Matching is by substring, so any title containing one of these strings is skipped.
			String[] blacklist = new String[] {"Available Networks", "Taskposé - Microsoft Visual C# .NET [run] - "};
			for(int i = 0; i < blacklist.Length; i++)
			{
				if(title.IndexOf(blacklist[i]) != -1)
					return true;
			}
			return false;
		}
	///<summary>
	///Updates and Saves the current graph before closing the window.
	///</summary>
		private void Taskposé_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			trayIcon.Visible = false;
			Win32.UnhookWinEvent(foreHook);
			UnregisterGlobalHotKey();
			file.WriteLine("END" + GraphEvent.DIVIDER + DateTime.Now);
			file.Close();
			
			// Environment.Exit ends the process outright, including any timer threads still
			// running.
			Environment.Exit(0);
		}

	///<summary>
	///Recalculates the center anchors of the windows when the form is resized.
	///</summary>
		private void Taskposé_Resize(object sender, System.EventArgs e)
		{
			// The centre anchors are rebuilt so they follow the new middle of the client area.
			foreach(WindowIcon win in windows)
			{
				UpdateCenterEdge(win);
			}
		}

	///<summary>
	///Hides the interface and stops taking screenshots.
	///</summary>
		public void HideTaskpose()
		{
			// Screenshots stop while the overlay is hidden, and ShowTaskpose restarts them.
			ScreenshotClock.Stop();
			this.Hide();
			if(DEBUG)
			{
				tracker.Hide();
				if(springDialog != null)
					springDialog.Hide();
			}
		}

		private void ShowTaskpose()
		{
			ScreenshotClock.Start();
			base.Show();
			this.Invalidate();
			// The overlay is brought to the front so it receives the keyboard after being shown by
			// the hotkey or tray icon.
			Win32.SetForegroundWindow(this.Handle);
			if(DEBUG)
			{
				tracker.Show();
				if(springDialog != null)
					springDialog.Show();
			}
			
		}

		private void InitializeTitleOverlay()
		{
			titleOverlay = new ShadowLabel();
			titleOverlay.Font = new Font("Times New Roman", ShadowLabel.FONT_SIZE, FontStyle.Bold | FontStyle.Italic);
			titleOverlay.ForeColor = Color.White;
			titleOverlay.BackColor = Color.Transparent;
			titleOverlay.Visible = false;
			titleOverlay.Location = new Point(0, 0);
			titleOverlay.Dock = DockStyle.Top;
			titleOverlay.Size = new Size(this.ClientRectangle.Width, this.ClientRectangle.Height);
			titleOverlay.DrawGradient = false;
			this.Controls.Add(titleOverlay);
		}
	///<summary>
	///Adds the large font window title when the mouse hovers over a window.
	///</summary>
		public void AddTitleOverlay(WindowIcon win)
		{
			titleOverlay.Text = win.WindowName;
			titleOverlay.Visible = true;
		}
		
		/// <SPECIAL>
		/// RemoveTitleOverlay()  Removed the now-unnecessary Title Overlay.
		/// </SPECIAL>
		public void RemoveTitleOverlay()
		{
			titleOverlay.Visible = false;
		}
	///<summary>
	///	Registers a global hotkey with the OS for this window.
	///</summary>
		private void RegisterGlobalHotKey(Keys hotkey, int modifiers)
		{
			try
			{
				// One id per session
				string id = Thread.CurrentThread.ManagedThreadId.ToString("X8") + this.Name;
				hotkeyID = GlobalAddAtom(id);
				if (hotkeyID == 0)
				{
					// Throwing sends both failures to the catch, which releases the atom and sets
					// the id back to zero.
					throw new Exception("Unable to generate unique hotkey ID. Error code: " + Marshal.GetLastWin32Error().ToString());
				}
		
				// Actually register the hotkey
				if (RegisterHotKey(this.Handle, hotkeyID, modifiers, (int)hotkey) == 0)
				{
					throw new Exception("Unable to register hotkey. Error code: " + Marshal.GetLastWin32Error().ToString());
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
		
				UnregisterGlobalHotKey();
			}
		
		}
		
		/// <SPECIAL>
		/// Unregisters the session's active hotkey.
		/// </SPECIAL>
		private void UnregisterGlobalHotKey()
		{
			// An id of zero means no hotkey or atom is held, so calling this twice is harmless.
			if (hotkeyID != 0)
			{
				UnregisterHotKey(this.Handle, hotkeyID);

				// Clean up the unique id Atom from before
				GlobalDeleteAtom(hotkeyID);
				hotkeyID = 0;
			}
		}
	///<summary>
	///	Register a global hotkey when Taskposé is loaded.
	///</summary>
		private void Taskposé_Load(object sender, System.EventArgs e)
		{
			// Register ALT+TILDE
			RegisterGlobalHotKey(Keys.Oemtilde, MOD_ALT);
		}

	///<summary>
	///Generates events based on the hotkey event cued from Windows.
	///</summary>
		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m); 
			// 0x0312 is WM_HOTKEY. The event records the state about to be entered before the
			// toggle runs.
			if(m.Msg == 0x0312)
			{
				actions.Enqueue(new HotKeyEvent(this, (!TaskposeInForeground())));
				ToggleShowHide();
			}
		}
	///<summary>
	///Hides or shows the Taskposé interface when it recieves the hotkey event.
	///</summary>
		private void ToggleShowHide()
		{
			if(TaskposeInForeground())
			{
				HideTaskpose();
			}
			else
			{
				ShowTaskpose();
			}
		}
	///<summary>
	///Checks whether Taskposé is in the foreground or visible.
	///</summary>
		private bool TaskposeInForeground()
		{
			// A visible overlay counts as foreground, so the hotkey hides it even when another
			// window has focus.
			return Win32.GetForegroundWindow() == this.Handle || this.Visible;
		}

		protected override void Dispose(bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		~Taskposé()
		{
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Taskposé));
			this.tickButton = new System.Windows.Forms.Button();
			this.tickBox = new System.Windows.Forms.CheckBox();
			this.resetButton = new System.Windows.Forms.Button();
			this.scatterButton = new System.Windows.Forms.Button();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.fileItem = new System.Windows.Forms.MenuItem();
			this.importItem = new System.Windows.Forms.MenuItem();
			this.exportItem = new System.Windows.Forms.MenuItem();
			this.quitItem = new System.Windows.Forms.MenuItem();
			this.forcesItem = new System.Windows.Forms.MenuItem();
			this.springItem = new System.Windows.Forms.MenuItem();
			this.electricItem = new System.Windows.Forms.MenuItem();
			this.showLabelsItem = new System.Windows.Forms.MenuItem();
			this.springConstantsItem = new System.Windows.Forms.MenuItem();
			this.ControlPanel = new System.Windows.Forms.Panel();
			this.taskposeLabel = new System.Windows.Forms.Label();
			this.trayIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.exportRelationshipsItem = new System.Windows.Forms.MenuItem();
			this.ControlPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// tickButton
			// 
			this.tickButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.tickButton.BackColor = System.Drawing.Color.Gainsboro;
			this.tickButton.Enabled = false;
			this.tickButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.tickButton.Location = new System.Drawing.Point(432, 0);
			this.tickButton.Name = "tickButton";
			this.tickButton.Size = new System.Drawing.Size(48, 32);
			this.tickButton.TabIndex = 1;
			this.tickButton.Text = "Tick";
			this.tickButton.Click += new System.EventHandler(this.tickButton_Click);
			// 
			// tickBox
			// 
			this.tickBox.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.tickBox.BackColor = System.Drawing.Color.Gainsboro;
			this.tickBox.Checked = true;
			this.tickBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.tickBox.Location = new System.Drawing.Point(480, 0);
			this.tickBox.Name = "tickBox";
			this.tickBox.Size = new System.Drawing.Size(120, 32);
			this.tickBox.TabIndex = 2;
			this.tickBox.Text = "Tick Automatically";
			this.tickBox.CheckedChanged += new System.EventHandler(this.tickBox_CheckedChanged);
			// 
			// resetButton
			// 
			this.resetButton.BackColor = System.Drawing.Color.Gainsboro;
			this.resetButton.Location = new System.Drawing.Point(64, 0);
			this.resetButton.Name = "resetButton";
			this.resetButton.Size = new System.Drawing.Size(64, 32);
			this.resetButton.TabIndex = 5;
			this.resetButton.Text = "Reset";
			this.resetButton.Click += new System.EventHandler(this.resetButton_Click);
			// 
			// scatterButton
			// 
			this.scatterButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.scatterButton.BackColor = System.Drawing.Color.Gainsboro;
			this.scatterButton.Location = new System.Drawing.Point(0, 0);
			this.scatterButton.Name = "scatterButton";
			this.scatterButton.Size = new System.Drawing.Size(64, 32);
			this.scatterButton.TabIndex = 7;
			this.scatterButton.Text = "Scatter";
			this.scatterButton.Click += new System.EventHandler(this.scatterButton_Click);
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.fileItem,
																					  this.forcesItem});
			// 
			// fileItem
			// 
			this.fileItem.Index = 0;
			this.fileItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.importItem,
																					  this.exportItem,
																					  this.quitItem});
			this.fileItem.Text = "File";
			// 
			// importItem
			// 
			this.importItem.Index = 0;
			this.importItem.Text = "Import";
			this.importItem.Click += new System.EventHandler(this.importItem_Click);
			// 
			// exportItem
			// 
			this.exportItem.Index = 1;
			this.exportItem.Text = "Export";
			this.exportItem.Click += new System.EventHandler(this.exportItem_Click);
			// 
			// quitItem
			// 
			this.quitItem.Index = 2;
			this.quitItem.Text = "Quit";
			this.quitItem.Click += new System.EventHandler(this.quitItem_Click);
			// 
			// forcesItem
			// 
			this.forcesItem.Index = 1;
			this.forcesItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.springItem,
																					  this.electricItem,
																					  this.showLabelsItem,
																					  this.springConstantsItem,
																					  this.exportRelationshipsItem});
			this.forcesItem.Text = "Forces";
			// 
			// springItem
			// 
			this.springItem.Checked = true;
			this.springItem.Index = 0;
			this.springItem.Text = "Spring";
			this.springItem.Click += new System.EventHandler(this.springItem_Click);
			// 
			// electricItem
			// 
			this.electricItem.Checked = true;
			this.electricItem.Index = 1;
			this.electricItem.Text = "Electric";
			this.electricItem.Click += new System.EventHandler(this.electricItem_Click);
			// 
			// showLabelsItem
			// 
			this.showLabelsItem.Index = 2;
			this.showLabelsItem.Text = "Show Spring Labels";
			this.showLabelsItem.Click += new System.EventHandler(this.showLabelsItem_Click);
			// 
			// springConstantsItem
			// 
			this.springConstantsItem.Index = 3;
			this.springConstantsItem.Text = "Spring Constants...";
			this.springConstantsItem.Click += new System.EventHandler(this.springConstantsItem_Click);
			// 
			// ControlPanel
			// 
			this.ControlPanel.BackColor = System.Drawing.SystemColors.InactiveCaptionText;
			this.ControlPanel.Controls.Add(this.taskposeLabel);
			this.ControlPanel.Controls.Add(this.resetButton);
			this.ControlPanel.Controls.Add(this.scatterButton);
			this.ControlPanel.Controls.Add(this.tickButton);
			this.ControlPanel.Controls.Add(this.tickBox);
			this.ControlPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.ControlPanel.Location = new System.Drawing.Point(0, 502);
			this.ControlPanel.Name = "ControlPanel";
			this.ControlPanel.Size = new System.Drawing.Size(592, 32);
			this.ControlPanel.TabIndex = 11;
			// 
			// taskposeLabel
			// 
			this.taskposeLabel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.taskposeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.taskposeLabel.Location = new System.Drawing.Point(128, 0);
			this.taskposeLabel.Name = "taskposeLabel";
			this.taskposeLabel.Size = new System.Drawing.Size(304, 32);
			this.taskposeLabel.TabIndex = 8;
			this.taskposeLabel.Text = "Taskposé";
			this.taskposeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// trayIcon
			// 
			this.trayIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("statusBar.Icon")));
			this.trayIcon.Text = "Show/Hide Taskposé";
			this.trayIcon.Visible = true;
			this.trayIcon.DoubleClick += new System.EventHandler(this.trayIcon_DoubleClick);
			// 
			// exportRelationshipsItem
			// 
			this.exportRelationshipsItem.Index = 4;
			this.exportRelationshipsItem.Text = "Export Relationships";
			this.exportRelationshipsItem.Click += new System.EventHandler(this.exportRelationshipsItem_Click);
			// 
			// Taskposé
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.MidnightBlue;
			this.ClientSize = new System.Drawing.Size(592, 534);
			this.Controls.Add(this.ControlPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu;
			this.Name = "Taskposé";
			this.ShowInTaskbar = false;
			this.Text = "Taskposé";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Resize += new System.EventHandler(this.Taskposé_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Taskposé_Closing);
			this.Load += new System.EventHandler(this.Taskposé_Load);
			this.ControlPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <NEWREADME date="9/10/05">
		/// The main entry point for the application.
		/// </NEWREADME>
		[STAThread]
		static void Main() 
		{
			Application.Run(new Taskposé());
		}
	}
}
