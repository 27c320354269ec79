/*
 * Implements a 2x2 single-precision matrix stored row-major in a float[2,2] that no public member
 * writes after construction. Constructors and the Create methods fill that array, using the
 * private SetRow and SetColumn helpers only on freshly built instances. Products return new
 * matrices or vectors. A vector on the left of * is treated as a row vector and one on the right
 * as a column vector. ToString writes the four elements row by row, and Parse reads them back in
 * that order.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Text.RegularExpressions;

namespace Jalnetia.Math{
	/// <summary>2x2 Matrix class with single-precision elements.</summary>
	[TypeConverter(typeof(StandardMathConverter<Matrix2F>))]
	[ImmutableObject(true)]
	[Serializable]
	public sealed class Matrix2F : IFormattable
	{
		/// <summary>
		/// Indexed as [row, column]. Every constructor except the private one called with false
		/// fills it.
		/// </summary>
		private float[,] m_matrix;

		/// <summary>
		/// Passing true leaves every element zero, which CreateZero relies on. Passing false leaves
		/// the array null.
		/// </summary>
		private Matrix2F(bool initialize)
		{
			if (initialize) {
				m_matrix = new float[2, 2];
			}
		}

		/// <summary>
		/// The public parameterless constructor yields the identity.
		/// </summary>
		public Matrix2F()
		{
			m_matrix = new float[2, 2];
			for (int row = 0; row < 2; row++) {
				for (int col = 0; col < 2; col++) {
					m_matrix[row, col] = (row == col? 1.0F: 0.0F);
				}
			}
		}

		/// <summary>
		/// Copies the top-left 2x2 block, so later changes to the caller's array do not affect this
		/// matrix. A smaller array throws IndexOutOfRangeException.
		/// </summary>
		public Matrix2F(float[,] matrix)
		{
			m_matrix = new float[2, 2];
			for (int row = 0; row < 2; row++) {
				for (int col = 0; col < 2; col++) {
					m_matrix[row, col] = matrix[row, col];
				}
			}
		}

		public Matrix2F(Matrix2F value)
		{
			if (value == null) {
				throw new ArgumentNullException("value");
			}
			m_matrix = new float[2, 2];
			for (int row = 0; row < 2; row++) {
				for (int col = 0; col < 2; col++) {
					m_matrix[row, col] = value.m_matrix[row, col];
				}
			}
		}

		/// <summary>
		/// Arguments are in row-major order: a12 is row 0, column 1.
		/// </summary>
		public Matrix2F(float a11, float a12, float a21, float a22)
		{
			float[,] elements = new float[2, 2];
			elements[0, 0] = a11;
			elements[0, 1] = a12;
			elements[1, 0] = a21;
			elements[1, 1] = a22;
			m_matrix = elements;
		}

		/// <summary>returns the n-th entry of this matrix.</summary>
		public float this[int row, int column] 
		{
			// Unlike GetElement, the indexer checks bounds and names the index that was out of
			// range.
			get {
				if (row < 0 || row >= 2) {
					throw new ArgumentOutOfRangeException("row");
				}
				if (column < 0 || column >= 2) {
					throw new ArgumentOutOfRangeException("column");
				}
				return m_matrix[row, column];
			}
		}

		public static Matrix2F operator * (Matrix2F valueA, Matrix2F valueB)
		{
			if (valueA == null) {
				throw new ArgumentNullException("valueA");
			}
			if (valueB == null) {
				throw new ArgumentNullException("valueB");
			}
			// Each element is a row of valueA dotted with a column of valueB, so operand order
			// matters. For example, [[1,2],[3,4]] times [[0,1],[1,0]] gives [[2,1],[4,3]].
			float[,] valueM = new float[2, 2];
			for (int row = 0; row < 2; row++) {
				for (int col = 0; col < 2; col++) {
					valueM[row, col] = 0.0F;
					for (int idx = 0; idx < 2; idx++) {
						valueM[row, col] += (valueA.m_matrix[row, idx] * valueB.m_matrix[idx, col]);
					}
				}
			}
			return new Matrix2F(valueM);
		}

		
		public static Vector2F operator * (Vector2F valueV, Matrix2F valueA)
		{
			if (valueV == null) {
				throw new ArgumentNullException("valueV");
			}
			if (valueA == null) {
				throw new ArgumentNullException("valueA");
			}
			// v times A treats v as a row vector and dots it with A's columns. With the
			// CreateRotate(pi/2) matrix [[0,-1],[1,0]], (1,0) maps to (0,-1), the opposite turn
			// from A times (1,0).
			return new Vector2F(valueV.X * valueA.m_matrix[0, 0] + valueV.Y * valueA.m_matrix[1, 0],
			                    valueV.X * valueA.m_matrix[0, 1] + valueV.Y * valueA.m_matrix[1, 1]);
		}
		public static Vector2F Multiply(Vector2F valueV, Matrix2F valueA)
		{
			return valueV * valueA;
		}

		public static Vector2F operator * (Matrix2F valueA, Vector2F valueV)
		{
			if (valueA == null) {
				throw new ArgumentNullException("valueA");
			}
			if (valueV == null) {
				throw new ArgumentNullException("valueV");
			}
			// A times v treats v as a column vector and dots each row of A with it.
			return new Vector2F(valueV.X * valueA.m_matrix[0, 0] + valueV.Y * valueA.m_matrix[0, 1],
			                    valueV.X * valueA.m_matrix[1, 0] + valueV.Y * valueA.m_matrix[1, 1]);
		}
		public static Vector2F Multiply(Matrix2F matA, Vector2F vecV)
		{
			return matA * vecV;
		}

		public static Matrix2F operator * (float k, Matrix2F a)
		{
			if (a == null) {
				throw new ArgumentNullException("a");
			}
			// Scaling is done row by row through the Vector2F scalar product, and the rows are
			// reassembled with CreateFromRows.
			Vector2F result0 = k * a.GetRow(0);
			Vector2F result1 = k * a.GetRow(1);
			return CreateFromRows(result0, result1);
		}
		public static Matrix4 Multiply (float k, Matrix4 a)
		{
			return k * a;
		}
		
		/// <summary>Returns the element of the matrix.</summary>
		public float GetElement(int row, int column)
		{
			// There is no bounds check here, so an index outside 0..1 surfaces as the array's
			// IndexOutOfRangeException.
			return this.m_matrix[row, column];
		}
		/// <summary>Returns a column vector of the matrix.</summary>
		public Vector2F GetColumn(int column)
		{
			return new Vector2F(m_matrix[0, column], m_matrix[1, column]);
		}
		/// <summary>Returns a row vector of the matrix.</summary>
		public Vector2F GetRow(int row)
		{
			return new Vector2F(m_matrix[row, 0], m_matrix[row, 1]);
		}
		/// <summary>Returns the array version of the matrix.</summary>
		public float[,] GetArray()
		{
			// Returns a fresh copy, so callers cannot alter this matrix through it.
			float[,] matrixA = new float[2, 2];
			for (int row = 0; row < 2; row++) {
				for (int col = 0; col < 2; col++) {
					matrixA[row, col] = m_matrix[row, col];
				}
			}
			return matrixA;
		}
		public static Matrix2F Transpose(Matrix2F valueA)
		{
			if (valueA == null) {
				throw new ArgumentNullException("valueA");
			}
			// Starts from the identity, but every cell is overwritten, so the starting values do
			// not matter.
			Matrix2F matrixB = new Matrix2F();
			for (int row = 0; row < 2; row++) {
				for (int col = 0; col < 2; col++) {
					matrixB.m_matrix[col, row] = valueA.m_matrix[row, col];
				}
			}
			return matrixB;
		}

		/// <summary>
		/// Only used on matrices built inside this class, which keeps instances unchanged once they
		/// are returned.
		/// </summary>
		private void SetRow(int row, Vector2F rowVector)
		{
			if (row < 0 || row >= 2) {
				throw new ArgumentOutOfRangeException("row");
			}
			m_matrix[row, 0] = rowVector.X;
			m_matrix[row, 1] = rowVector.Y;
		}
		private void SetColumn(int column, Vector2F columnVector)
		{
			if (column < 0 || column >= 2) {
				throw new ArgumentOutOfRangeException("column");
			}
			m_matrix[0, column] = columnVector.X;
			m_matrix[1, column] = columnVector.Y;
		}

		public static Matrix2F CreateFromColumns(Vector2F i, Vector2F j)
		{
			if (i == null) {
				throw new ArgumentNullException("i");
			}
			if (j == null) {
				throw new ArgumentNullException("j");
			}
			Matrix2F matrix = new Matrix2F();
			matrix.SetColumn(0, i);
			matrix.SetColumn(1, j);
			return matrix;
		}
		/// <summary>Create a 2x2 matrix from 2 vector2 specified by the specified rows.</summary>
		public static Matrix2F CreateFromRows(Vector2F i, Vector2F j)
		{
			Matrix2F matrix = new Matrix2F();
			matrix.SetRow(0, i);
			matrix.SetRow(1, j);
			return matrix;
		}

		public static Matrix2F CreateScale(float sx, float sy)
		{
			// The scale factors go on the diagonal, so CreateScale(2, 3) times (1, 1) gives (2,
			// 3).
			return CreateFromColumns(new Vector2F(sx, 0.0F), new Vector2F(0.0F, sy));
		}
		public static Matrix2F CreateScale(Vector2F scale)
		{
			if (scale == null) {
				throw new ArgumentNullException("scale");
			}
			return CreateScale(scale.X, scale.Y);
		}

		public static Matrix2F CreateRotate(float angle)
		{
			// The angle is in radians, as System.Math.Cos and Sin expect. With the vector on the
			// right of *, pi/2 sends (1,0) to about (0,1).
			float cosine = (float)System.Math.Cos(angle);
			float sine = (float)System.Math.Sin(angle);

			return CreateFromRows(new Vector2F(cosine, -sine),
			                      new Vector2F(sine, cosine));
		}
		public static Matrix2F CreateIdentity()
		{
			// Gives the same result as the public parameterless constructor.
			return CreateFromColumns(new Vector2F(1, 0),
			                         new Vector2F(0, 1));
		}
		public static Matrix2F CreateZero()
		{
			Matrix2F matrix = new Matrix2F(true);
			return matrix;
		}

		public override bool Equals(object obj)
		{
			// Only another Matrix2F can be equal. Elements are compared with exact float ==, so
			// values that differ by rounding, or any NaN element, make matrices unequal.
			if (obj == null || this.GetType() != obj.GetType()) {
				return false;
			}

			Matrix2F matrix = (Matrix2F)obj;
			bool equalCheck = true;
			for (int row = 0; row < 2; row++) {
				for (int col = 0; col < 2; col++) {
					equalCheck &= (m_matrix[row, col] == matrix.GetElement(row, col));
				}
			}
			return equalCheck;
		}
		public override int GetHashCode()
		{
			// XOR of the element hashes keeps equal matrices on equal hashes, but identical values
			// cancel. As a result, the identity and the zero matrix both hash to 0.
			int hashCode = 0;
			for (int row = 0; row < 2; row++) {
				for (int col = 0; col < 2; col++) {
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
		/// The format argument is ignored, and only the provider affects how each float is written.
		/// Elements are joined by single spaces with none after the last.
		/// </summary>
		public string ToString(string format, IFormatProvider formatProvider)
		{
			StringBuilder output = new StringBuilder();
			for (int row = 0; row < 2; row++) {
				for (int col = 0; col < 2; col++) {
					output.Append(m_matrix[row, col].ToString(formatProvider));
					if (!(row == 1 && col == 1)) {
						output.Append(" ");
					}
				}
			}
			return output.ToString();
		}
		public static Matrix2F Parse(string s)
		{
			return Parse(s, null);
		}
		public static Matrix2F Parse(string s, IFormatProvider formatProvider)
		{
			// A null string makes Regex.Split throw ArgumentNullException. Numbers need exactly
			// one whitespace separator, and tokens after the fourth are ignored. For example, "1 2
			// 3 4" gives rows (1,2) and (3,4), the same order ToString writes.
			string[] strArray = Regex.Split(s, "\\s");
			if (strArray.Length < 4) {
				throw new FormatException();
			}
			float[,] m = new float[2, 2];
			for (int row = 0; row < 2; row++) {
				for (int col = 0; col < 2; col++) {
					m[row, col] = float.Parse(strArray[row * 2 + col], formatProvider);
				}
			}
			return new Matrix2F(m);
		}
	}
}
