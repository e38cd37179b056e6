using System;
using System.Drawing;

namespace Taskposé
{
	/// <summary>
	/// This class represents a static spring bound to an immovable anchor point.
	/// The anchor point is simply a two-dimensional Cartesian point a one window
	/// is prefernactually attracted to; this is different from a standard <c>Edge</c>
	/// in that these points cannot be moved except manually - the mouse cannot drag
	/// it around.
	/// </summary>
	public class StaticEdge : Edge
	{
		protected int anchorX;
		protected int anchorY;
		protected WindowIcon icon;

		/// <summary>
		/// The target is null, so the inherited Edge methods that use the target cannot be used on
		/// this edge. The ratio of 0 gives a rest length of 0, pulling the icon straight onto the
		/// anchor, and the k ratio is set to its full value of 1.
		/// </summary>
		public StaticEdge(WindowIcon icon, int anchorX, int anchorY) : base(icon, null, 0, 1)
		{
			this.anchorX = anchorX;
			this.anchorY = anchorY;
			this.icon = icon;
		}

        /// <summary>
        /// There is no other window, so callers get null.
        /// </summary>
        public override WindowIcon GetAdjacentVertex(WindowIcon source)
        {
            return null;
        }

        public override double Distance()
        {
            double xdiff = icon.Location.X - anchorX;
            double ydiff = icon.Location.Y - anchorY;
            return Math.Sqrt(Math.Pow(xdiff, 2) + Math.Pow(ydiff, 2));
        }

        /// <summary>
        /// This is an overload with no icon argument, not an override; the base
        /// GetStress(WindowIcon) would dereference the null target.
        /// </summary>
        public virtual Point GetStress()
        {
            return StressHelper(icon.Location.X, icon.Location.Y, anchorX, anchorY, Distance(), GlobalSpringK, kRatio);
        }

        public override void Paint(Graphics g)
		{		
			Point stress = GetStress();
			using (Pen p = new Pen(System.Drawing.Color.IndianRed))
			{
				g.DrawLine(p, icon.Location.X + WindowIcon.DEFAULT_SIZE/2, icon.Location.Y + WindowIcon.DEFAULT_SIZE/2, anchorX + WindowIcon.DEFAULT_SIZE/2, anchorY + WindowIcon.DEFAULT_SIZE/2);
			}
			using (Font f = new Font(FontFamily.GenericSansSerif, 10))
			{
				g.DrawString(
					Math.Round(Math.Sqrt(Math.Pow(stress.X, 2) + Math.Pow(stress.Y, 2))).ToString(), 
					f, 
					Brushes.IndianRed, 
					(icon.Location.X + anchorX + WindowIcon.DEFAULT_SIZE) / 2, 
					(icon.Location.Y + anchorY + WindowIcon.DEFAULT_SIZE) / 2);
			}
		}
	}
}
