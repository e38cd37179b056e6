/*
 * Lets the user tune the spring constant and rest length that every edge shares. The constructor
 * seeds both track bars and labels from the static Edge values, and each scroll handler writes its
 * bar's value straight back to those statics, so a change reaches all edges at once.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Taskposé
{
	public class SpringDialog : System.Windows.Forms.Form
	{

		#region Initialization

		private System.Windows.Forms.Label kLabel;
		private System.Windows.Forms.Label kValueLabel;

		private System.Windows.Forms.TrackBar kBar;
		private System.Windows.Forms.Label springValueLabel;
		private System.Windows.Forms.Label springLabel;
		private System.Windows.Forms.TrackBar springBar;
		private System.Windows.Forms.Button CloseBtn;
		//Required designer variable
		private System.ComponentModel.Container components = null;
		public SpringDialog()
		{
			InitializeComponent();
			double k = Edge.GlobalSpringK;
			kValueLabel.Text = Convert.ToString(k);
			// The k bar counts hundredths, so k 0.1 sits at position 10, and its 0 to 50 range
			// covers k from 0 to 0.5.
			kBar.Value = (int) Math.Round(k * 100);
			int springLength = Edge.GlobalEdgeLength;
			springValueLabel.Text = Convert.ToString(springLength);
			// springBar accepts lengths from 100 to 1000, and the value is stored as
			// GlobalEdgeLength without scaling.
			springBar.Value = springLength;
			Visible = true;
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
			kBar = new System.Windows.Forms.TrackBar();
			kLabel = new System.Windows.Forms.Label();
			kValueLabel = new System.Windows.Forms.Label();
			springValueLabel = new System.Windows.Forms.Label();
			springLabel = new System.Windows.Forms.Label();
			springBar = new System.Windows.Forms.TrackBar();
			CloseBtn = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.kBar)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.springBar)).BeginInit();
			this.SuspendLayout();
			// 
			// kBar
			// 
			this.kBar.LargeChange = 10;
			this.kBar.Location = new System.Drawing.Point(0, 0);
			this.kBar.Maximum = 50;
			this.kBar.Name = "kBar";
			this.kBar.Size = new System.Drawing.Size(264, 45);
			this.kBar.TabIndex = 0;
			this.kBar.TickFrequency = 5;
			this.kBar.Scroll += new System.EventHandler(this.kBar_Scroll);
			// 
			// kLabel
			// 
			this.kLabel.Location = new System.Drawing.Point(8, 48);
			this.kLabel.Name = "kLabel";
			this.kLabel.Size = new System.Drawing.Size(24, 23);
			this.kLabel.TabIndex = 1;
			this.kLabel.Text = "k = ";
			// 
			// kValueLabel
			// 
			this.kValueLabel.Location = new System.Drawing.Point(32, 48);
			this.kValueLabel.Name = "kValueLabel";
			this.kValueLabel.Size = new System.Drawing.Size(56, 23);
			this.kValueLabel.TabIndex = 2;
			// 
			// springValueLabel
			// 
			this.springValueLabel.Location = new System.Drawing.Point(88, 112);
			this.springValueLabel.Name = "springValueLabel";
			this.springValueLabel.Size = new System.Drawing.Size(56, 23);
			this.springValueLabel.TabIndex = 5;
			// 
			// springLabel
			// 
			this.springLabel.Location = new System.Drawing.Point(0, 112);
			this.springLabel.Name = "springLabel";
			this.springLabel.Size = new System.Drawing.Size(88, 23);
			this.springLabel.TabIndex = 4;
			this.springLabel.Text = "Spring Length =";
			// 
			// springBar
			// 
			this.springBar.LargeChange = 100;
			this.springBar.Location = new System.Drawing.Point(0, 72);
			this.springBar.Maximum = 1000;
			this.springBar.Minimum = 100;
			this.springBar.Name = "springBar";
			this.springBar.Size = new System.Drawing.Size(264, 45);
			this.springBar.TabIndex = 3;
			this.springBar.TickFrequency = 50;
			this.springBar.Value = 100;
			this.springBar.Scroll += new System.EventHandler(this.springBar_Scroll);
			// 
			// CloseBtn
			// 
			this.CloseBtn.Location = new System.Drawing.Point(208, 120);
			this.CloseBtn.Name = "CloseBtn";
			this.CloseBtn.Size = new System.Drawing.Size(56, 23);
			this.CloseBtn.TabIndex = 6;
			this.CloseBtn.Text = "Close";
			this.CloseBtn.Click += new System.EventHandler(this.CloseBtn_Click);
			// 
			// SpringDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(264, 142);
			this.Controls.Add(this.CloseBtn);
			this.Controls.Add(this.springValueLabel);
			this.Controls.Add(this.springLabel);
			this.Controls.Add(this.springBar);
			this.Controls.Add(this.kValueLabel);
			this.Controls.Add(this.kLabel);
			this.Controls.Add(this.kBar);
			this.Name = "SpringDialog";
			this.ShowInTaskbar = false;
			this.Text = "SpringDialog";
			((System.ComponentModel.ISupportInitialize)(this.kBar)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.springBar)).EndInit();
			this.ResumeLayout(false);
		}
		
		#endregion Initialization

		private void kBar_Scroll(object sender, System.EventArgs e)
		{
			// Dividing by 100.0 rather than 100 keeps the fraction, so position 25 gives k 0.25.
			double c = kBar.Value / 100.0;
			kValueLabel.Text = Convert.ToString(c);
			Edge.GlobalSpringK = c;
		}

		private void springBar_Scroll(object sender, System.EventArgs e)
		{
			int newSpring = springBar.Value;
			springValueLabel.Text = Convert.ToString(newSpring);
			Edge.GlobalEdgeLength = newSpring;
		}

		private void CloseBtn_Click(object sender, System.EventArgs e)
		{
			Close();
		}

	}

}
