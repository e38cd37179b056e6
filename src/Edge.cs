using System;
using System.Drawing;

namespace Taskposé
{
    /// <summary>
    /// Edge is a class that represents a "spring" that connects 
    /// to different windows. Each Edge contains a spring ratio 
    /// that determines how the windows should interact. A spring ratio
    /// of above 1 will demand larger distances between the windows, and
	/// a ratio below 1 will demand smaller distances. A k-ratio of above 1
	/// will produce a greater force to either side of the spring equibrilium;
	/// a ratio below 1 will weaken the force exerted on the windows due to the spring.
    /// </summary>
    public class Edge
	{
		// default values for k and target distance
		public static readonly double DEFAULT_SPRING_K = 0.1;
		/// <summary>
		/// The length is in pixels; GetSpringLength scales it by each edge's ratio.
		/// </summary>
		public static readonly int DEFAULT_EDGE_LENGTH = 1000;		
		public static double GlobalSpringK = DEFAULT_SPRING_K;
		public static int GlobalEdgeLength = DEFAULT_EDGE_LENGTH;

		protected WindowIcon source;
		protected WindowIcon target;
        protected double springRatio;
		protected double kRatio;

        public Edge(WindowIcon icon1, WindowIcon icon2, double ratio, double kRatio)
        {
            source = icon1;
            target = icon2;
            SetSpringRatio(ratio);
			SetKRatio(kRatio);
        }

        /// <summary>
        /// Given a single icon, returns s the opposite icon of the other in this edge.
        /// </summary>
		public virtual WindowIcon GetAdjacentVertex(WindowIcon vertex) 
		{
			// This uses Equals rather than a reference check. A vertex that belongs to neither end
			// gives null.
			if(vertex.Equals(source)) return target;
			if(vertex.Equals(target)) return source;
			else return null;
		}

		/// <summary>
		/// Returns the current distance between the two icons on screen
		/// </summary>
		public virtual double Distance() {
			double xdiff = source.Location.X - target.Location.X;
			double ydiff = source.Location.Y - target.Location.Y;
			// Icons at (0,0) and (3,4) are 5 apart.
			return Math.Sqrt(Math.Pow(xdiff, 2) + Math.Pow(ydiff, 2));
		}

		/// <summary>
		/// Returns the exert stress on an icon for its spring to another icon.
		/// </summary>
        public virtual Point GetStress(WindowIcon win) 
        {
			// get distance - use hookes law - return.
			double d = Distance();
            WindowIcon farEnd;
            // Any icon that is not the source is treated as the source, so the stress is measured
            // against the far end.
            if(win.Equals(source)) farEnd = target;
            else farEnd = source;
			return StressHelper(win.Location.X, win.Location.Y, farEnd.Location.X, farEnd.Location.Y, d, GlobalSpringK, kRatio);
        }
		
		protected Point StressHelper(int windowX, int windowY, int anchorX, int anchorY, double distance, double springK, double kRatio) 
		{
			// At zero distance there is no direction to push in, so there is no stress.
			if(distance == 0)
				return new Point(0, 0);
			// These unit-direction components point from the other end toward this window.
			double xcomponent = (windowX - anchorX) / distance;
			double ycomponent = (windowY - anchorY) / distance;
			double diff = distance - GetSpringLength();
			double kRatioSpringK = springK * kRatio;
			// Hooke's law: with k = 0.1, ratio 1, distance 1200 and rest length 1000, the force is
			// -20, pulling the window in; a stretched spring gives a negative pull.
			double force = kRatioSpringK * -1 * diff;
			// Rounding to whole pixels drops any stress smaller than half a pixel.
			return new Point((int)Math.Round(force * xcomponent), (int)Math.Round(force * ycomponent));
		}
			
        public virtual int GetSpringLength() 
        {
            // A ratio of 0.75 with length 1000 gives 750.
            return (int)Math.Round(springRatio * GlobalEdgeLength);
        }

        public void SetSpringRatio(double ratio) 
        {
            // Ratios are kept within 0..1, so any heuristic that scales them must stay in range or
            // this throws.
            if(ratio < 0 || ratio > 1) throw new Exception("Spring length ratio must be between 0 and 1");
            springRatio = ratio;
        }

        public double GetSpringRatio() 
        {
            return springRatio;
        }

		public void SetKRatio(double kRatio) 
		{
			if(kRatio < 0 || kRatio > 1) throw new Exception("Spring k ratio must be between 0 and 1");
			this.kRatio = kRatio;
		}

		public double GetKRatio() 
		{
			return kRatio;
		}

		/// <summary>
		/// Draws this edge to the given window.
		/// </summary>
		public virtual void Paint(Graphics g)
		{		
			// The label shows the stress felt at the source end.
			Point stress = GetStress(source);
			using (Pen p = new Pen(System.Drawing.Color.IndianRed))
			{
				// The offsets move both line ends from each icon's corner to its centre.
				g.DrawLine(p, source.Location.X + WindowIcon.DEFAULT_SIZE/2, source.Location.Y + WindowIcon.DEFAULT_SIZE/2, target.Location.X+ WindowIcon.DEFAULT_SIZE/2, target.Location.Y + WindowIcon.DEFAULT_SIZE/2);
			}
			using (Font f = new Font(FontFamily.GenericSansSerif, 10))
			{
				g.DrawString(
					Math.Round(Math.Sqrt(Math.Pow(stress.X, 2) + Math.Pow(stress.Y, 2)), 2).ToString(), 
					f, 
					Brushes.IndianRed, 
					(source.Location.X + target.Location.X + WindowIcon.DEFAULT_SIZE) / 2, 
					(source.Location.Y + target.Location.Y + WindowIcon.DEFAULT_SIZE) / 2);
			}
		}
	}
}
