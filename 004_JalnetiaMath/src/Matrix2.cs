using System;
using System.Text;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Jalnetia.Math
{
	/// <summary>
	/// Provides 2x2 matrix functions.
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(StandardMathConverter<Matrix2>))]
	[ImmutableObject(true)]
	public sealed class Matrix2 : IFormattable
	{
		// matrix elements
		private double[,] m_matrix;

		/// <summary>
		/// Private constructor.
		/// </summary>
		private Matrix2(bool initialize)
		{
			// initialize?
			if (initialize)
			{
				// The runtime zero-fills new arrays, so this is the zero matrix. When initialize
				// is false, m_matrix stays null.
				m_matrix = new double[2, 2];
			}
		}

		/// <summary>
		/// Initialize the matrix to all zero except the diagonal, which will be 1.
		/// </summary>
		public Matrix2()
		{
			// allocate space
			m_matrix = new double[2, 2];

			// initialize
			for (int row = 0; row < 2; ++row)
			{
				for (int column = 0; column < 2; ++column)
				{
					// This builds the identity. Transpose and the CreateFrom methods start from it
					// and then overwrite every element.
					if (row == column)
						m_matrix[row, column] = 1.0;
					else
						m_matrix[row, column] = 0.0;
				}
			}
		}

		/// <summary>
		/// Initialize the matrix from an array of values
		/// </summary>
		public Matrix2(double[,] matrix)
		{
			// allocate space
			m_matrix = new double[2, 2];

			// initialize
			for (int row = 0; row < 2; ++row)
			{
				for (int column = 0; column < 2; ++column)
				{
					// Only [0..1, 0..1] of the source is read, and the values are copied. A
					// smaller array throws IndexOutOfRangeException. Later changes to the caller's
					// array do not reach this instance.
					m_matrix[row, column] = matrix[row, column];
				}
			}
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		public Matrix2(Matrix2 value)
		{
			// resolve parameters
			if (value == null)
				throw new ArgumentNullException("value");

			// allocate space
			m_matrix = new double[2, 2];

			// initialize
			for (int row = 0; row < 2; ++row)
			{
				for (int column = 0; column < 2; ++column)
				{
					// This copies element by element, so the two instances never share one array.
					m_matrix[row, column] = value.m_matrix[row, column];
				}
			}
		}

		/// <summary>
		/// Initialize the matrix to the given values
		/// </summary>
		public Matrix2(double a11, double a12,
			double a21, double a22)
		{
			// initialize
			m_matrix = new double[2,2];
			// a11 is row 0, column 0, and a12 is row 0, column 1. The arguments are in row-major
			// order.
			m_matrix[0, 0] = a11;
			m_matrix[0, 1] = a12;
			m_matrix[1, 0] = a21;
			m_matrix[1, 1] = a22;
		}

		/// <summary>
		/// Returns the value at a given row and column in the matrix.
		/// </summary>
		/// <param name="row">The row to access. Must be in the range [0..1].</param>
		/// <param name="column">The column to access.  Must be in the range [0..1].</param>
		/// <returns>The element at (row,column).</returns>
		public double this[int row, int column]
		{
			// Unlike GetElement, this checks bounds and reports which index was bad with
			// ArgumentOutOfRangeException.
			get
			{
				// resolve row
				if (row < 0 || row >= 2)
					throw new ArgumentOutOfRangeException("row");

				// resolve column
				if (column < 0 || column >= 2)
					throw new ArgumentOutOfRangeException("column");

				return m_matrix[row, column];
			}
		}

		/// <summary>
		/// Multiply matrices valueA and valueB.
		/// </summary>
		public static Matrix2 operator * (Matrix2 valueA, Matrix2 valueB)
		{
			// resolve parameters
			if (valueA == null)
				throw new ArgumentNullException("valueA");
			if (valueB == null)
				throw new ArgumentNullException("valueB");

			// allocate space for result
			double[,] result = new double[2,2];
			// calculate result
			for (int row = 0; row < 2; ++row)
			{
				for (int column = 0; column < 2; ++column)
				{
					result[row,column] = 0.0;
					// This is the standard row-by-column product. Order matters: A*B is not B*A in
					// general.
					for (int i = 0; i < 2; ++i)
						result[row,column] += valueA.m_matrix[row,i] * valueB.m_matrix[i,column];
				}
			}

			return new Matrix2(result);
		}

		/// <summary>
		/// Multiply matrix valueA by vector valueV.
		/// </summary>
		public static Vector2 operator *(Vector2 valueV, Matrix2 valueA)
		{
			// resolve parameters
			if (valueV == null)
				throw new ArgumentNullException("valueV");
			// The vector is treated as a row vector on the left, so the result is v^T * A, which
			// is A^T * v. For example, (1,0) * [[1,2],[3,4]] gives (1,2), the first row.
			if (valueA == null)
				throw new ArgumentNullException("valueA");

			// calculate the result
			return new Vector2(
				valueV.X * valueA.m_matrix[0, 0] + valueV.Y * valueA.m_matrix[1, 0],
				valueV.X * valueA.m_matrix[0, 1] + valueV.Y * valueA.m_matrix[1, 1]
			);
		}

		/// <summary>
		/// Multiple a matrix by a vector.
		/// </summary>
		public static Vector2 Multiply(Vector2 valueV, Matrix2 valueA)
		{
			return valueV * valueA;
		}

		/// <summary>
		/// Multiply matrix valueA by vector valueV.
		/// </summary>
		public static Vector2 operator *(Matrix2 valueA, Vector2 valueV)
		{
			// resolve parameters
			if (valueA == null)
				throw new ArgumentNullException("valueA");
			// The vector is treated as a column vector on the right. For example, [[1,2],[3,4]] *
			// (1,0) gives (1,3), the first column.
			if (valueV == null)
				throw new ArgumentNullException("valueV");

			// calculate the result
			return new Vector2(
				valueV.X * valueA.m_matrix[0, 0] + valueV.Y * valueA.m_matrix[0, 1],
				valueV.X * valueA.m_matrix[1, 0] + valueV.Y * valueA.m_matrix[1, 1]
				);
		}

		/// <summary>
		/// Multiple a matrix by a vector.
		/// </summary>
		public static Vector2 Multiply(Matrix2 matA, Vector2 vecV)
		{
			return matA * vecV;
		}

		/// <summary>
		/// Multiply a matrix by a scalar.
		/// </summary>
		public static Matrix2 operator *(double k, Matrix2 a)
		{
			// resolve parameters
			if (a == null)
				throw new ArgumentNullException("a");

			// compute result
			Vector2 r1 = k * a.GetRow(0);
			// Each row is scaled through Vector2, so every element is multiplied by k. With k = 0
			// the result is the zero matrix.
			Vector2 r2 = k * a.GetRow(1);

			return Matrix2.CreateFromRows(r1, r2);
		}

		/// <summary>
		/// Multiply a matrix by a scalar.
		/// </summary>
		public static Matrix4 Multiply(double k, Matrix4 a)
		{
			return k * a;
		}

		/// <summary>
		/// Return an element from the matrix.
		/// </summary>
		/// <param name="row">The row to access. Must be in the range [0..1].</param>
		/// <param name="column">The column to access.  Must be in the range [0..1].</param>
		/// <returns>The element at (row,column).</returns>
		public double GetElement(int row, int column)
		{
			// There is no explicit range check. A bad index throws IndexOutOfRangeException from
			// the array, not ArgumentOutOfRangeException.
			return m_matrix[row, column];
		}

		/// <summary>
		/// Return a column from the matrix.
		/// </summary>
		public Vector2 GetColumn(int column)
		{
			return new Vector2(m_matrix[0, column], m_matrix[1, column]);
		}

		/// <summary>
		/// Return a row from the matrix.
		/// </summary>
		public Vector2 GetRow(int row)
		{
			return new Vector2(m_matrix[row, 0], m_matrix[row, 1]);
		}

		/// <summary>
		/// Return a two dimension array containing elements from the matrix.
		/// </summary>
		public double[,] GetArray()
		{
			// allocate space for results
			double[,] result = new double[2,2];

			// copy the elements
			for (int i = 0; i < 2; ++i)
			{
				for (int j = 0; j < 2; ++j)
				{
					// This returns a copy, so callers cannot change the matrix through it.
					result[i,j] = m_matrix[i,j];
				}
			}

			return result;
		}

		/// <summary>
		/// Generate the transpose of the given matrix.
		/// </summary>
		public static Matrix2 Transpose(Matrix2 valueA)
		{
			// resolve parameters
			if (valueA == null)
				throw new ArgumentNullException("valueA");

			// calculate the transpose by switching col/rows
			Matrix2 result = new Matrix2();
			for (int row = 0; row < 2; ++row)
			{
				for (int column = 0; column < 2; ++column)
				{
					// Every element is written, so the identity starting values of result do not
					// survive.
					result.m_matrix[column,row] = valueA.m_matrix[row,column];
				}
			}

			return result;
		}

		/// <summary>
		/// Set a row from the matrix.
		/// </summary>
		private void SetRow(int row, Vector2 rowVector)
		{
			// resolve parameters
			if (row < 0 || row >= 2)
				throw new ArgumentOutOfRangeException("row");

			// copy the elements 
			m_matrix[row, 0] = rowVector.X;
			// This is private and is used only on freshly created matrices, which keeps the type
			// immutable to callers.
			m_matrix[row, 1] = rowVector.Y;
		}

		/// <summary>
		/// Set a column from the matrix.
		/// </summary>
		private void SetColumn(int column, Vector2 columnVector)
		{
			// resolve parameters
			if (column < 0 || column >= 2)
				throw new ArgumentOutOfRangeException("column");

			// copy the elements 
			m_matrix[0, column] = columnVector.X;
			m_matrix[1, column] = columnVector.Y;
		}

		/// <summary>
		/// Create a new Matrix2 from the specified columns.
		/// </summary>
		public static Matrix2 CreateFromColumns(Vector2 i, Vector2 j)
		{
			if (i == null)
				throw new ArgumentNullException("i");
			if (j == null)
				throw new ArgumentNullException("j");

			// create new value
			Matrix2 result = new Matrix2();

			// assign values
			result.SetColumn(0, i);
			// i becomes column 0 and j becomes column 1. This is the transpose of CreateFromRows
			// with the same arguments.
			result.SetColumn(1, j);

			return result;
		}

		/// <summary>
		/// Create a new Matrix2 from the specified rows.
		/// </summary>
		public static Matrix2 CreateFromRows(Vector2 i, Vector2 j)
		{
			// create new value
			Matrix2 result = new Matrix2();

			// assign values
			result.SetRow(0, i);
			result.SetRow(1, j);

			return result;
		}

		/// <summary>
		/// Create a 2d scaling matrix using the specified scale parameters.
		/// </summary>
		public static Matrix2 CreateScale(double sx, double sy)
		{
			return Matrix2.CreateFromColumns(
				new Vector2(sx, 0.0), 
				new Vector2(0.0, sy)
			);
		}

		/// <summary>
		/// Create a 2d scaling matrix using the specified scale parameters.
		/// </summary>
		public static Matrix2 CreateScale(Vector2 scale)
		{
			if (scale == null)
				throw new ArgumentNullException("scale");

			// This delegates to the scalar overload. It gives diag(scale.X, scale.Y).
			return CreateScale(scale.X, scale.Y);
		}

		/// <summary>
		/// Create a 2d rotate matrix. 
		/// </summary>
		public static Matrix2 CreateRotate(double angle)
		{
			// storage for the result
			double c = System.Math.Cos(angle);
			// The angle is in radians. Applied as matrix * column vector, it rotates
			// counterclockwise: with angle = pi/2, (1,0) maps to (0,1).
			double s = System.Math.Sin(angle);

			// generate the rotation matrix
			return Matrix2.CreateFromRows(
				new Vector2(c, -s),
				new Vector2(s, c)
			);
		}

		/// <summary>
		/// Generate an identity matrix
		/// </summary>
		public static Matrix2 CreateIdentity()
		{
			return CreateFromColumns(
				new Vector2(1.0, 0.0),
				new Vector2(0.0, 1.0)
			);
		}

		/// <summary>
		/// Generate a zero matrix.
		/// </summary>
		public static Matrix2 CreateZero()
		{
			// uses the private constructor, which only allocates zeroed elements.
			return new Matrix2(true);
		}

		/// <summary>
		/// Compares the current instance of a class to another instance to determine whether they are the same.
		/// </summary>
		public override bool Equals(object obj) 
		{
			// test trivial cases
			if (obj == null || GetType() != obj.GetType())
				return false;

			// convert to the real matrix type
			Matrix2 other = (Matrix2)obj;

			// compare each element
			bool isEqual = true;
			for (int row = 0; row < 2; ++row)
			{
				for (int column = 0; column < 2; ++column)
				{
					// This is exact == comparison, with no tolerance. A NaN element makes a matrix
					// unequal even to itself.
					isEqual &= m_matrix[row, column] == other.GetElement(row, column);
				}
			}

			return isEqual;
		}

		/// <summary>
		/// Returns the hash code of the current instance.
		/// </summary>
		public override int GetHashCode()
		{
			// always xor our results
			int hashCode = 0;

			// go through all the elements
			for (int row = 0; row < 2; ++row)
			{
				for (int column = 0; column < 2; ++column)
				{
					// xor the elements
					hashCode ^= m_matrix[row,column].GetHashCode();
				}
			}

			return hashCode;
		}

		/// <summary>
		/// Converts this to a human readable string.
		/// </summary>
		public override string ToString()
		{
			return ToString(null, null);
		}

		/// <summary>
		/// Converts this to a human readable string.
		/// </summary>
		public string ToString(string format, IFormatProvider formatProvider)
		{
			// concatentate the row's together
			StringBuilder builder = new StringBuilder();
			for (int row = 0; row < 2; ++row)
			{
				for (int column = 0; column < 2; ++column)
				{					
					builder.Append(m_matrix[row, column].ToString(formatProvider));

					// add a seperater if nessecary
					if (column != 1 || row != 1)
						builder.Append(" ");
				}
			}

			return builder.ToString();
		}

		/// <summary>
		/// Parse a string and return a Matrix2 instance.
		/// </summary>
		public static Matrix2 Parse(string s)
		{
			return Parse(s, null);
		}

		/// <summary>
		/// Parse a string and return a Matrix2 instance.
		/// </summary>
		public static Matrix2 Parse(string s, IFormatProvider formatProvider)
		{
			// split the string into components
			string[] vals = Regex.Split(s, @"\s");
			if (vals.Length < 4)
				throw new FormatException();

			// parse each value
			double[,] result = new double[2,2];
			for (int row = 0; row < 2; ++row)
			{
				for (int column = 0; column < 2; ++column)
				{
					// The elements are read in row-major order, the same as ToString writes them.
					// For example, "1 2 3 4" gives rows (1,2) and (3,4). Tokens after the fourth
					// are ignored. A null formatProvider uses the current culture.
					result[row, column] = double.Parse(vals[row * 2 + column], formatProvider);
				}
			}

			// return our new value.
			return new Matrix2(result);
		}
	}
}
