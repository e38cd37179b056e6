/*
 * Pairs two window icons and compares pairs by their window numbers in order, so (A, B) and (B, A)
 * are different pairs. When given the same icon twice, the constructor logs a message and leaves
 * both windows null.
 */
using System;

namespace Taskposé
{
	public class WindowPair
	{
		private WindowIcon w1;
		private WindowIcon w2;
		public WindowIcon Window1
		{
			get { return w1; }
			set { w1 = value; }
		}
		public WindowIcon Window2
		{
			get { return w2; }
			set { w2 = value; }
		}

		public WindowPair (WindowIcon w1, WindowIcon w2)
		{
			if (w1 != w2)
			{
				this.w1 = w1;
				this.w2 = w2;
			} else
			{
				Console.WriteLine("WindowPair has two of the same window.  Something's wrong.");
			}
		}

		public override bool Equals(Object obj)
		{
			if (obj == null || GetType() != obj.GetType())
				return false;

			return EqualsHelper(this, (WindowPair)obj);
		}

		public static bool operator ==(WindowPair one, WindowPair two)
		{
			return EqualsHelper(one, two);
		}

		public static bool operator !=(WindowPair one, WindowPair two)
		{
			return !EqualsHelper(one, two);
		}

		private static bool EqualsHelper(WindowPair one, WindowPair two)
		{
			// A null pair equals only null; otherwise both windows must be set, since the window
			// numbers are read directly.
			if ((object)one == null || (object)two == null)
				return (object)one == (object)two;
			return one.w1.WindowNumber == two.w1.WindowNumber && one.w2.WindowNumber == two.w2.WindowNumber;
		}

		public override int GetHashCode()
		{
			// Shifting the first number keeps the hash order-sensitive, like equality: numbers 3
			// and 5 give 6 ^ 5 = 3, while 5 and 3 give 10 ^ 3 = 9.
			return (w1.WindowNumber << 1) ^ w2.WindowNumber;
		}
	}
}
