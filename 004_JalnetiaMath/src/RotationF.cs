using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Jalnetia.Math
{
    /// <summary>
    /// A rotation in 3D space described by an axis and an angle in radians about that axis; the
    /// float form of Rotation.
    /// </summary>
    [Serializable, ImmutableObject(true)]
    [TypeConverter(typeof(StandardMathConverter<RotationF>))]
    public sealed class RotationF : IFormattable {
        float m_angle;
        Vector3F m_axis;

        /// <summary>
        /// The identity rotation: axis (1,0,0), angle zero.
        /// </summary>
        public RotationF() {
            m_axis = new Vector3F(1.0f, 0.0f, 0.0f);
        }

        /// <summary>
        /// The axis is stored normalized.
        /// </summary>
        public RotationF(Vector3F axis, float angle) {
            if (axis == null) {
                throw new ArgumentNullException("axis");
            }
            m_axis = axis.Normalize();
            m_angle = angle;
        }

        /// <summary>
        /// The rotation matrix, computed as Rotation computes it and rounded to float.
        /// </summary>
        public Matrix3F GetRotationMatrix() {
            Matrix3 m = new Rotation(new Vector3(m_axis.X, m_axis.Y, m_axis.Z), m_angle).GetRotationMatrix();
            float[,] matrix = new float[3, 3];
            for (int row = 0; row < 3; row++) {
                for (int col = 0; col < 3; col++) {
                    matrix[row, col] = (float)m[row, col];
                }
            }
            return new Matrix3F(matrix);
        }

        public override bool Equals(object obj) {
            if ((obj == null) || (GetType() != obj.GetType())) {
                return false;
            }
            RotationF r = (RotationF)obj;
            return m_angle.Equals(r.m_angle) && m_axis.Equals(r.m_axis);
        }

        public override int GetHashCode() {
            return m_angle.GetHashCode() ^ m_axis.GetHashCode();
        }

        public override string ToString() {
            return ToString(null, null);
        }

        /// <summary>
        /// Format "G" (or null): "angle axis", the layout Parse reads.
        /// </summary>
        public string ToString(string format, IFormatProvider fp) {
            if (format != null && format != "G") {
                throw new FormatException(string.Format(
                    "Invalid format string: '{0}'.", format));
            }
            return string.Format(fp, "{0} {1}", m_angle, m_axis);
        }

        /// <summary>
        /// Parse a string in the form 'angle axis': exactly four words separated by single spaces.
        /// </summary>
        public static RotationF Parse(string s, IFormatProvider fp) {
            if (s == null) {
                throw new ArgumentNullException("s");
            }
            string[] words = Regex.Split(s.Trim(), " ");
            if (words.Length != 4) {
                throw new FormatException("Format error in RotationF string " + s);
            }
            Vector3F axis = new Vector3F(float.Parse(words[1], fp),
                float.Parse(words[2], fp), float.Parse(words[3], fp));
            return new RotationF(axis, float.Parse(words[0], fp));
        }

        public static RotationF Parse(string s) {
            return Parse(s, null);
        }
    }
}
