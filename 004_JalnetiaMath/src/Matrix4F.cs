using System;
using System.ComponentModel;
using System.Text;
using System.Text.RegularExpressions;

namespace Jalnetia.Math{
	/// <summary>
	/// A 4x4 matrix of single precision values, the float form of Matrix4.
	/// </summary>
	[TypeConverter(typeof(StandardMathConverter<Matrix4F>))]
	[ImmutableObject(true)]
	[Serializable]
	public sealed class Matrix4F : IFormattable
	{
		private float[,] m_matrix;

		private Matrix4F(float[,] matrix)
		{
			m_matrix = matrix;
		}

		/// <summary>
		/// The 3x3 matrix fills the upper-left block; row 3 and column 3 are those of the
		/// identity, so the result has no translation.
		/// </summary>
		public Matrix4F(Matrix3F m)
		{
			if (m == null) {
				throw new ArgumentNullException("m");
			}
			m_matrix = new float[4, 4];
			for (int row = 0; row < 3; row++) {
				for (int col = 0; col < 3; col++) {
					m_matrix[row, col] = m[row, col];
				}
			}
			m_matrix[3, 3] = 1.0F;
		}

		/// <summary>returns the n-th entry of this matrix.</summary>
		public float this[int row, int column]
		{
			get {
				return GetElement(row, column);
			}
		}

		public float GetElement(int row, int column)
		{
			if (row < 0 || row >= 4) {
				throw new ArgumentOutOfRangeException("row");
			}
			if (column < 0 || column >= 4) {
				throw new ArgumentOutOfRangeException("column");
			}
			return m_matrix[row, column];
		}

		/// <summary>
		/// Standard product of a and b, so b is applied first to a column vector.
		/// </summary>
		public static Matrix4F operator * (Matrix4F a, Matrix4F b)
		{
			if (a == null) {
				throw new ArgumentNullException("a");
			}
			if (b == null) {
				throw new ArgumentNullException("b");
			}
			float[,] matrix = new float[4, 4];
			for (int row = 0; row < 4; row++) {
				for (int col = 0; col < 4; col++) {
					for (int idx = 0; idx < 4; idx++) {
						matrix[row, col] += (a.m_matrix[row, idx] * b.m_matrix[idx, col]);
					}
				}
			}
			return new Matrix4F(matrix);
		}

		public static Matrix4F CreateFromColumns(Vector4F i, Vector4F j, Vector4F k, Vector4F l)
		{
			Vector4F[] columns = { i, j, k, l };
			float[,] matrix = new float[4, 4];
			for (int col = 0; col < 4; col++) {
				for (int row = 0; row < 4; row++) {
					matrix[row, col] = columns[col][row];
				}
			}
			return new Matrix4F(matrix);
		}

		public override bool Equals(object obj)
		{
			if (obj == null || this.GetType() != obj.GetType()) {
				return false;
			}
			Matrix4F matrix = (Matrix4F)obj;
			bool result = true;
			for (int row = 0; row < 4; row++) {
				for (int col = 0; col < 4; col++) {
					result &= (m_matrix[row, col] == matrix.m_matrix[row, col]);
				}
			}
			return result;
		}

		public override int GetHashCode()
		{
			int hashCode = 0;
			foreach (float value in m_matrix) {
				hashCode ^= value.GetHashCode();
			}
			return hashCode;
		}

		public override string ToString()
		{
			return ToString(null, null);
		}

		/// <summary>
		/// The format argument is ignored; the output is sixteen numbers, row-major and separated
		/// by spaces, in the layout Parse expects.
		/// </summary>
		public string ToString(string format, IFormatProvider formatProvider)
		{
			StringBuilder output = new StringBuilder();
			for (int row = 0; row < 4; row++) {
				for (int col = 0; col < 4; col++) {
					output.Append(m_matrix[row, col].ToString(formatProvider));
					if (!(row == 3 && col == 3)) {
						output.Append(" ");
					}
				}
			}
			return output.ToString();
		}

		public static Matrix4F Parse(string s)
		{
			return Parse(s, null);
		}

		public static Matrix4F Parse(string s, IFormatProvider formatProvider)
		{
			string[] splitString = Regex.Split(s, "\\s");
			if (splitString.Length < 16) {
				throw new FormatException();
			}
			float[,] m = new float[4, 4];
			for (int row = 0; row < 4; row++) {
				for (int col = 0; col < 4; col++) {
					m[row, col] = float.Parse(splitString[row * 4 + col], formatProvider);
				}
			}
			return new Matrix4F(m);
		}
	}
}
