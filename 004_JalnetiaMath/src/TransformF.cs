/*
 * Holds an immutable transform made of a translation, a rotation, a scale, the orientation that
 * scale acts along, and a mirrored flag. The constructors fill every field, substitute default
 * rotations and a unit scale where none is given, and reject null arguments. GetMatrix combines
 * the parts into one 4×4 matrix. Equals, GetHashCode, ToString and Parse work field by field, and
 * Parse reads the fifteen whitespace-separated tokens that make up a transform.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;


namespace Jalnetia.Math
{
    /// <summary>
    /// Defines a translation, rotation and scale, that goes
    /// from parent coordinate space to the local coordinate space, along
    /// with a bool to indicate a mirroring is present.
    /// 
    /// Expressed as a combined transformation from local to parent space:
    /// ( T * R * SR * S * -SR )
    /// </summary>
    /// 
    [Serializable, ImmutableObject(true)]
    [TypeConverter(typeof(StandardMathConverter<TransformF>))]
    public sealed class TransformF {
        //******************************************************************
        #region Member Field
        Vector3F m_translation;
        /// <summary>
        /// The rotation applied after scaling; GetMatrix puts its matrix leftmost among the 3×3
        /// factors.
        /// </summary>
        RotationF m_rotation;
        Vector3F m_scale;
        /// <summary>
        /// Orientation of the axes along which m_scale acts: GetMatrix rotates into this frame,
        /// scales, then rotates back with the transpose.
        /// </summary>
        RotationF m_scaleOrientation;
        /// <summary>
        /// Left at its default false by every constructor without a mirrored parameter except the
        /// copy constructor.
        /// </summary>
        bool m_mirrored;

        #endregion Member Field

        //******************************************************************
        #region Constructor and destructor

        public TransformF() {
            // Default state: zero translation, unit scale (1, 1, 1), default-constructed rotations
            // and no mirroring.
            m_translation = Vector3F.Zero;
            m_rotation = new RotationF();
            m_scale = new Vector3F(1.0f, 1.0f, 1.0f);
            m_scaleOrientation = new RotationF();
        }

        /// <summary>
        /// Construct this object from copy value.
        /// </summary>
        /// <param name="transform">The original transform</param>
        public TransformF(TransformF transform) {
            if (transform == null) {
                throw new ArgumentNullException("transform");
            }

            // The copy shares the other transform's Vector3F instances, which have no setters, so
            // neither object can alter them through the other.
            m_translation = transform.m_translation;
            m_rotation = transform.m_rotation;
            m_scale = transform.m_scale;
            m_scaleOrientation = transform.m_scaleOrientation;
            m_mirrored = transform.m_mirrored;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="translation">Translation vector</param>
        public TransformF(Vector3F translation) {
            if (translation == null) {
                throw new ArgumentNullException("translation");
            }
            m_translation = translation;

            // Rotation and scale orientation fall back to RotationF's default and the scale to (1,
            // 1, 1), as in the parameterless constructor.
            m_rotation = new RotationF();
            m_scale = new Vector3F(1.0f, 1.0f, 1.0f);
            m_scaleOrientation = new RotationF();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="translation">Translation vector</param>
        /// <param name="rot">Rotation</param>
        public TransformF(Vector3F translation, RotationF rot) {
            if (translation == null) {
                throw new ArgumentNullException("translation");
            }
            if (rot == null) {
                throw new ArgumentNullException("rot");
            }

            m_translation = translation;
            m_rotation = rot;
            m_scale = new Vector3F(1.0f, 1.0f, 1.0f);
            m_scaleOrientation = new RotationF();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="translation">Translation vector</param>
        /// <param name="rotation">Rotation</param>
        /// <param name="scale">Scale</param>
        /// <param name="scaleOrientation">Scale rotation</param>
        /// <param name="mirrored">Mirror</param>
        public TransformF(Vector3F translation, RotationF rotation, Vector3F scale,
            RotationF scaleOrientation, bool mirrored) {
            // Every reference argument is checked before any field is assigned, so a null anywhere
            // throws ArgumentNullException naming that argument.
            if (translation == null) {
                throw new ArgumentNullException("translation");
            }
            if (rotation == null) {
                throw new ArgumentNullException("rotation");
            }
            if (scale == null) {
                throw new ArgumentNullException("scale");
            }
            if (scaleOrientation == null) {
                throw new ArgumentNullException("scaleOrientation");
            }

            m_translation = translation;
            m_rotation = rotation;
            m_scale = scale;
            m_scaleOrientation = scaleOrientation;
            m_mirrored = mirrored;
        }
        #endregion Constructor and destructor

        //******************************************************************
        #region Public Methodss

        public Vector3F Translation {
            get {
                return m_translation;
            }
        }

        public RotationF Rotation {
            get {
                return m_rotation;
            }
        }

        public Vector3F Scale {
            get {
                return m_scale;
            }
        }

        public RotationF ScaleOrientation {
            get {
                return m_scaleOrientation;
            }
        }

        public bool Mirrored {
            get {
                return m_mirrored;
            }
        }

        public Matrix4F GetMatrix() {
            Matrix3F scaleOrientationMatrix = m_scaleOrientation.GetRotationMatrix();
            // The transpose stands in for the inverse of the scale-orientation matrix, as it does
            // for any rotation matrix.
            Matrix3F scaleOrientationMatrixTranspose = Matrix3F.Transpose(scaleOrientationMatrix);
            Matrix3F temp2 = Matrix3F.CreateScale(m_scale.X, m_scale.Y, m_scale.Z);
            Matrix3F rotationMatrix = m_rotation.GetRotationMatrix();

            // A translation matrix with Translation in the fourth column; with Translation (1, 2,
            // 3) that column is (1, 2, 3, 1), so a point (x, y, z, 1) gains (1, 2, 3).
            Matrix4F s = Matrix4F.CreateFromColumns(
                new Vector4F(1.0f, 0.0f, 0.0f, 0.0f),
                new Vector4F(0.0f, 1.0f, 0.0f, 0.0f),
                new Vector4F(0.0f, 0.0f, 1.0f, 0.0f),
                new Vector4F(m_translation, 1.0f)
                );

            // Reading right to left, a point is rotated by the transposed scale orientation,
            // scaled per axis, rotated back by the scale orientation and then rotated by
            // m_rotation.
            Matrix4F m = new Matrix4F(rotationMatrix * scaleOrientationMatrix *
                temp2 * scaleOrientationMatrixTranspose);

            // The translation factor sits on the left, so it is applied after rotation and scale
            // and is itself neither scaled nor rotated.
            Matrix4F result = s * m;

            return result;
        }

        #endregion Public Methodss

        //******************************************************************
        #region Public Static Methods

        /// <summary>
        /// Equals
        /// </summary>
        public override bool Equals(object obj) {
            // The exact-type test also guarantees the cast below yields a non-null TransformF.
            if ((obj == null) || (GetType() != obj.GetType())) {
                return false;
            }
            TransformF p = obj as TransformF;
            return this.m_translation.Equals(p.Translation)
                   && this.m_rotation.Equals(p.Rotation)
                   && this.m_scale.Equals(p.Scale)
                   && this.m_scaleOrientation.Equals(p.ScaleOrientation)
                   && this.m_mirrored.Equals(p.Mirrored);
        }

        /// <summary>
        /// H-code
        /// </summary>
        public override int GetHashCode() {
            // XOR of the same five fields Equals compares, so equal transforms produce equal
            // hashes.
            return this.m_translation.GetHashCode()
                ^ this.m_rotation.GetHashCode()
                ^ this.m_scale.GetHashCode()
                ^ this.m_scaleOrientation.GetHashCode()
                ^ this.m_mirrored.GetHashCode();

        }

        public override string ToString() {
            return ToString(null, null);
        }

        /// <summary>
        /// Format
        /// t: translation
        /// f: mirrored
        /// r: rotation
        /// s: scale
        /// u: scale orientation
        /// </summary>
        public string ToString(string format, IFormatProvider fp) {
            // A null format means the general 'G' layout, which the parameterless ToString relies
            // on.
            if (format == null) {
                format = "G";
            }

            switch (format)
                {
                case "t":
                    // Each single-letter format returns one part; only the provider is passed on,
                    // with a null format for that part.
                    return m_translation.ToString(null, fp);
                case "f":
                    return m_mirrored.ToString();
                case "r":
                    return m_rotation.ToString(null, fp);
                case "s":
                    return m_scale.ToString(null, fp);
                case "u":
                    return m_scaleOrientation.ToString(null, fp);
                case "G":
                    // Each part is written with its own formatting, separated by one space; the
                    // bool appears as True or False.
                    return string.Format(fp,
                        "{0} {1} {2} {3} {4}", m_translation,
                        m_rotation, m_scale, m_scaleOrientation, m_mirrored);
                default:
                    // Any other string throws, including the empty string or an uppercase letter
                    // other than G.
                    throw new FormatException(string.Format(fp,
                        "Invalid format string: '{0}'.", format));
            }
        }

        /// <summary>
        /// Parse a string.
        /// </summary>
        public static TransformF Parse(string s, IFormatProvider fp) {
            if (s == null) {
                throw new ArgumentNullException("s");
            }

            // The input is not trimmed and is split on each single whitespace character. A leading
            // space or a doubled space within the first fifteen tokens yields an empty token,
            // which float.Parse rejects.
            string[] ss = Regex.Split(s, @"\s");
            // Fifteen tokens are required; any beyond the fifteenth are ignored.
            if (ss.Length < 15) {
                throw new FormatException("Format error in Transform string " + s);
            }

            Vector3F t = new Vector3F(float.Parse(ss[0], fp), float.Parse(ss[1], fp), float.Parse(ss[2], fp));
            // For each rotation, the float passed second comes first in the text: token 3 precedes
            // the vector in tokens 4–6, and token 10 precedes tokens 11–13.
            RotationF rot = new RotationF(new Vector3F(float.Parse(ss[4], fp),
                float.Parse(ss[5], fp), float.Parse(ss[6], fp)), float.Parse(ss[3], fp));
            // Tokens 7–9 are the scale; token 14 is the mirrored flag.
            Vector3F scale = new Vector3F(float.Parse(ss[7], fp), float.Parse(ss[8], fp), float.Parse(ss[9], fp));
            RotationF scaleRot = new RotationF(new Vector3F(float.Parse(ss[11], fp),
                float.Parse(ss[12], fp), float.Parse(ss[13], fp)), float.Parse(ss[10], fp));
            // bool.Parse ignores the format provider and accepts True or False in any letter case.
            bool mirror = bool.Parse(ss[14]);

            return new TransformF(t, rot, scale, scaleRot, mirror);
        }

        /// <summary>
        /// Parse
        /// </summary>
        public static TransformF Parse(string s) {
            // A null provider makes float.Parse use the current culture.
            return Parse(s, null);
        }
        #endregion Public Static Methods

    } // TransformF end
}
