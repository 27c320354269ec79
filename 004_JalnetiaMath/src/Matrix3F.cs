/*
 * Implements a 3x3 single-precision matrix in a row-major float[3,3] that no public member changes
 * after construction. Arithmetic mirrors the 2x2 type: matrix products, row vector times matrix,
 * and matrix times column vector, each returning a new object. Builders set rows or columns on a
 * fresh identity matrix through private setters. ToString writes nine numbers row by row, and
 * Parse reads them in the same order.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Text.RegularExpressions;

namespace Jalnetia.Math{
	[TypeConverter(typeof(StandardMathConverter<Matrix3F>))]
	[ImmutableObject(true)]
	[Serializable]
	public sealed class Matrix3F
	{
		private float[,] m_matrix;

		/// <summary>
		/// The parameterless constructor gives the identity, and the Create methods start from it.
		/// </summary>
		public Matrix3F()
		{
			m_matrix = new float[3, 3];
			for (int row = 0; row < 3; row++) {
				for (int col = 0; col < 3; col++) {
					m_matrix[row, col] = (row == col? 1.0F: 0.0F);
				}
			}
		}
		/// <summary>
		/// Copies the top-left 3x3 block of the array. A null array throws NullReferenceException
		/// and a smaller one throws IndexOutOfRangeException.
		/// </summary>
		public Matrix3F(float[,] matrix)
		{
			m_matrix = new float[3, 3];
			for (int row = 0; row < 3; row++) {
				for (int col = 0; col < 3; col++) {
					m_matrix[row, col] = matrix[row, col];
				}
			}
		}
		public Matrix3F(Matrix3F m)
		{
			if (m == null) {
				throw new ArgumentNullException("m");
			}
			m_matrix = new float[3, 3];
			for (int row = 0; row < 3; row++) {
				for (int col = 0; col < 3; col++) {
					m_matrix[row, col] = m.m_matrix[row, col];
				}
			}
		}

		/// <summary>returns the n-th entry of this matrix.</summary>
		public float this[int row, int column] 
		{ 
			get { 
				if (row < 0 || row >= 3) {
					throw new ArgumentOutOfRangeException("row");
				}
				if (column < 0 || column >= 3) {
					throw new ArgumentOutOfRangeException("column");
				}
				return m_matrix[row, column];
			}
		}

		public static Matrix3F operator * (Matrix3F a, Matrix3F b)
		{
			if (a == null) {
				throw new ArgumentNullException("a");
			}
			if (b == null) {
				throw new ArgumentNullException("b");
			}
			// This is a row-by-column product, so (a * b) * v equals a * (b * v). For example,
			// CreateScale(2, 1, 1) times any matrix doubles only that matrix's first row.
			float[,] matrix = new float[3, 3];
			for (int row = 0; row < 3; row++) {
				for (int col = 0; col < 3; col++) {
					matrix[row, col] = 0.0F;
					for (int idx = 0; idx < 3; idx++) {
						matrix[row, col] += (a.m_matrix[row, idx] * b.m_matrix[idx, col]);
					}
				}
			}
			return new Matrix3F(matrix);
		}
		public static Matrix3F Multiply(Matrix3F a, Matrix3F b)
		{
			return (a * b);
		}
		public static Vector3F operator * (Vector3F v, Matrix3F a)
		{
			if (v == null) {
				throw new ArgumentNullException("v");
			}
			if (a == null) {
				throw new ArgumentNullException("a");
			}
			// Each output component is v dotted with a column of a, which equals Transpose(a) * v.
			return new Vector3F(v.X * a.m_matrix[0, 0] + v.Y * a.m_matrix[1, 0] + v.Z * a.m_matrix[2, 0],
			                    v.X * a.m_matrix[0, 1] + v.Y * a.m_matrix[1, 1] + v.Z * a.m_matrix[2, 1],
			                    v.X * a.m_matrix[0, 2] + v.Y * a.m_matrix[1, 2] + v.Z * a.m_matrix[2, 2]);
		}
		public static Vector3F Multiply(Vector3F v, Matrix3F a)
		{
			return v * a;
		}
		public static Vector3F operator * (Matrix3F a, Vector3F v)
		{
			if (v == null) {
				throw new ArgumentNullException("v");
			}
			if (a == null) {
				throw new ArgumentNullException("a");
			}
			// Each output component is a row of a dotted with v.
			return new Vector3F(v.X * a.m_matrix[0, 0] + v.Y * a.m_matrix[0, 1] + v.Z * a.m_matrix[0, 2],
			                    v.X * a.m_matrix[1, 0] + v.Y * a.m_matrix[1, 1] + v.Z * a.m_matrix[1, 2],
			                    v.X * a.m_matrix[2, 0] + v.Y * a.m_matrix[2, 1] + v.Z * a.m_matrix[2, 2]);
		}
		public static Vector3F Multiply(Matrix3F a, Vector3F v)
		{
			return a * v;
		}

		public float GetElement(int row, int column)
		{
			// Unchecked, so indices outside 0..2 fail in the array access itself.
			return m_matrix[row, column];
		}
		public Vector3F GetColumn(int column)
		{
			return new Vector3F(m_matrix[0, column], m_matrix[1, column], m_matrix[2, column]);
		}
		public Vector3F GetRow(int row)
		{
			return new Vector3F(m_matrix[row, 0], m_matrix[row, 1], m_matrix[row, 2]);
		}
		/// <summary>
		/// Returns a copy, so changes to it never reach this matrix.
		/// </summary>
		public float[,] GetArray()
		{
			float[,] matrixA = new float[3, 3];
			for (int row = 0; row < 3; row++) {
				for (int col = 0; col < 3; col++) {
					matrixA[row, col] = m_matrix[row, col];
				}
			}
			return matrixA;
		}
		public static Matrix3F Transpose(Matrix3F a)
		{
			if (a == null) {
				throw new ArgumentNullException("a");
			}
			// Every cell of the identity start value is overwritten.
			Matrix3F result = new Matrix3F();
			for (int row = 0; row < 3; row++)
				for (int col = 0; col < 3; col++) {
					result.m_matrix[col, row] = a.m_matrix[row, col];
			}
			return result;
		}

		private void SetRow(int row, Vector3F rowVector)
		{
			if (row < 0 || row >= 3) {
				throw new ArgumentOutOfRangeException("row");
			}
			m_matrix[row, 0] = rowVector.X;
			m_matrix[row, 1] = rowVector.Y;
			m_matrix[row, 2] = rowVector.Z;
		}
		private void SetColumn(int column, Vector3F columnVector)
		{
			if (column < 0 || column >= 3) {
				throw new ArgumentOutOfRangeException("column");
			}
			m_matrix[0, column] = columnVector.X;
			m_matrix[1, column] = columnVector.Y;
			m_matrix[2, column] = columnVector.Z;
		}
		/// <summary>
		/// Each argument becomes one column, so the result times (1,0,0) returns i, times (0,1,0)
		/// returns j, and times (0,0,1) returns k.
		/// </summary>
		public static Matrix3F CreateFromColumns(Vector3F i, Vector3F j, Vector3F k)
		{
			Matrix3F matrix = new Matrix3F();
			matrix.SetColumn(0, i);
			matrix.SetColumn(1, j);
			matrix.SetColumn(2, k);
			return matrix;
		}
		/// <summary>
		/// Each argument becomes one row, giving the transpose of CreateFromColumns with the same
		/// arguments.
		/// </summary>
		public static Matrix3F CreateFromRows(Vector3F i, Vector3F j, Vector3F k)
		{
			Matrix3F matrix = new Matrix3F();
			matrix.SetRow(0, i);
			matrix.SetRow(1, j);
			matrix.SetRow(2, k);
			return matrix;
		}
		/// <summary>
		/// Builds a diagonal matrix: CreateScale(2, 3, 4) times (1,1,1) gives (2,3,4).
		/// </summary>
		public static Matrix3F CreateScale(float sx, float sy, float sz)
		{
			return CreateFromColumns(new Vector3F(sx,  0.0F, 0.0F),
			                         new Vector3F(0.0F, sy, 0.0F),
			                         new Vector3F(0.0F, 0.0F, sz));
		}

		public override bool Equals(object obj)
		{
			// Equality requires the same runtime type and exact float equality in all nine cells.
			// A NaN anywhere makes the result false, even against the same matrix.
			if (obj == null || this.GetType() != obj.GetType()) {
				return false;
			}
			Matrix3F matrix = (Matrix3F)obj;
			bool result = true;
			for (int row = 0; row < 3; row++)
			{
				for (int col = 0; col < 3; col++) {
					result &= (m_matrix[row, col] == matrix.GetElement(row, col));
				}
			}
			return result;
		}
		public override int GetHashCode()
		{
			// XOR of the nine element hashes keeps equal matrices on equal hashes, but pairs of
			// equal values cancel. As a result, the identity hashes like a matrix holding a single
			// 1 among zeros.
			int hashCode = 0;
			for (int row = 0; row < 3; row++) {
				for (int col = 0; col < 3; col++) {
					hashCode ^= m_matrix[row, col].GetHashCode();
				}
			}
			return hashCode;
		}
		public override string ToString()
		{
			return ToString(null, null);
		}
		/// <summary>
		/// The format string is unused, and elements are separated by single spaces with no
		/// trailing space.
		/// </summary>
		public string ToString(string format, IFormatProvider formatProvider)
		{
			StringBuilder output = new StringBuilder();
			for (int row = 0; row < 3; row++) {
				for (int col = 0; col < 3; col++) {
					output.Append(m_matrix[row, col].ToString(formatProvider));
					if (!(row == 2 && col == 2)) {
						output.Append(" ");
					}
				}
			}
			return output.ToString();
		}
		public static Matrix3F Parse(string s)
		{
			return Parse(s, null);
		}
		public static Matrix3F Parse(string s, IFormatProvider formatProvider)
		{
			// Needs at least nine tokens split on single whitespace characters, each parsed as a
			// float with the given provider. For example, "1 0 0 0 1 0 0 0 1" yields the identity,
			// and extra tokens are ignored.
			string[] splitString = Regex.Split(s, "\\s");
			if (splitString.Length < 9) {
				throw new FormatException();
			}
			float[,] m = new float[3, 3];
			for (int row = 0; row < 3; row++) {
				for (int col = 0; col < 3; col++) {
					m[row, col] = float.Parse(splitString[row * 3 + col], formatProvider);
				}
			}
			return new Matrix3F(m);
		}
	}
}
