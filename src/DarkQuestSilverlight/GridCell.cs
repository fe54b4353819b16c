/*
 * Holds an integer pair that serves as a grid position and as a small vector. It can be built from
 * ints, from truncated doubles, or from "X,Y" text, which ToString writes back in the same form.
 * Equality, ordering and arithmetic all work component by component, and an ordering holds only
 * when both components agree.
 */
using System;

namespace DarkQuestSilverlight
{
	public struct GridCell
	{
		public GridCell(string fromString)
		{
			// Every struct field must be assigned before the constructor ends, so null input
			// yields (0,0).
			X=Y=0;
			if(fromString!=null)
			{
				// "3, 4" splits into "3" and "4"; fewer than two parts makes the indexing throw,
				// and a non-numeric part makes int.Parse throw.
				var pairValues = fromString.Split(new char[] { ',', ' '}, StringSplitOptions.RemoveEmptyEntries);
				X = int.Parse(pairValues[0]);
				Y = int.Parse(pairValues[1]);
			}
		}
		public int X, Y;
		public GridCell(int x, int y) { X=x; Y=y; }
		/// <summary>
		/// The casts truncate toward zero, so (2.9, -1.7) becomes (2, -1).
		/// </summary>
		public GridCell(double x, double y) { X=(int)x; Y=(int)y; }
		
		public override string ToString() 
		{ 
			return X.ToString()+","+Y.ToString();
		}
		
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
			
		public bool Equals(GridCell other)
		{
			return X == other.X && Y == other.Y;
		}
			
		public override bool Equals(object obj)
		{
			var result = false;
			if (obj is GridCell)
			{
				result = Equals((GridCell)obj);
			}
			return result;
		}

		public void Normalize()
		{
			// Scaling then rounding each component gives a unit step: for (3,4) the length is 5,
			// the scaled values are 0.6 and 0.8, and both round to 1, giving (1,1).
			double lengthSquared = this.X * this.X + this.Y * this.Y;
			double inverseLength = 1d / System.Math.Sqrt(lengthSquared);
			this.X = (int)System.Math.Round(this.X * inverseLength);
			this.Y = (int)System.Math.Round(this.Y * inverseLength);
			if (float.IsNaN(this.X))
				this.X = 0;
			if (float.IsNaN(this.Y))
				this.Y = 0;
		}

		public static GridCell Normalize(GridCell vector)
		{
			vector.Normalize();
			return vector;
		}
		
		public static double Dot(GridCell vector1, GridCell vector2)
		{
			return vector1.X * vector2.X + vector1.Y * vector2.Y;
		}
		
		public static float Distance(GridCell value1, GridCell value2)
		{
			float dx = value1.X - value2.X;
			float dy = value1.Y - value2.Y;
			
			float distanceSquared = dx * dx + dy * dy;
			
			return (float)System.Math.Sqrt(distanceSquared);
		}
		
		public static bool operator ==(GridCell a, GridCell b)
		{
			if (a.X == b.X && a.Y == b.Y)
				return true;
			
			return false;
		}
		
		/// <summary>
		/// Both components must be greater, so for (1,5) and (3,2) neither a &gt; b nor a &lt;= b
		/// holds.
		/// </summary>
		public static bool operator >(GridCell a, GridCell b)
		{
			if (a.X > b.X && a.Y > b.Y)
				return true;
			
			return false;
		}
		
		public static bool operator <(GridCell a, GridCell b)
		{
			if (a.X < b.X && a.Y < b.Y)
				return true;
			
			return false;
		}
		
		public static bool operator >=(GridCell a, GridCell b)
		{
			if (a.X >= b.X && a.Y >= b.Y)
				return true;
			
			return false;
		}
		
		public static bool operator <=(GridCell a, GridCell b)
		{
			if (a.X <= b.X && a.Y <= b.Y)
				return true;
			
			return false;
		}
		
		public static GridCell operator -(GridCell a, GridCell b)
		{
			GridCell result;
			result.X = a.X - b.X;
			result.Y = a.Y - b.Y;
			return result;
		}
		
		/// <summary>
		/// Multiplies component by component, not as a dot product; Dot returns the scalar product.
		/// </summary>
		public static GridCell operator *(GridCell a, GridCell b)
		{
			GridCell result;
			result.X = a.X * b.X;
			result.Y = a.Y * b.Y;
			return result;
		}
		
		public static GridCell operator /(GridCell a, int b)
		{
			GridCell result;
			// Integer division truncates toward zero, so (7,-7)/2 gives (3,-3), and a divisor of
			// zero throws.
			result.X = a.X / b;
			result.Y = a.Y / b;
			return result;
		}
		
		public static GridCell operator *(GridCell a, int b)
		{
			GridCell result;
			result.X = a.X * b;
			result.Y = a.Y * b;
			return result;
		}
		
		public static GridCell operator +(GridCell a, GridCell b)
		{
			GridCell result;
			result.X = a.X + b.X;
			result.Y = a.Y + b.Y;
			return result;
		}
		
		public static bool operator !=(GridCell a, GridCell b)
		{
			if (a.X == b.X && a.Y == b.Y)
				return false;
			
			return true;
		}
	}
}
