/*
 * A control tile that stands for one desktop window in the switcher. It draws a scaled screenshot,
 * the window's icon and a one-line title, and it frames the tile when the parent reports it as the
 * current window. Each tile keeps a list of graph edges plus an anchor edge and a center edge. A
 * left press starts a drag, and the tile moves once the pointer has gone five pixels; on release
 * the parent settles the bounds and the anchor follows. A press with no drag switches to the
 * window, and every release queues a drag event on the parent.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using Taskposé.Events;
using VALTAZO.Guardian.RuntimeComponents;

namespace Taskposé
{
	public class WindowIcon : Control
	{
		private System.ComponentModel.Container components = null;
		private string name;
		private string application;
		private string path;
		/// <summary>
		/// Cast to IntPtr and used as the native window handle for capture, minimize checks,
		/// restoring and switching.
		/// </summary>
		private int windowNumber;
		private Bitmap icon;
		private Bitmap screenCapture;
		public string WindowName
		{
			get { return name; }
			set { name = value; }
		}
		public string Application
		{
			get { return application; }
			set { application = value; }
		}
		public string Path
		{
			get { return path; }
			set { path = value; }
		}
		public int WindowNumber
		{
			get { return windowNumber; }
			set { windowNumber = value; }
		}
		public Bitmap Icon
		{
			get { return icon; }
			set
			{
				// The replaced bitmap is disposed, so a caller that sets a new icon must stop
				// using the old one.
				Bitmap temp = icon;
				icon = value;
				if (temp != null) temp.Dispose();
				Invalidate();
			}
		}
		public Bitmap ScreenCapture
		{
			get { return screenCapture; }
			set
			{
				Bitmap temp = screenCapture;
				screenCapture = value;
				// The two shared placeholder images are never disposed here, because every tile
				// may point at them.
				if (temp != null && temp != DefaultMinimizedImage && temp != LoadingImage)
				{
					temp.Dispose();
				}
				Invalidate();
			}
		}
		/// <summary>
		/// Holds Edge objects. GetEdge casts by index, and RemoveEdge removes whatever
		/// GetEdgeForTarget returns, which is null when no edge reaches the target.
		/// </summary>
		private ArrayList edges = new ArrayList();
		private double windowRank = 1.0;
		public double WindowRank
		{
			get { return windowRank; }
			set
			{
				windowRank = value;
				Invalidate();
			}
		}
		private AnchorEdge anchor = null;
		public AnchorEdge LocationAnchor
		{
			get { return anchor; }
			set { anchor = value; }
		}
		private StaticEdge centerAnchor = null;
		public StaticEdge CenterAnchor
		{
			get { return centerAnchor; }
			set { centerAnchor = value; }
		}
		private bool manualAnchor = false;
		public bool ManualAnchor
		{
			get { return manualAnchor; }
			set { manualAnchor = value; }
		}

		public static readonly int DEFAULT_SIZE = 115;
		public static readonly int TITLE_HEIGHT = 15;
		private static readonly Color DefaultColor = Color.Aquamarine;
		private static readonly Font TitleFont = new Font("Tahoma", 9);
		private static readonly Size MinimizedSize = new Size(160, 31);
		/// <summary>
		/// Both placeholder images are loaded once from embedded resources, scaled to a
		/// DEFAULT_SIZE square and shared by all tiles.
		/// </summary>
		private static readonly Bitmap DefaultMinimizedImage = new Bitmap(Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("Taskposé.Minimized.gif")), new Size(DEFAULT_SIZE, DEFAULT_SIZE));

		private static readonly Bitmap LoadingImage = new Bitmap(Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("Taskposé.Loading.gif")), new Size(DEFAULT_SIZE, DEFAULT_SIZE));

		/// <summary>
		/// This starts at construction time, so UpdateScreenshot does nothing during the first five
		/// seconds of a tile's life.
		/// </summary>
		private DateTime lastUpdate = DateTime.Now;
		private static readonly int DRAG_THRESHOLD = 5;
		/// <summary>
		/// dragging is true from a left press until release. hasDragged records whether that press
		/// passed the threshold, and on release it decides between a switch and a move.
		/// </summary>
		private bool dragging = false;
		private bool hasDragged = false;

		public WindowIcon()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			AddContextMenu();

			Size = new Size(DEFAULT_SIZE, DEFAULT_SIZE);
			Location = new Point(0, 0);
			Cursor = Cursors.Hand;
			windowRank = 1.0;
			// The tile starts on the loading placeholder. UpdateScreenshot later replaces it with
			// a capture or, for a minimized window, with the minimized image.
			screenCapture = LoadingImage;
			// With these styles all painting happens in OnPaint into a back buffer, and there is
			// no separate background erase.
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
		}

		public WindowIcon(string s, int windowNumber) : this()
		{
			WindowName = s;
			this.windowNumber = windowNumber;
		}

		public WindowIcon(string s, int windowNumber, int x, int y) : this(s, windowNumber)
		{
			Location = new Point(x, y);
		}

		public WindowIcon(string name, string application, string path, int windowNumber, int x, int y) : this(name, windowNumber, x, y)
		{
			Application = application;
			Path = path;
		}

		public void AddEdge(Edge newEdge)
		{
			edges.Add(newEdge);
		}

		public Edge GetEdge(int index)
		{
			return (Edge)edges[index];
		}

		public void RemoveEdge(WindowIcon target)
		{
			edges.Remove(GetEdgeForTarget(target));
		}

		/// <summary>
		/// Compares the far end of each edge with target and returns the first match, or null when
		/// no edge matches.
		/// </summary>
		public Edge GetEdgeForTarget(WindowIcon target)
		{
			foreach (Edge edge in edges)
			{
				if (edge.GetAdjacentVertex(this).Equals(target))
					return edge;
			}
			return null;
		}

		public int NumEdges()
		{
			return edges.Count;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics graphics = e.Graphics;

			#region Since we have to do this a lot
			// The colour matrix leaves RGB alone and scales alpha by 0.8, which draws at 80%
			// opacity. It applies to the screenshot while dragging and to the icon at all times.
			float[][] array = { new float[] { 1, 0, 0, 0, 0 },
								new float[] { 0, 1, 0, 0, 0 },
								new float[] { 0, 0, 1, 0, 0 },
								new float[] { 0, 0, 0, 0.8f, 0 },
								new float[] { 0, 0, 0, 0, 1 } };
			ColorMatrix cm = new ColorMatrix(array);
			ImageAttributes ia = new ImageAttributes();
			ia.SetColorMatrix(cm, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
			#endregion

			try
			{
				if (LocationAnchor != null)
				{
					using (Brush background = new SolidBrush(Color.Bisque))
					{
						graphics.FillRectangle(background, Location.X, Location.Y, Size.Width, Size.Height);
					}
				}
				using (Brush b = new SolidBrush(WindowIcon.DefaultColor))
				{
					if (screenCapture == null)
					{
						graphics.FillEllipse(b, 0, 0, Size.Width, Size.Height);
					}
					else
					{
						// Takes the same lock that UpdateScreenshot holds while it swaps in a new
						// image, whose setter disposes the old one.
						lock (screenCapture)
						{
							try
							{
								if (dragging)
								{
									// The image fills the tile except the bottom TITLE_HEIGHT
									// pixels, which stay free for the title.
									graphics.DrawImage(screenCapture,
										new Rectangle(0, 0, Size.Width, Size.Height - TITLE_HEIGHT),
										0, 0, screenCapture.Width, screenCapture.Height,
										GraphicsUnit.Pixel, ia);
								}
								else
								{
									graphics.DrawImage(screenCapture, 0, 0, Size.Width, Size.Height - TITLE_HEIGHT);
								}
							}
							catch (Exception ex)
							{
								Console.WriteLine(ex.Message);
								Console.WriteLine(ex.StackTrace);
							}
						}
					}
					// A 5-pixel orange-red frame marks the tile the parent reports as its current
					// window.
					if (this == ((Taskposé)Parent).GetCurrentWindow())
					{
						using (Pen p = new Pen(Color.OrangeRed))
						{
							p.Width = 5f;
							graphics.DrawRectangle(p, 0, 0, Size.Width - 1, Size.Height - 1);
						}
					}
					// With no icon, a 10-pixel dot in the default colour sits at the top-left. An
					// icon is drawn at its own size against the top-right corner.
					if (icon == null)
					{
						graphics.FillEllipse(b, 0, 0, 10, 10);
					}
					else
					{
						graphics.DrawImage(icon,
							new Rectangle(Size.Width - icon.Size.Width, 0, icon.Width, icon.Height),
							0, 0, icon.Width, icon.Height,
							GraphicsUnit.Pixel, ia);
					}
				}
				using (Brush titleBrush = new SolidBrush(Color.White))
				{
					// Only the first wrapped line is shown, with a trailing " -" cut, and the line
					// is centred: a 115-wide tile with a 75-pixel line starts it at x = 20.
					string txt = ShadowLabel.LineWrapTitle(WindowName, Size.Width, TitleFont, graphics);
					if (txt.IndexOf("\n") != -1)
					{
						txt = txt.Substring(0, txt.IndexOf("\n"));
						if (txt.EndsWith(" -"))
							txt = txt.Remove(txt.LastIndexOf(" -"), 2);
					}
					int lineLen = ShadowLabel.LineLength(txt, TitleFont, graphics);
					graphics.DrawString(txt, TitleFont, titleBrush, (Size.Width - lineLen) / 2, Size.Height - TITLE_HEIGHT);
				}
			}
			catch (Exception ex)
			{
				// Any painting error is written to standard error with the control's Name instead
				// of being raised.
				Console.Error.WriteLine(Name);
				Console.Error.WriteLine(ex.StackTrace);
				Console.Error.WriteLine(ex.Message);
			}
			finally
			{
				ia.Dispose();
			}
		}

		/// <summary>
		/// Location is in parent coordinates, so the circle surrounds the tile when g belongs to
		/// the parent. The circle is always DEFAULT_SIZE wide, whatever the tile's size.
		/// </summary>
		public void PaintOutline(Graphics g)
		{
			using (Brush b = new SolidBrush(Color.Red))
			using (Pen p = new Pen(b, 3))
			{
				g.DrawArc(p, new Rectangle(Location.X, Location.Y, DEFAULT_SIZE, DEFAULT_SIZE), 0f, 360f);
			}
		}

		public override string ToString()
		{
			return WindowName + " (" + WindowIcon.DefaultColor.Name + ")";
		}

		#region Component Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The shared placeholder images are skipped so that other tiles can keep drawing them.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
				if (ScreenCapture != null && ScreenCapture != DefaultMinimizedImage && ScreenCapture != LoadingImage)
					ScreenCapture.Dispose();
				if (Icon != null)
					Icon.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.WindowIcon_MouseUp);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.WindowIcon_MouseMove);
			this.MouseLeave += new EventHandler(WindowIcon_MouseLeave);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.WindowIcon_MouseDown);
			this.MouseEnter += new EventHandler(WindowIcon_MouseEnter);
		}
		#endregion
		private bool invalidatePosted = false;

		/// <summary>
		/// Invalidates the tile on the UI thread. The clocks' threads invalidate tiles too, and
		/// Mono keeps a double-buffered control's invalid region where only the painting thread
		/// may change it. Ranking after a switch invalidates every tile forty times, so one posted
		/// call stands for all that come before it runs.
		/// </summary>
		public new void Invalidate()
		{
			// A call on the UI thread, or before the handle exists, invalidates at once, since
			// BeginInvoke needs a handle.
			if (!InvokeRequired || !IsHandleCreated)
				base.Invalidate();
			else if (!invalidatePosted)
			{
				invalidatePosted = true;
				BeginInvoke(new MethodInvoker(() =>
				{
					// The flag is cleared before invalidating, so a request that arrives during
					// the repaint posts a new call.
					invalidatePosted = false;
					base.Invalidate();
				}));
			}
		}

		/// <summary>
		/// Refreshes at most once every five seconds; a call 3.2 seconds after the last refresh
		/// returns at once. A minimized window is not printed: only the loading image gives way to
		/// the minimized one, and an existing capture is kept. Otherwise the window is printed,
		/// scaled with bicubic interpolation to the tile's size and swapped in under the lock on
		/// the old image.
		/// </summary>
		public void UpdateScreenshot()
		{
			TimeSpan timeSince = DateTime.Now.Subtract(lastUpdate);
			if (timeSince.TotalSeconds < 5) return;
			lastUpdate = DateTime.Now;
			if (Win32.IsIconic((IntPtr)WindowNumber))
			{
				if (ScreenCapture == LoadingImage)
				{
					lock (ScreenCapture)
					{
						ScreenCapture = DefaultMinimizedImage;
					}
				}
			}
			else
			{
				try
				{
					Bitmap screen = WindowCapture.PrintWindow((Taskposé)Parent, this, (IntPtr)WindowNumber, WindowCapture.PrintWindowFlags.PW_ALL);
					Bitmap resized = new Bitmap(Size.Width, Size.Height);
					Graphics resizer = Graphics.FromImage(resized);
					resizer.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
					resizer.DrawImage(screen, 0, 0, Size.Width, Size.Height);
					resizer.Dispose();
					screen.Dispose();
					lock (ScreenCapture)
					{
						ScreenCapture = resized;
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.Message);
					Console.WriteLine(ex.StackTrace);
				}
				finally
				{
					// The repaint runs whether or not the capture succeeded.
					Invalidate();
				}
			}
		}

		private void WindowIcon_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Only a left press starts a drag. Both the start and last points are in tile
			// coordinates, and the tile is raised above its siblings.
			if (e.Button.Equals(MouseButtons.Left))
			{
				if (!dragging)
				{
					dragging = true;
					hasDragged = false;
					startX = lastX = e.X;
					startY = lastY = e.Y;

					BringToFront();
				}
			}
		}

		/// <summary>
		/// Once a press has moved, the threshold stays passed. Before that, either axis must move 5
		/// pixels: a move from (10, 10) to (14, 15) passes on Y.
		/// </summary>
		private bool hasPassedThreshold(MouseEventArgs e)
		{
			if (hasDragged)
				return true;
			return (Math.Abs(e.X - startX) >= DRAG_THRESHOLD) || (Math.Abs(e.Y - startY) >= DRAG_THRESHOLD);
		}

		private void WindowIcon_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (dragging && hasPassedThreshold(e))
			{
				// lastX and lastY keep the press point. Because the tile follows the pointer, e
				// stays near that point, and the difference moves the tile by how far the pointer
				// strayed.
				if (e.X != lastX || e.Y != lastY)
				{
					hasDragged = true;
					int dx = e.X - lastX;
					int dy = e.Y - lastY;

					Location = new Point(Location.X + dx, Location.Y + dy);
					Invalidate();
				}
			}
		}

		private int startX;
		private int startY;
		private int lastX;
		private int lastY;

		private void DropWindowIcon()
		{
			// The parent returns non-overlapping bounds for this tile at its size, and the anchor
			// then moves to the new location. LocationAnchor must be set, because it is
			// dereferenced here.
			Rectangle rect = ((Taskposé)Parent).ResizeFixOverlaps(this, Size);
			Bounds = rect;
			LocationAnchor.UpdateLocation();
			Invalidate();
		}

		private void WindowIcon_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Every left release ends a drag and settles the tile, even if the pointer never
			// passed the threshold. Every release, for any button, also queues a DragEvent at the
			// end.
			if (dragging)
			{
				dragging = false;
				DropWindowIcon();
			}
			// A left press without a drag switches to the window: restore if minimized, record
			// the switch, bring it forward and hide the switcher. A right press opens the menu.
			if (!hasDragged && e.Button == MouseButtons.Left) // switch
			{
				// unminimize if minimized
				if (Win32.IsIconic((IntPtr)WindowNumber))
				{
					Win32.ShowWindowAsync((IntPtr)WindowNumber, Win32.WindowState.SHOW);
					Win32.RedrawWindow((IntPtr)WindowNumber, IntPtr.Zero, IntPtr.Zero, 0x583);
				}
				((Taskposé)Parent).actions.Enqueue(new TaskposeSwitchEvent((Taskposé)Parent, this));
				Win32.SetForegroundWindow((IntPtr)WindowNumber);
				((Taskposé)Parent).HideTaskpose();
			}
			((Taskposé)Parent).actions.Enqueue(new DragEvent((Taskposé)Parent, this));
		}

		private void WindowIcon_MouseEnter(object sender, EventArgs e)
		{
			((Taskposé)Parent).AddTitleOverlay(this);
		}

		private void WindowIcon_MouseLeave(object sender, EventArgs e)
		{
			((Taskposé)Parent).RemoveTitleOverlay();
		}

		public void AddContextMenu()
		{
			// lockWindow_Click relabels MenuItems[0], so it depends on the anchor toggle being the
			// first item added.
			ContextMenu context = new ContextMenu();
			ContextMenu = context;
			MenuItem lockWindow = new MenuItem();
			MenuItem closeWindow = new MenuItem();
			lockWindow.Text = "Anchor";
			closeWindow.Text = "Close";
			lockWindow.Click += new EventHandler(lockWindow_Click);
			closeWindow.Click += new EventHandler(closeWindow_Click);
			context.MenuItems.Add(lockWindow);
		}

		private void closeWindow_Click(object sender, EventArgs e)
		{

		}

		private void lockWindow_Click(object sender, EventArgs e)
		{
			// Turning the anchor on sets its stiffness to STRONG_ANCHOR_K, which is 1.0 against
			// the 0.01 default, and turning it off changes only the label here. In both cases a
			// ManualAnchorEvent with the new state is queued.
			ManualAnchor = !ManualAnchor;
			if (ManualAnchor)
			{
				LocationAnchor.AnchorK = AnchorEdge.STRONG_ANCHOR_K;
				ContextMenu.MenuItems[0].Text = "Unanchor";
			}
			else
			{
				ContextMenu.MenuItems[0].Text = "Anchor";
			}
			((Taskposé)Parent).actions.Enqueue(new ManualAnchorEvent((Taskposé)Parent, this, ManualAnchor));
		}
	}
}
