/*
 * Lists each tracked window as "number-name" in a list box and lets the user edit the selected
 * window's name, application and path. The list box text is the only link back to a window: the
 * number before the first dash is parsed and passed to the manager's FindWindow, so every entry
 * must keep that layout. The manager keeps the list in step through AddNewWindow, RemoveWindow and
 * UpdateWindowInfo. An application change is not applied to the graph here but queued on the
 * manager's actions as an ApplicationEvent.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Taskposé.Events;

namespace Taskposé
{
	/// <summary>
	/// This class represents the window responsible for viewing all open windows in the graph
	/// as well as the ability to modify the window's properties such as name, application, and
	/// path. It is non-modal and allows the user to keep window information required by the
	/// graph in check without needing to alt-tab away from Taskposé.
	/// </summary>
	public class WindowTracker : System.Windows.Forms.Form
	{

		#region Initialization

		private System.Windows.Forms.ListBox windowListBox;
		private System.Windows.Forms.TextBox nameBox;
		private System.Windows.Forms.Label nameLabel;
		private System.Windows.Forms.TextBox applicationBox;
		private System.Windows.Forms.Label applicationLabel;
		private System.Windows.Forms.TextBox pathBox;
		private System.Windows.Forms.Label pathLabel;
		private System.Windows.Forms.Button updateBtn;
		//Required designer variable
		private System.ComponentModel.Container components = null;
		// track the graph
		private Taskposé manager = null;

		public WindowTracker()
		{
			InitializeComponent();
			Visible = true;
		}

		/// <summary>
		/// Sorting is turned on only in this constructor, and it orders entries by their text, so
		/// "10-x" comes before "2-y".
		/// </summary>
		public WindowTracker(Taskposé g) : this()
		{
			manager = g;
			windowListBox.Sorted = true;
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.windowListBox = new System.Windows.Forms.ListBox();
			this.nameBox = new System.Windows.Forms.TextBox();
			this.nameLabel = new System.Windows.Forms.Label();
			this.updateBtn = new System.Windows.Forms.Button();
			this.applicationBox = new System.Windows.Forms.TextBox();
			this.applicationLabel = new System.Windows.Forms.Label();
			this.pathBox = new System.Windows.Forms.TextBox();
			this.pathLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// windowListBox
			// 
			this.windowListBox.Location = new System.Drawing.Point(0, 0);
			this.windowListBox.Name = "windowListBox";
			this.windowListBox.Size = new System.Drawing.Size(536, 303);
			this.windowListBox.TabIndex = 0;
			this.windowListBox.SelectedIndexChanged += new System.EventHandler(this.windowListBox_SelectedIndexChanged);
			// 
			// nameBox
			// 
			this.nameBox.AcceptsReturn = true;
			this.nameBox.Location = new System.Drawing.Point(64, 304);
			this.nameBox.Name = "nameBox";
			this.nameBox.Size = new System.Drawing.Size(120, 20);
			this.nameBox.TabIndex = 1;
			this.nameBox.Text = "";
			// 
			// nameLabel
			// 
			this.nameLabel.Location = new System.Drawing.Point(0, 304);
			this.nameLabel.Name = "nameLabel";
			this.nameLabel.Size = new System.Drawing.Size(80, 24);
			this.nameLabel.TabIndex = 2;
			this.nameLabel.Text = "Name";
			this.nameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// updateBtn
			// 
			this.updateBtn.Location = new System.Drawing.Point(200, 328);
			this.updateBtn.Name = "updateBtn";
			this.updateBtn.Size = new System.Drawing.Size(75, 24);
			this.updateBtn.TabIndex = 3;
			this.updateBtn.Text = "Update";
			this.updateBtn.Click += new System.EventHandler(this.updateBtn_Click);
			// 
			// applicationBox
			// 
			this.applicationBox.AcceptsReturn = true;
			this.applicationBox.Location = new System.Drawing.Point(64, 328);
			this.applicationBox.Name = "applicationBox";
			this.applicationBox.Size = new System.Drawing.Size(120, 20);
			this.applicationBox.TabIndex = 4;
			this.applicationBox.Text = "";
			// 
			// applicationLabel
			// 
			this.applicationLabel.Location = new System.Drawing.Point(0, 328);
			this.applicationLabel.Name = "applicationLabel";
			this.applicationLabel.Size = new System.Drawing.Size(80, 24);
			this.applicationLabel.TabIndex = 5;
			this.applicationLabel.Text = "Application";
			this.applicationLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// pathBox
			// 
			this.pathBox.AcceptsReturn = true;
			this.pathBox.Location = new System.Drawing.Point(64, 352);
			this.pathBox.Name = "pathBox";
			this.pathBox.Size = new System.Drawing.Size(120, 20);
			this.pathBox.TabIndex = 6;
			this.pathBox.Text = "";
			// 
			// pathLabel
			// 
			this.pathLabel.Location = new System.Drawing.Point(0, 352);
			this.pathLabel.Name = "pathLabel";
			this.pathLabel.Size = new System.Drawing.Size(80, 24);
			this.pathLabel.TabIndex = 7;
			this.pathLabel.Text = "Path";
			this.pathLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// WindowTracker
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(536, 382);
			this.Controls.Add(this.pathBox);
			this.Controls.Add(this.pathLabel);
			this.Controls.Add(this.applicationBox);
			this.Controls.Add(this.applicationLabel);
			this.Controls.Add(this.updateBtn);
			this.Controls.Add(this.nameBox);
			this.Controls.Add(this.windowListBox);
			this.Controls.Add(this.nameLabel);
			this.Name = "WindowTracker";
			this.ShowInTaskbar = false;
			this.Text = "Window Tracker";
			this.ResumeLayout(false);
		}
		
		#endregion Initialization

		#region Window Tracker Methods

		/// <summary>
		/// updates the ListBox text for the newly modified window.
		/// </summary>
		public void UpdateWindowInfo(string oldName, WindowIcon win) 
		{		
			// The entry is found by its exact old text because the window already carries its new
			// name.
			int i = windowListBox.Items.IndexOf(FormatString(oldName, win.WindowNumber));
			windowListBox.Items.RemoveAt(i);
			windowListBox.Items.Insert(i, FormatString(win.WindowName, win.WindowNumber));
		}
		
		private string FormatString(string name, int windowNumber) 
		{
			// Window 7 named "Notes" becomes "7-Notes", and GetSelectedWindow relies on this
			// number-first layout.
			return windowNumber.ToString() + "-" + name;
		}

		/// <summary>
		/// update the ListBox text to display a new window has been added
		/// </summary>
		public void AddNewWindow(string name, int windowNumber) 
		{
			windowListBox.Items.Add(FormatString(name, windowNumber));
		}

		/// <summary>
		/// update the ListBox text to display a window has been removed   
		/// </summary>
		public void RemoveWindow(WindowIcon toRemove) 
		{
			windowListBox.Items.Remove(FormatString(toRemove.WindowName, toRemove.WindowNumber));
		}

		/// <summary>
		/// clear the ListBox text of all windows
		/// </summary>
		public void RemoveAllWindows() 
		{
			windowListBox.Items.Clear();
		}

		/// <summary>
		/// set appropriate text values when a new window is selected
		/// </summary>
		private void windowListBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
            WindowIcon sel = GetSelectedWindow();
            if (sel == null) return;

            // Selecting an entry also makes that window current in the manager before the boxes
            // are filled.
            manager.SetCurrentWindow(sel);
			nameBox.Text = sel.WindowName;
			pathBox.Text = sel.Path;
			applicationBox.Text = sel.Application;
		}

		private WindowIcon GetSelectedWindow() 
		{
			if(windowListBox.SelectedItem == null) return null;
			
			string s = (string)windowListBox.SelectedItem;
			// Only the text up to the first dash is parsed, so names that contain dashes still
			// work: "7-a-b" yields 7.
			string num = s.Substring(0, s.IndexOf('-'));			
			int parsedNum = Convert.ToInt32(num);
			return manager.FindWindow(parsedNum);
		}

		/// <summary>
		/// modify a window's properties based on the text boxes
		/// </summary>
		private void updateBtn_Click(object sender, System.EventArgs e)
		{
			WindowIcon toModify = GetSelectedWindow();
			if(toModify == null) return;
			
			string newName = nameBox.Text;
			string newApp = applicationBox.Text;
			string newPath = pathBox.Text;

			// Name and path are assigned directly. Only an application change queues an event, and
			// it carries the old application so the heuristics can compare old and new.
			if(!newName.Equals(toModify.WindowName)) 
			{
				toModify.WindowName = newName;
			}
			if(!newApp.Equals(toModify.Application)) 
			{
				string oldApp = toModify.Application;
				toModify.Application = newApp;
				manager.actions.Enqueue(new ApplicationEvent(manager, toModify, oldApp));
			}
			if(!newPath.Equals(toModify.Path)) 
			{
				toModify.Path = newPath;
			}

			// The selected entry is rewritten so that a renamed window shows its new text while
			// keeping the same number for later lookups.
			windowListBox.Items[windowListBox.SelectedIndices[0]] = toModify.WindowNumber.ToString() 
				+ "-" + toModify.WindowName;
		}

		#endregion Window Tracker Methods
	}
}
