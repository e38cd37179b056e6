/*
 * Ties a window icon to an anchor point with stiffness AnchorK, which starts weak at 0.01 and can
 * be raised to STRONG_ANCHOR_K.
 */
using System;
using System.Drawing;

namespace Taskposé
{
	public class AnchorEdge : StaticEdge
	{
		public static readonly double STRONG_ANCHOR_K = 1.0;

		private double anchorK;
		public double AnchorK
		{
			get { return anchorK; }
			set { anchorK = value; }
		}

		public AnchorEdge(WindowIcon icon, int anchorX, int anchorY) : base(icon, anchorX, anchorY)
		{
			AnchorK = 0.01;
		}

		/// <summary>
		/// Moves the anchor point onto the icon's current location.
		/// </summary>
		public void UpdateLocation()
		{
			anchorX = icon.Location.X;
			anchorY = icon.Location.Y;
		}

		public Point GetStress(int deltaX, int deltaY)
		{
			// A zero move returns (0, 0) without calling StressHelper.
			if (deltaX == 0 && deltaY == 0)
				return new Point(0, 0);

			return StressHelper(icon.Location.X + deltaX, icon.Location.Y + deltaY, anchorX, anchorY, DeltaDistance(deltaX, deltaY), AnchorK, 1.0);
		}

		/// <summary>
		/// Gives the distance from the anchor to the icon moved by (dx, dy): icon at (10, 0),
		/// anchor at (0, 0), dx -7 and dy 4 give sqrt(9 + 16) = 5.
		/// </summary>
		public double DeltaDistance(int dx, int dy)
		{
			double deltaX = icon.Location.X + dx - anchorX;
			double deltaY = icon.Location.Y + dy - anchorY;
			return Math.Sqrt(Math.Pow(deltaX, 2.0) + Math.Pow(deltaY, 2.0));
		}

		public override int GetSpringLength()
		{
			return 1;
		}
	}
}
