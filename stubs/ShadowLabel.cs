// Stand-in for ShadowLabel of the VALTAZO.Guardian.RuntimeComponents library, which no registry
// serves: a label that paints its text wrapped to its width, with a shadow under it.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Windows.Forms;

namespace VALTAZO.Guardian.RuntimeComponents
{
	public class ShadowLabel : Label
	{
		public static readonly float FONT_SIZE = 48;
		private static readonly int SHADOW_OFFSET = 3;

		private bool drawGradient = true;
		public bool DrawGradient
		{
			get { return drawGradient; }
			set { drawGradient = value; Invalidate(); }
		}

		public ShadowLabel()
		{
			SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
		}

		/// <summary>
		/// Breaks the title at spaces into lines no wider than width, joined by "\n"; a word wider
		/// than a line is broken between its characters.
		/// </summary>
		public static string LineWrapTitle(string title, int width, Font font, Graphics g)
		{
			StringBuilder wrapped = new StringBuilder();
			string line = "";
			foreach (string word in (title ?? "").Split(' '))
			{
				string candidate = line.Length == 0 ? word : line + " " + word;
				if (LineLength(candidate, font, g) <= width)
				{
					line = candidate;
					continue;
				}
				if (line.Length > 0)
					wrapped.Append(line).Append('\n');
				line = "";
				foreach (char c in word)
				{
					if (line.Length > 0 && LineLength(line + c, font, g) > width)
					{
						wrapped.Append(line).Append('\n');
						line = "";
					}
					line += c;
				}
			}
			return wrapped.Append(line).ToString();
		}

		/// <summary>
		/// The width of one line of text in pixels.
		/// </summary>
		public static int LineLength(string line, Font font, Graphics g)
		{
			return (int)Math.Ceiling(g.MeasureString(line, font, PointF.Empty, StringFormat.GenericTypographic).Width);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			if (drawGradient)
			{
				using (Brush back = new LinearGradientBrush(ClientRectangle, Color.FromArgb(160, Color.Black), Color.FromArgb(0, Color.Black), LinearGradientMode.Vertical))
					g.FillRectangle(back, ClientRectangle);
			}
			string text = LineWrapTitle(Text, ClientSize.Width, Font, g);
			using (Brush shadow = new SolidBrush(Color.FromArgb(160, Color.Black)))
			using (Brush fore = new SolidBrush(ForeColor))
			{
				float y = 0;
				foreach (string line in text.Split('\n'))
				{
					float x = (ClientSize.Width - LineLength(line, Font, g)) / 2f;
					g.DrawString(line, Font, shadow, x + SHADOW_OFFSET, y + SHADOW_OFFSET, StringFormat.GenericTypographic);
					g.DrawString(line, Font, fore, x, y, StringFormat.GenericTypographic);
					y += Font.GetHeight(g);
				}
			}
		}
	}
}
