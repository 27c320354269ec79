using System;
using System.ComponentModel;

namespace Jalnetia.Math
{
	/// <summary>
	/// A 4x4 Matrix of floating point values.
	/// </summary>
	[ImmutableObject(true)]
	[TypeConverter(typeof(StandardMathConverter<Matrix4>))]
	[Serializable]
	public sealed class Matrix4 : IFormattable
	{
		private double[,] m_matrix;

		/// <summary>
		/// Create an object of this type with optional creation.
		/// </summary>
		/// <param name="initialize">False to create the object without allocating a member variable that points to a 4x4
		/// matrix. Set to True otherwise.</param>
		private Matrix4(bool initialize)
		{
			// Only the private Zero field passes false. Its allocated array starts all zero, which
			// is what Zero relies on.
			if (initialize)
			{
				m_matrix = new double[4, 4];
			}
		}

		/// <summary>
		/// Construct a Matrix4 object.
		/// </summary>
		/// <param name="a11">A11 element</param>
		/// <param name="a12">A12 element</param>
		/// <param name="a13">A13 element</param>
		/// <param name="a14">A14 element</param>
		/// <param name="a21">A21 element</param>
		/// <param name="a22">A22 element</param>
		/// <param name="a23">A23 element</param>
		/// <param name="a24">A24 element</param>
		/// <param name="a31">A31 element</param>
		/// <param name="a32">A32 element</param>
		/// <param name="a33">A33 element</param>
		/// <param name="a34">A34 element</param>
		/// <param name="a41">A41 element</param>
		/// <param name="a42">A42 element</param>
		/// <param name="a43">A43 element</param>
		/// <param name="a44">A44 element</param>
		public Matrix4(
			double a11, double a12, double a13, double a14,
			double a21, double a22, double a23, double a24,
			double a31, double a32, double a33, double a34,
			double a41, double a42, double a43, double a44)
		{
			// Arguments are in row-major order, so a12 lands at row 0, column 1.
			m_matrix = new double[,] {
				{ a11, a12, a13, a14 },
				{ a21, a22, a23, a24 },
				{ a31, a32, a33, a34 },
				{ a41, a42, a43, a44 }
			};
		}

		/// <summary>
		/// Construct a 4x4 identity Matrix.
		/// </summary>
		/// <code>
		/// { { 1, 0, 0, 0 }, 
		///   { 0, 1, 0, 0 },
		///   { 0, 0, 1, 0 }, 
		///   { 0, 0, 0, 1 }
		/// }; 
		/// </code>
		public Matrix4()
		{
			m_matrix = new double[4, 4];
			for (int r = 0; r < 4; ++r)
			{
				for (int c = 0; c < 4; ++c)
				{
					if (r == c)
					{
						m_matrix[r, c] = 1;
					}
					else
					{
						m_matrix[r, c] = 0;
					}
				}
			}
		}

		/// <summary>
		/// Construct a Matrix4 which is a copy of another 4x4 matrix of floating point values.
		/// </summary>
		/// <param name="matrix">a 4x4 matrix of floating point values.</param>
		/// <exception cref="System.ArgumentNullException">matrix is null.</exception>
		public Matrix4(double[,] matrix)
		{
			if (null == matrix)
			{
				throw new ArgumentNullException("matrix");
			}
			// Rank is checked before GetLength(1), so a one-dimensional array is rejected here
			// rather than throwing from GetLength.
			if (matrix.Rank != 2 || matrix.GetLength(0) != 4 || matrix.GetLength(1) != 4)
			{
				throw new ArgumentException("matrix not correct dimension", "matrix");
			}
			// Clone of a double array copies the values, so later changes to the caller's array do
			// not reach this matrix.
			m_matrix = (double[,])matrix.Clone();
		}

		/// <summary>
		/// Construct a Matrix4 which is a copy of another 4x4 matrix of floating point values.
		/// </summary>
		/// <param name="m">A 4x4 matrix of floating point values.</param>
		/// <exception cref="System.ArgumentNullException">m is null.</exception>
		public Matrix4(Matrix4 m)
		{
			if (null == m)
			{
				throw new ArgumentNullException("m");
			}

			// The source keeps its own array. Copying element by element keeps the two instances
			// independent.
			m_matrix = new double[4, 4];
			for (int r = 0; r < 4; ++r)
			{
				for (int c = 0; c < 4; ++c)
				{
					m_matrix[r, c] = m.m_matrix[r, c];
				}
			}


		}

		/// <summary>
		/// Construct a Matrix4 which is a copy of another 3x3 homogeneous transformation matrix.
		/// </summary>
		/// <param name="m">A 3x3 homogeneous transformation matrix.</param>
		/// <exception cref="System.ArgumentNullException">m is null.</exception>
		/// <remarks>
		/// It is assumed that the 3x3 homogeneous transformation matrix
		/// expresses a rotation and a translation in two-dimensional space.  
		/// The resulting Matrix4 will then be a 4x4 transformation matrix 
		/// representing rotation and (two-dimensional) translation in 
		/// three dimensional space.  That is, the X-Y plane is treated purely 
		/// as a plane, <u>not</u> an X-Y cartesian coordinate system.
		/// </remarks>
		public Matrix4(Matrix3 m)
		{
			if (null == m)
			{
				throw new ArgumentNullException("m");
			}

			// The Matrix3's last row and column go to index 2 here. Row 3 and column 3 are then
			// filled with identity values, so Z passes through unchanged.
			m_matrix = new double[4, 4];

			// -- copy the rotation and x,y translation submatrices.
			for (int r = 0; r < 3; ++r)
			{
				for (int c = 0; c < 3; ++c)
				{
					m_matrix[r, c] = m[r, c];
				}
			}

			// Set all other coefficients to the identity matrix  coefficients.
			// Z translation and Projective - all should be zero.
			m_matrix[3, 0] = 0.0;
			m_matrix[3, 1] = 0.0;
			m_matrix[3, 2] = 0.0;
			m_matrix[0, 3] = 0.0;
			m_matrix[1, 3] = 0.0;
			m_matrix[2, 3] = 0.0;
			m_matrix[3, 3] = 1.0;
		}

		#region multiplication and 

		/// <summary>
		/// Matrix multiplication operator - Product of two 4x4 matrices.
		/// </summary>
		/// <param name="a">The left hand side matrix.</param>
		/// <param name="valueB">The right hand side matrix</param>
		/// <returns>The 4x4 matrix product.</returns>
		public static Matrix4 operator*(Matrix4 a, Matrix4 valueB)
		{
			// This is a standard row-by-column product, a * valueB, so the right-hand matrix is
			// applied first to a column vector. For example, CreateTranslation(t) *
			// CreateRotateZ(θ) rotates and then translates.
			double[,] n = new double[4, 4];
			for (int r = 0; r < 4; ++r)
			{
				for (int c = 0; c < 4; ++c)
				{
					n[r, c] = 0;
					for (int i = 0; i < 4; ++i)
					{
						n[r, c] += a.m_matrix[r, i] * valueB.m_matrix[i, c];
					}
				}
			}
			// n is cloned again by the array constructor. That copy is redundant but keeps the
			// result independent of n.
			return new Matrix4(n);
		}

		/// <summary>
		/// Matrix multiplication operator, product of two matrices, overload.
		/// </summary>
		/// <param name="a">First matrix to multiply</param>
		/// <param name="valueB">Second matrix to multiply</param>
		/// <returns>product as new matrix</returns>
		public static Matrix4 Multiply(Matrix4 a, Matrix4 valueB)
		{
			return a * valueB;
		}

		/// <summary>
		/// Vector-Matrix multiplication operator.
		/// </summary>
		/// <param name="valueV">the 4 element vector to transform.</param>
		/// <param name="a">the right hand side matrix.</param>
		/// <returns>The transformed vector.</returns>
		public static Vector4 operator *(Vector4 valueV, Matrix4 a)
		{
			if (null == valueV)
			{
				throw new ArgumentNullException("valueV");
			}

			if (null == a)
			{
				throw new ArgumentNullException("a");
			}

			// The vector is treated as a row vector, so each output is a column dot product. This
			// gives the transpose of the product a * valueV below, and the two disagree for any
			// matrix that is not symmetric.
			return new Vector4(
			valueV.X * a.m_matrix[0, 0] + valueV.Y * a.m_matrix[1, 0] + valueV.Z * a.m_matrix[2, 0] + valueV.W * a.m_matrix[3, 0],
			valueV.X * a.m_matrix[0, 1] + valueV.Y * a.m_matrix[1, 1] + valueV.Z * a.m_matrix[2, 1] + valueV.W * a.m_matrix[3, 1],
			valueV.X * a.m_matrix[0, 2] + valueV.Y * a.m_matrix[1, 2] + valueV.Z * a.m_matrix[2, 2] + valueV.W * a.m_matrix[3, 2],
			valueV.X * a.m_matrix[0, 3] + valueV.Y * a.m_matrix[1, 3] + valueV.Z * a.m_matrix[2, 3] + valueV.W * a.m_matrix[3, 3]);

		}

		/// <summary>
		/// Vector-Matrix multiplication operator, overload.
		/// </summary>
		/// <param name="valueV">First value to multiply.</param>
		/// <param name="a">Second value to multiply.</param>
		/// <returns>Product of two values.</returns>
		public static Vector4 Multiply(Vector4 valueV, Matrix4 a)
		{
			return valueV * a;
		}

		/// <summary>
		/// Matrix-Vector multiplication operator.
		/// </summary>
		/// <param name="a">the left hand side matrix.</param>
		/// <param name="valueV">the 4-element column vector to transform.</param>
		/// <returns>The transformed vector.</returns>
		public static Vector4 operator *(Matrix4 a, Vector4 valueV)
		{
			if (null == a)
			{
				throw new ArgumentNullException("a");
			}

			if (null == valueV)
			{
				throw new ArgumentNullException("valueV");
			}

			// The vector is treated as a column vector. With W = 1, column 3 of a is added to the
			// result, which is how CreateTranslation moves points. With W = 0, as for directions,
			// translation is ignored.
			return new Vector4(
			valueV.X * a.m_matrix[0, 0] + valueV.Y * a.m_matrix[0, 1] + valueV.Z * a.m_matrix[0, 2] + valueV.W * a.m_matrix[0, 3],
			valueV.X * a.m_matrix[1, 0] + valueV.Y * a.m_matrix[1, 1] + valueV.Z * a.m_matrix[1, 2] + valueV.W * a.m_matrix[1, 3],
			valueV.X * a.m_matrix[2, 0] + valueV.Y * a.m_matrix[2, 1] + valueV.Z * a.m_matrix[2, 2] + valueV.W * a.m_matrix[2, 3],
			valueV.X * a.m_matrix[3, 0] + valueV.Y * a.m_matrix[3, 1] + valueV.Z * a.m_matrix[3, 2] + valueV.W * a.m_matrix[3, 3]);

		}

		/// <summary>
		/// Matrix-Vector multiplication operator, overload.
		/// </summary>
		/// <param name="a">First value to multiply.</param>
		/// <param name="valueV">Second value to multiply.</param>
		/// <returns>Product of two values.</returns>
		public static Vector4 Multiply(Matrix4 a, Vector4 valueV)
		{
			return a * valueV;
		}

		/// <summary>
		/// Multiplication of 4x4 matrix by constant scalar operator.
		/// </summary>
		/// <param name="k">Multiplier scalar.</param>
		/// <param name="a">Multiplicand 4x4 matrix.</param>
		/// <returns>The 4x4 product.</returns>
		public static Matrix4 operator *(double k, Matrix4 a)
		{
			if (null == a)
			{
				throw new ArgumentNullException("a");
			}

			// Each row is scaled by Vector4's scalar product, so k = 0 gives an all-zero matrix. A
			// NaN k makes every element NaN.
			Vector4 row0 = k * a.GetRow(0);
			Vector4 row1 = k * a.GetRow(1);
			Vector4 row2 = k * a.GetRow(2);
			Vector4 row3 = k * a.GetRow(3);

			return Matrix4.CreateFromRows(row0, row1, row2, row3);
		}

		/// <summary>
		/// Scalar-Matrix multiplication, overload.
		/// </summary>
		/// <param name="k">Multiplier scalar.</param>
		/// <param name="a">Multiplicand 4x4 matrix.</param>
		/// <returns>Product of two values.</returns>
		public static Matrix4 Multiply(double k, Matrix4 a)
		{
			return k * a;
		}

		#endregion multiplication

		#region addition and subtraction

		/// <summary>
		/// Matrix subtractionoperator.
		/// A - B, A minus B.
		/// </summary>
		/// <param name="a">The matrix from which b will be subtracted.</param>
		/// <param name="b">The matrix which will be subtracted from a.</param>
		/// <returns>A new matrix, a - b</returns>
		public static Matrix4 operator -(Matrix4 a, Matrix4 b)
		{
			if (null == a)
			{
				throw new ArgumentNullException("a");
			}

			if (null == b)
			{
				throw new ArgumentNullException("b");
			}

			// Rows are combined through Vector4 arithmetic and written into a fresh matrix, so
			// neither operand is modified.
			return Matrix4.CreateFromRows(
			a.GetRow(0) - b.GetRow(0),
			a.GetRow(1) - b.GetRow(1),
			a.GetRow(2) - b.GetRow(2),
			a.GetRow(3) - b.GetRow(3));
		}

		/// <summary>
		/// Matrix subtraction, overload.
		/// </summary>
		/// <param name="a">The matrix from which b will be subtracted.</param>
		/// <param name="b">The matrix which will be subtracted from a.</param>
		/// <returns>Difference of two values.</returns>
		public static Matrix4 Subtract(Matrix4 a, Matrix4 b)
		{
			return a - b;
		}

		/// <summary>
		/// Matrix addition operator.
		/// </summary>
		/// <param name="a">Left hand side matrix.</param>
		/// <param name="b">Right hand side matrix.</param>
		/// <returns>A new matrix.</returns>
		public static Matrix4 operator +(Matrix4 a, Matrix4 b)
		{
			if (null == a)
			{
				throw new ArgumentNullException("a");
			}

			if (null == b)
			{
				throw new ArgumentNullException("b");
			}

			return Matrix4.CreateFromRows(
			a.GetRow(0) + b.GetRow(0),
			a.GetRow(1) + b.GetRow(1),
			a.GetRow(2) + b.GetRow(2),
			a.GetRow(3) + b.GetRow(3));
		}

		/// <summary>
		/// Matrix addition, overload.
		/// </summary>
		/// <param name="a">First value to add.</param>
		/// <param name="b">Second value to add.</param>
		/// <returns>Sum of two values.</returns>
		public static Matrix4 Add(Matrix4 a, Matrix4 b)
		{
			return a + b;
		}
		#endregion addition and subtraction

		/// <summary>
		/// Get the matrix element at row i, column j.
		/// </summary>
		/// <param name="row">row index.</param>
		/// <param name="column">column index.</param>
		/// <returns>The value at row, column</returns>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// If i is out of range [0,4) 
		/// If j is out of range [0,4) 
		/// </exception>
		public double GetElement(int row, int column)
		{
			// Column is validated before row. When both are out of range, the exception names
			// column.
			if ((column < 0) || (column >= 4))
			{
				throw new ArgumentOutOfRangeException("column");
			}

			if ((row < 0) || (row >= 4))
			{
				throw new ArgumentOutOfRangeException("row");
			}

			return m_matrix[row, column];

		}

		/// <summary>
		/// Get the jth column vector as a Vector4 object.
		/// </summary>
		/// <param name="column">The index of the column vector.</param>
		/// <returns>The jth column vector</returns>
		public Vector4 GetColumn(int column)
		{
			if ((column < 0) || (column >= 4))
			{
				throw new ArgumentOutOfRangeException("column");
			}

			// The result is a new vector, so changes to it do not affect this matrix.
			return new Vector4(m_matrix[0, column], m_matrix[1, column], m_matrix[2, column], m_matrix[3, column]);
		}

		/// <summary>
		/// Sets the jth column vector from the Vector4 object.
		/// </summary>
		/// <param name="column">The index of the column vector.</param>
		/// <param name="columnVector">The value the column should be set to.</param>
		private void SetColumn(int column, Vector4 columnVector)
		{
			// This is private and called only on a matrix under construction. Instances are
			// treated as immutable once returned.
			if ((column < 0) || (column >= 4))
			{
				throw new ArgumentOutOfRangeException("column");
			}

			// columnVector is not null-checked. A null vector throws at the first member access,
			// after the bounds check.
			m_matrix[0, column] = columnVector.X;
			m_matrix[1, column] = columnVector.Y;
			m_matrix[2, column] = columnVector.Z;
			m_matrix[3, column] = columnVector.W;
		}

		/// <summary>
		/// Get the ith row vector of the matrix.
		/// </summary>
		/// <param name="row">The index of the row vector.</param>
		/// <returns>row vector</returns>
		public Vector4 GetRow(int row)
		{
			if ((row < 0) || (row >= 4))
			{
				throw new ArgumentOutOfRangeException("row");
			}

			return new Vector4(m_matrix[row, 0], m_matrix[row, 1], m_matrix[row, 2], m_matrix[row, 3]);
		}

		/// <summary>
		/// Set the ith row vector of the matrix.
		/// </summary>
		/// <param name="row">The index of the row vector.</param>
		/// <param name="rowVector">The value to set the row to.</param>
		private void SetRow(int row, Vector4 rowVector)
		{
			if ((row < 0) || (row >= 4))
			{
				throw new ArgumentOutOfRangeException("row");
			}

			m_matrix[row, 0] = rowVector.X;
			m_matrix[row, 1] = rowVector.Y;
			m_matrix[row, 2] = rowVector.Z;
			m_matrix[row, 3] = rowVector.W;
		}

		/// <summary>
		/// Gets the element at [row, column]
		/// </summary>
		/// <returns>the value at (row, column)</returns>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// <paramref name="row">row</paramref> not in range [0,4)
		/// <paramref name="column">column</paramref> not in range [0,4)
		/// </exception>
		public double this[int row, int column]
		{
			get
			{
				// This indexer is read-only, matching the ImmutableObject attribute. Column is
				// checked before row, as in GetElement.
				if ((column < 0) || (column >= 4))
				{
					throw new ArgumentOutOfRangeException("column");
				}

				if ((row < 0) || (row >= 4))
				{
					throw new ArgumentOutOfRangeException("row");
				}

				return m_matrix[row, column];
			}

		}

		/// <summary>
		/// Return the 2x2 submatrix with "top left corner" at M[i,j].
		/// </summary>
		/// <param name="row">Row of top left corner of submatrix</param>
		/// <param name="column">Column of top left corner of submatrix</param>
		/// <returns>the 2x2 submatrix with "top left corner" at M[i,j].</returns>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// i is out of range [0,2]
		/// j is out of range [0,2]
		/// </exception>
		public Matrix2 SubMatrix2(int row, int column)
		{
			// The corner may be 0 to 2 so that the block's far index, row + 1 or column + 1, is at
			// most 3.
			if (row < 0 || row > 2)
			{
				throw new ArgumentOutOfRangeException("row");
			}

			if (column < 0 || column > 2)
			{
				throw new ArgumentOutOfRangeException("column");
			}

			double[,] subMatrixData = new double[2, 2];

			for (int r = 0; r < 2; ++r)
			{
				for (int c = 0; c < 2; ++c)
				{
					subMatrixData[r, c] = this[row + r, column + c];
				}
			}

			return new Matrix2(subMatrixData);
		}

		/// <summary>
		/// Return the submatrix with "top left corner" at M[row,column].
		/// </summary>
		/// <param name="row">Row of top left corner of submatrix</param>
		/// <param name="column">Column of top left corner of submatrix</param>
		/// <returns>the 3x3 submatrix with "top left corner" at M[row,column].</returns>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// row is out of range [0,1]
		/// column is out of range [0,1]
		/// </exception>
		public Matrix3 SubMatrix3(int row, int column)
		{
			// The corner may be 0 or 1 so that the block's far index, row + 2, is at most 3.
			if (row < 0 || row > 1)
			{
				throw new ArgumentOutOfRangeException("row");
			}

			if (column < 0 || column > 1)
			{
				throw new ArgumentOutOfRangeException("column");
			}

			double[,] subMatrixData = new double[3, 3];

			for (int r = 0; r < 3; ++r)
			{
				for (int c = 0; c < 3; ++c)
				{
					subMatrixData[r, c] = this[row + r, column + c];
				}
			}

			return new Matrix3(subMatrixData);
		}

		/// <summary>
		/// Create an array copy of the matrix values.
		/// </summary>
		/// <returns>double[,] a copy of the matrix</returns>
		public double[,] ToArray()
		{
			// A copy is returned so that callers cannot change the internal array.
			return (double[,])m_matrix.Clone();
		}

		/// <summary>
		/// Calculate the MaximumAbsoluteColumnSumNorm of the matrix.
		/// 
		/// The maximum of the sums of the absolute values in each column.
		/// </summary>
		/// <returns>The maximum colomn sum norm.</returns>
		public double MaximumAbsoluteColumnSumNorm()
		{
			// The first column seeds the maximum. Because absolute sums are never negative, the
			// result is 0 only for an all-zero matrix. For example, columns summing to 4, 1, 0 and
			// 2 give 4. A NaN element gives a NaN result.
			double norm = 0;
			for (int c = 0; c < 4; ++c)
			{
				double val = 0;
				for (int r = 0; r < 4; ++r)
				{
					val = val + System.Math.Abs(this[r, c]);
				}
				if (c == 0)
				{
					norm = val;
				}
				else
				{
					norm = System.Math.Max(norm, val);
				}
			}

			return norm;
		}

		/// <summary>
		/// Calculate the MaximumAbsoluteRowSumNorm of the matrix.
		/// 
		/// The maximum of the sums of the absolute values in each row.
		/// </summary>
		/// <returns>The maximum row sum norm.</returns>
		public double MaximumAbsoluteRowSumNorm()
		{
			// Same rule as the column norm, applied to rows. For the identity, every row sums to
			// 1, so the result is 1.
			double norm = 0;
			for (int r = 0; r < 4; ++r)
			{
				double val = 0;
				for (int c = 0; c < 4; ++c)
				{
					val = val + System.Math.Abs(this[r, c]);
				}
				if (r == 0)
				{
					norm = val;
				}
				else
				{
					norm = System.Math.Max(norm, val);
				}
			}

			return norm;
		}

		/// <summary>
		/// Find the transpose of a 4x4 array - the array with it's rows and columns interchanged.
		/// </summary>
		/// <param name="a">The 4x4 matrix to transpose</param>
		/// <returns>The transpose of the 4x4 matrix</returns>
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="a"/> is null.
		/// </exception>
		public static Matrix4 Transpose(Matrix4 a)
		{
			if (null == a)
			{
				throw new ArgumentNullException("a");
			}

			// This starts from the identity, but all 16 entries are overwritten below, so the
			// starting values do not matter.
			Matrix4 b = new Matrix4();

			for (int r = 0; r < 4; ++r)
			{
				for (int c = 0; c < 4; ++c)
				{
					b.m_matrix[c, r] = a.m_matrix[r, c];
				}
			}

			return b;
		}

		/// <summary>
		/// Gets the adjoint matrix of the 4x4 input matrix.
		/// </summary>
		/// <param name="matA">the input matrix</param>
		/// <returns>The adjoint of the input matrix</returns>
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="matA"/> is null.
		/// </exception>
		public static Matrix4 Adjoint(Matrix4 matA)
		{
			if (null == matA)
			{
				throw new ArgumentNullException("matA");
			}

			// Element aRC is row R, column C.
			double a11 = matA.m_matrix[0, 0];
			double a12 = matA.m_matrix[0, 1];
			double a13 = matA.m_matrix[0, 2];
			double a14 = matA.m_matrix[0, 3];

			double a21 = matA.m_matrix[1, 0];
			double a22 = matA.m_matrix[1, 1];
			double a23 = matA.m_matrix[1, 2];
			double a24 = matA.m_matrix[1, 3];

			double a31 = matA.m_matrix[2, 0];
			double a32 = matA.m_matrix[2, 1];
			double a33 = matA.m_matrix[2, 2];
			double a34 = matA.m_matrix[2, 3];

			double a41 = matA.m_matrix[3, 0];
			double a42 = matA.m_matrix[3, 1];
			double a43 = matA.m_matrix[3, 2];
			double a44 = matA.m_matrix[3, 3];

			// Entry [r, c] receives the signed cofactor of element (c, r), so this is the
			// transpose of the cofactor matrix. The sign alternates as (-1)^(r+c).
			Matrix4 m = new Matrix4();
			// Each determinant3x3 call takes the minor column by column: three values from one
			// column, then the next column. This is the minor left after removing the row and
			// column of the cofactor's element.
			m.m_matrix[0, 0] = determinant3x3(a22, a32, a42, a23, a33, a43, a24, a34, a44);
			m.m_matrix[1, 0] = -determinant3x3(a21, a31, a41, a23, a33, a43, a24, a34, a44);
			m.m_matrix[2, 0] = determinant3x3(a21, a31, a41, a22, a32, a42, a24, a34, a44);
			m.m_matrix[3, 0] = -determinant3x3(a21, a31, a41, a22, a32, a42, a23, a33, a43);

			m.m_matrix[0, 1] = -determinant3x3(a12, a32, a42, a13, a33, a43, a14, a34, a44);
			m.m_matrix[1, 1] = determinant3x3(a11, a31, a41, a13, a33, a43, a14, a34, a44);
			m.m_matrix[2, 1] = -determinant3x3(a11, a31, a41, a12, a32, a42, a14, a34, a44);
			m.m_matrix[3, 1] = determinant3x3(a11, a31, a41, a12, a32, a42, a13, a33, a43);

			m.m_matrix[0, 2] = determinant3x3(a12, a22, a42, a13, a23, a43, a14, a24, a44);
			m.m_matrix[1, 2] = -determinant3x3(a11, a21, a41, a13, a23, a43, a14, a24, a44);
			m.m_matrix[2, 2] = determinant3x3(a11, a21, a41, a12, a22, a42, a14, a24, a44);
			m.m_matrix[3, 2] = -determinant3x3(a11, a21, a41, a12, a22, a42, a13, a23, a43);

			m.m_matrix[0, 3] = -determinant3x3(a12, a22, a32, a13, a23, a33, a14, a24, a34);
			m.m_matrix[1, 3] = determinant3x3(a11, a21, a31, a13, a23, a33, a14, a24, a34);
			m.m_matrix[2, 3] = -determinant3x3(a11, a21, a31, a12, a22, a32, a14, a24, a34);
			m.m_matrix[3, 3] = determinant3x3(a11, a21, a31, a12, a22, a32, a13, a23, a33);

			return m;
		}

		/// <summary>
		/// Calculates the determinant of the 4x4 input matrix.
		/// </summary>
		/// <param name="matA">the input matrix</param>
		/// <returns>determinant of input matrix</returns>
		public static double Determinant(Matrix4 matA)
		{
			if (null == matA)
			{
				throw new ArgumentNullException("matA");
			}

			double result;
			double a11 = matA.m_matrix[0, 0];
			double a21, a31, a41;
			double a12 = matA.m_matrix[0, 1];
			double a22, a32, a42;
			double a13 = matA.m_matrix[0, 2];
			double a23, a33, a43;
			double a14 = matA.m_matrix[0, 3];

			a21 = matA.m_matrix[1, 0];
			a22 = matA.m_matrix[1, 1];
			a23 = matA.m_matrix[1, 2];
			double a24 = matA.m_matrix[1, 3];

			a31 = matA.m_matrix[2, 0];
			a32 = matA.m_matrix[2, 1];
			a33 = matA.m_matrix[2, 2];
			double a34 = matA.m_matrix[2, 3];

			a41 = matA.m_matrix[3, 0];
			a42 = matA.m_matrix[3, 1];
			a43 = matA.m_matrix[3, 2];
			double a44 = matA.m_matrix[3, 3];

			// This is a cofactor expansion along row 0. The minors match the first column of
			// Adjoint, so Determinant equals the dot product of row 0 with that column.
			result = a11 * determinant3x3(a22, a32, a42, a23, a33, a43, a24, a34, a44)
					 - a12 * determinant3x3(a21, a31, a41, a23, a33, a43, a24, a34, a44)
					 + a13 * determinant3x3(a21, a31, a41, a22, a32, a42, a24, a34, a44)
					 - a14 * determinant3x3(a21, a31, a41, a22, a32, a42, a23, a33, a43);

			return result;
		}

		/// <summary>
		/// Calculates the inverse of the 4x4 input matrix.
		/// </summary>
		/// <param name="a">The input matrix</param>
		/// <returns>The input matrix inverted</returns>
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="a"/> is null.
		/// </exception>
		public static Matrix4 Inverse(Matrix4 a)
		{
			if (null == a)
			{
				throw new ArgumentNullException("a");
			}

			// Inverse = adjugate / determinant, so the work is two full cofactor passes with no
			// pivoting.
			Matrix4 adj = Matrix4.Adjoint(a);
			double det = Matrix4.Determinant(a);

			for (int r = 0; r < 4; ++r)
			{
				for (int c = 0; c < 4; ++c)
				{
					// When det is 0, as for any singular matrix such as Zero, the division yields
					// infinities or NaN instead of an exception. Callers needing a check should
					// test Determinant first.
					adj.m_matrix[r, c] = adj.m_matrix[r, c] / det;
				}
			}

			return adj;
		}

		/// <summary>
		/// Create a 4x4 matrix from 4 column 4-vectors.
		/// </summary>
		/// <param name="i">The first column.</param>
		/// <param name="j">The second column.</param>
		/// <param name="k">The third column.</param>
		/// <param name="l">The fourth column.</param>
		/// <returns>A 4x4 matrix.</returns>
		public static Matrix4 CreateFromColumns(Vector4 i, Vector4 j, Vector4 k, Vector4 l)
		{
			// This starts from the identity, but all four columns are overwritten below.
			Matrix4 mat = new Matrix4();
			mat.SetColumn(0, i);
			mat.SetColumn(1, j);
			mat.SetColumn(2, k);
			mat.SetColumn(3, l);
			return mat;
		}

		/// <summary>
		/// Create a 4x4 matrix from 4 row 4-vectors.
		/// </summary>
		/// <param name="i">The first row.</param>
		/// <param name="j">The second row.</param>
		/// <param name="k">The third row.</param>
		/// <param name="l">The fourth row.</param>
		/// <returns>A 4x4 matrix.</returns>
		public static Matrix4 CreateFromRows(Vector4 i, Vector4 j, Vector4 k, Vector4 l)
		{
			// This starts from the identity, but all four rows are overwritten below.
			Matrix4 mat = new Matrix4();
			mat.SetRow(0, i);
			mat.SetRow(1, j);
			mat.SetRow(2, k);
			mat.SetRow(3, l);
			return mat;
		}

		/// <summary>
		/// Create a scale matrix.
		/// </summary>
		/// <param name="sx">The X scale.</param>
		/// <param name="sy">The Y scale.</param>
		/// <param name="sz">The Z scale.</param>
		/// <param name="sw">The W scale.</param>
		/// <returns>The scaling matrix.</returns>
		public static Matrix4 CreateScale(double sx, double sy, double sz, double sw)
		{
			// Scales sit on the diagonal. For example, CreateScale(2, 3, 4, 1) * (1, 1, 1, 1)
			// gives (2, 3, 4, 1).
			var result = CreateFromColumns(
			new Vector4(sx, 0, 0, 0),
			new Vector4(0, sy, 0, 0),
			new Vector4(0, 0, sz, 0),
			new Vector4(0, 0, 0, sw));
			return result;
		}

		/// <summary>
		/// Create a scale matrix.
		/// </summary>
		/// <param name="sx">The X scale.</param>
		/// <param name="sy">The Y scale.</param>
		/// <param name="sz">The Z scale.</param>
		/// <returns>The scaling matrix.</returns>
		public static Matrix4 CreateScale(double sx, double sy, double sz)
		{
			// W scale is 1, so homogeneous points keep W = 1 and stay unscaled in that component.
			var result = CreateScale(sx, sy, sz, 1);
			return result;
		}

		/// <summary>
		/// Create a scale matrix.
		/// </summary>
		/// <param name="scale">The scaling amounts for X, Y, Z, and W.</param>
		/// <returns>The scaling matrix.</returns>
		public static Matrix4 CreateScale(Vector4 scale)
		{
			if (null == scale)
			{
				throw new ArgumentNullException("scale");
			}

			var result = CreateScale(scale.X, scale.Y, scale.Z, scale.W);
			return result;
		}

		/// <summary>
		/// Create a scale matrix.
		/// </summary>
		/// <param name="scale">The scaling amounts for X, Y, and Z.</param>
		/// <returns>The scaling matrix.</returns>
		public static Matrix4 CreateScale(Vector3 scale)
		{
			if (null == scale)
			{
				throw new ArgumentNullException("scale");
			}

			var result = CreateScale(scale.X, scale.Y, scale.Z, 1);
			return result;
		}

		/// <summary>
		/// Create translation matrix.
		/// </summary>
		/// <param name="translation">The translation to create the matrix from.</param>
		/// <returns>The translation matrix.</returns>
		public static Matrix4 CreateTranslation(Vector3 translation)
		{
			// The translation occupies column 3 with W = 1. For example, t = (5, 0, 0) maps the
			// point (1, 2, 3, 1) to (6, 2, 3, 1) under matrix * vector.
			var result = CreateFromColumns(
				new Vector4(1, 0, 0, 0),
				new Vector4(0, 1, 0, 0),
				new Vector4(0, 0, 1, 0),
				new Vector4(translation, 1d));
			return result;
		}

		/// <summary>
		/// Create a rotation matrix about the Z axis, positive rotation counterclockwise.
		/// </summary>
		/// <param name="angle">The angle to rotate around the Z axis.</param>
		/// <returns>The rotational matrix.</returns>
		public static Matrix4 CreateRotateZ(double angle)
		{
			// System.Math.Cos and Sin take radians. Under matrix * vector, an angle of π/2 maps
			// (1, 0, 0, 1) to (0, 1, 0, 1), up to rounding.
			double cosAngle = System.Math.Cos(angle);
			double sinAngle = System.Math.Sin(angle);
			var result = CreateFromRows(
				new Vector4(cosAngle, -sinAngle, 0, 0),
				new Vector4(sinAngle, cosAngle, 0, 0),
				new Vector4(0,0,1,0),
				new Vector4(0,0,0,1));
			return result;
		}

		/// <summary>
		/// Create a rotation matrix about the X axis, positive rotation counterclockwise.
		/// </summary>
		/// <param name="angle">The angle to rotate around the X axis.</param>
		/// <returns>the rotational matrix</returns>
		public static Matrix4 CreateRotateX(double angle)
		{
			double cosAngle = System.Math.Cos(angle);
			double sinAngle = System.Math.Sin(angle);
			// Under matrix * vector, an angle of π/2 maps Y (0, 1, 0, 1) to Z (0, 0, 1, 1).
			var result = CreateFromRows(
				new Vector4(1, 0, 0, 0),
				new Vector4(0, cosAngle, -sinAngle, 0),
				new Vector4(0, sinAngle, cosAngle, 0),
				new Vector4(0, 0, 0, 1));
			return result;
		}
		
		/// <summary>
		/// Create a rotation matrix about the Y axis, positive rotation counterclockwise.
		/// </summary>
		/// <param name="angle">The angle to rotate around the Y axis.</param>
		/// <returns>The rotational matrix.</returns>
		public static Matrix4 CreateRotateY(double angle)
		{
			double cosAngle = System.Math.Cos(angle);
			double sinAngle = System.Math.Sin(angle);
			// The sign of sin is mirrored compared with X and Z, so a positive angle maps Z (0, 0,
			// 1, 1) to X (1, 0, 0, 1). This is the right-handed counterclockwise sense about Y.
			var result = CreateFromRows(
				new Vector4(cosAngle, 0, sinAngle, 0),
				new Vector4(0, 1, 0, 0),
				new Vector4(-sinAngle,0,cosAngle,0),
				new Vector4(0,0,0,1));
			return result;
		}
		
		/// <summary>
		/// Creates a new rotation matrix from a quaternion.
		/// </summary>
		/// <param name="q">The quaternion that describes the rotation.</param>
		/// <returns>Rotation matrix that represents the equivalent rotation to the unit quaternion.</returns>
		public static Matrix4 CreateFromQuaternion(Quaternion q)
		{
			if (null == q)
			{
				throw new ArgumentNullException("q");
			}

			// The quaternion's matrix goes through the Matrix3 constructor, so the result has no
			// translation and has 1 at [3, 3].
			return new Matrix4(q.GetRotationMatrix());
		}
		
		/// <summary>
		/// Get a zero matrix.
		/// </summary>
		public static Matrix4 Zero
		{
			get
			{
				// The same shared instance is returned on every call. No public member of this
				// class changes its elements.
				return m_zero;
			}
		}

		/// <summary>
		/// Get an identity matrix.
		/// </summary>
		public static Matrix4 Identity
		{
			get
			{
				// The same shared instance is returned on every call. No public member changes its
				// elements, so reference sharing is observable only through ReferenceEquals.
				return m_identity;
			}
		}

		/// <summary>
		/// Create a view frustum matrix.
		/// This is equivalent to OpenGL glFrustum - used for perspective projection.
		/// </summary>
		/// <param name="left">The left coordinate of the frustum.</param>
		/// <param name="right">The right coordinate of the frustum.</param>
		/// <param name="bottom">The bottom coordinate of the frustum.</param>
		/// <param name="top">The top coordinate of the frustum.</param>
		/// <param name="zNear">The near Z coordinate of the frustum.</param>
		/// <param name="zFar">The far Z coordinate of the frustum.</param>
		/// <returns>The view frustum matrix.</returns>
		public static Matrix4 CreateFrustum(double left,
											double right,
											double bottom,
											double top,
											double zNear,
											double zFar)
		{
			// get these values only once.
			var x0 = right + left;
			// If left equals right, bottom equals top, or zNear equals zFar, a division below is
			// by zero and produces infinite or NaN entries. No exception is thrown.
			var x1 = right - left;

			var y0 = top + bottom;
			var y1 = top - bottom;
			

			var a = x0 / x1;
			var b = y0 / y1;
			// c and d map zNear to -1 and zFar to +1 after the divide by W. For example, left =
			// -1, right = 1, bottom = -1, top = 1, zNear = 1 and zFar = 3 give diagonal values 1
			// and 1, c = -2 and d = -3.
			var c = -(zFar + zNear) / (zFar - zNear);
			var d = -2.0 * zFar * zNear / (zFar - zNear);
			var col0 = new Vector4(2.0 * zNear / x1, 0, 0, 0);
			var col1 = new Vector4(0, 2.0 * zNear / y1, 0, 0);
			// The -1 in W copies -z into the output W, which produces the perspective divide. The
			// matrix therefore expects column vectors, matrix * vector.
			var col2 = new Vector4(a, b, c, -1);
			var col3 = new Vector4(0, 0, d, 0);
			var result = CreateFromColumns(col0, col1, col2, col3);
			return result;
		}

		/// <summary>
		/// Create a orthogonal view frustum matrix.
		/// This is equivalent to OpenGL glOrtho - used for orthogonal projection.
		/// </summary>
		/// <param name="left">The left coordinate of the frustum.</param>
		/// <param name="right">The right coordinate of the frustum.</param>
		/// <param name="bottom">The bottom coordinate of the frustum.</param>
		/// <param name="top">The top coordinate of the frustum.</param>
		/// <param name="zNear">The near Z coordinate of the frustum.</param>
		/// <param name="zFar">The far Z coordinate of the frustum.</param>
		/// <returns>The orthogonal view frustum matrix.</returns>
		public static Matrix4 CreateOrtho(	double left, 
											double right, 
											double bottom, 
											double top, 
											double zNear, 
											double zFar )
		{
			
			// a, b and c shift the box center to the origin. For example, left = 0 and right = 2
			// give scale 2 / 2 = 1 and a = -1, so X in [0, 2] maps to [-1, 1].
			double a = - (right + left) / (right - left);
			double b = - (top + bottom) / (top - bottom);
			double c = - (zFar + zNear) / (zFar - zNear);
			var col0 = new Vector4(2 / (right - left), 0, 0, 0);
			var col1 = new Vector4(0, 2 / (top - bottom), 0, 0);
			// The negative sign flips Z, so zNear maps to -1 and zFar maps to +1.
			var col2 = new Vector4(0, 0, -2 / (zFar - zNear), 0);
			// The offsets go in column 3 with W = 1, applied under matrix * vector.
			var col3 = new Vector4(a, b, c, 1);
			var result = CreateFromColumns(col0, col1, col2, col3);
			return result;
		}

		#region standard

		/// <summary>
		/// Tests whether or not the two matrices are equal.
		/// </summary>
		/// <param name="obj">The object to test.</param>
		/// <returns>True if the matrices are equal, false otherwise</returns>
		public override bool Equals(Object obj)
		{
			// if we don't have itself, or it is null, we are not equal.
			if (null == obj || GetType() != obj.GetType())
			{
				// The exact type is compared, not "is" Matrix4. The class is sealed, so the two
				// checks agree.
				return false;
			}

			Matrix4 m4 = (Matrix4)obj;
			bool areEqual = true;
			for (int i = 0; i < 4; ++i)
			{
				for (int j = 0; j < 4; ++j)
				{
					// The comparison is exact, with no tolerance. A NaN element is never equal to
					// itself, so a matrix holding NaN is not Equal to itself, and -0.0 counts as
					// equal to 0.0. Every element is checked, even after a mismatch.
					areEqual &= m_matrix[i, j] == m4.GetElement(i, j);
				}
			}

			return areEqual;
		}

		/// <summary>
		/// Return the hash code for the 4x4 matrix that may then be used in Hash Tables 
		/// </summary>
		/// <returns>Hash code</returns>
		public override int GetHashCode()
		{
			int hashCode = 0;
			for (int r = 0; r < 4; ++r)
			{
				for (int c = 0; c < 4; ++c)
				{
					// XOR keeps equal matrices on equal hashes. Element order does not matter, so
					// a matrix and its transpose hash alike, and pairs of identical off-diagonal
					// values cancel out.
					hashCode = hashCode ^ m_matrix[r, c].GetHashCode();
				}
			}

			return hashCode;
		}

		/// <summary>
		/// Return a string that represents the matrix.
		/// </summary>
		/// <returns>String of space separated values</returns>
		public override String ToString()
		{
			return ToString(null, null);
		}

		/// <summary>
		 /// Return a string that represents the matrix.  This overload allows the 
		 /// caller to specify a custom format provider instead of using the
		 /// defaults defined for this locale.
		 /// </summary>
		 /// <param name="format">numeric format string such as "f3".</param>
		 /// <param name="formatProvider">IFormatProvider that specifies custom formatting.</param>
		 /// <returns>Space separated string representing the 4x4 matrix in row-major order.</returns>
		 public String ToString(String format, IFormatProvider formatProvider)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			for (int r = 0; r < 4; ++r)
			{
				for (int c = 0; c < 4; ++c)
				{
					// Values are written in row-major order, separated by single spaces, with no
					// trailing space. With the same provider this is the layout Parse reads back.
					// Only formatProvider is passed to each double.
					stringBuilder.Append(m_matrix[r, c].ToString(formatProvider));
					if (c != 3 || r != 3)
					{
						stringBuilder.Append(" ");
					}
				}
			}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Convert a string to a Matrix4.
		/// </summary>
		/// <param name="s">the string of whitespace delimited double-precision floating-point values.</param>
		/// <returns>A 4x4 matrix with just the numeric elements in row-major order.</returns>
		public static Matrix4 Parse(String s)
		{
			return Parse(s, null);
		}

		/// <summary>
		/// Parse a string to create a Matrix4.
		/// </summary>
		/// <param name="s">the string of whitespace delimited double-precision floating-point values.</param>
		/// <param name="formatProvider">IFormatProvider to handle custom number representations such as scientific notation.</param>
		/// <returns>A 4x4 matrix with just the numeric elements in row-major order.</returns>
		public static Matrix4 Parse(String s, IFormatProvider formatProvider)
		{
			// The pattern splits on each single whitespace character. Two spaces in a row, or
			// leading whitespace, create an empty element, and Double.Parse rejects it with
			// FormatException. A null s throws from Regex.Split.
			string[] charElements = System.Text.RegularExpressions.Regex.Split(s, @"\s");
			// Fewer than 16 pieces is rejected. Pieces beyond the first 16 are never read, so
			// trailing text is ignored.
			if (charElements.Length < 16)
			{
				throw new FormatException();
			}


			double[,] doubleValues = new double[4, 4];
			for (int r = 0; r < 4; ++r)
			{
				for (int c = 0; c < 4; ++c)
				{
					// A null formatProvider makes Double.Parse use the current culture, so a
					// decimal comma or point must match the writing side's culture.
					doubleValues[r, c] = Double.Parse(charElements[(r*4) + c], formatProvider);
				}
			}

			return new Matrix4(doubleValues);
		}

		#endregion standard

		#region Util

		/// <summary>
		/// Calculate the determinant of a 3-by-3 matrix.
		/// Used in adjoin calculations.
		/// </summary>
		private static double determinant3x3(double A1, double A2, double A3,
											double B1, double B2, double B3,
											double C1, double C2, double C3)
		{
			// Arguments are passed column-wise: A holds column 1, B column 2 and C column 3. The
			// expansion is along the first row, A1, B1, C1. Because a matrix and its transpose
			// share a determinant, a row-wise order gives the same value.
			return A1 * (B2 * C3 - B3 * C2) - B1 * (A2 * C3 - A3 * C2) + C1 * (A2 * B3 - A3 * B2);
		}

		/// <summary>
		/// Zero Matrix.
		/// </summary>
		private static readonly Matrix4 m_zero = new Matrix4(true);

		/// <summary>
		/// An identity Matrix.
		/// </summary>
		private static readonly Matrix4 m_identity = Matrix4.CreateFromColumns(
		new Vector4(1, 0, 0, 0),
		new Vector4(0, 1, 0, 0),
		new Vector4(0, 0, 1, 0),
		new Vector4(0, 0, 0, 1));
		#endregion Util
	}
}
