using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;

namespace Jalnetia.Math
{
	/// <summary>
	/// Transform class is used to encapsulate a transform applied
	/// to an object.
	/// Scaling, scale orientation, rotation and translation are applied
	/// in the order listed below. A typical set of transforms and their order of applicatoin
	/// is a follows:
	///  1) Scale
	///	2) ScaleOrientation rotation
	///	3) Rotation
	///	4) Translation
	/// </summary>
	[Serializable()]
	[TypeConverter(typeof(StandardMathConverter<Transform>))]
	[ImmutableObject(true)]
	public sealed class Transform : ISerializable, IDeserializationCallback, IFormattable
	{
		/// <summary>
		/// Denotes which fields were serialized by custom serializer.
		/// Note, mirror field is explicitly serialized so that de-serialized
		/// transform wont re-compute it.
		/// </summary>
		[Serializable()]
		[Flags()]
		private enum SerializedFields
		{
			/// <summary>
			/// Bit values are stored in serialized data under "F"; changing them breaks reading
			/// existing streams.
			/// </summary>
			Translation = 1,
			Rotation = 2,
			Scale = 4,
			ScaleOrientation = 8,
			Mirror = 16,
		}

		private static readonly Vector3 m_scale111 = new Vector3(1.0, 1.0, 1.0);

		private static readonly Transform m_zero = new Transform();

		/// <summary>
		/// Default constructor.
		/// Transfom will be the identiy transform.
		/// </summary>		
		public Transform()
		{
			m_translation = Vector3.Zero;
			m_rotation = Rotation.Zero;
			m_scale = m_scale111;
			m_scaleOrientation = Rotation.Zero;
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="transform">Transform to copy.</param>
		public Transform(Transform transform)
		{
			if (transform == null)
			{
				throw new ArgumentNullException("transform");
			}

			m_translation = transform.m_translation;
			m_rotation = transform.m_rotation;
			m_scale = transform.m_scale;
			m_scaleOrientation = transform.m_scaleOrientation;
			m_mirrored = transform.m_mirrored;
			return;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="translation">Translation to apply to object.</param>
		public Transform(Vector3 translation)
		{
			if (translation == null)
			{
				throw new ArgumentNullException("translation");
			}

			m_translation = translation;
			m_rotation = Rotation.Zero;
			m_scale = m_scale111;
			m_scaleOrientation = Rotation.Zero;
			return;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="translation">Translation to apply to object.</param>
		/// <param name="rot">Rotation to apply to object.</param>
		public Transform(Vector3 translation, Rotation rot)
		{
			if (translation == null)
			{
				throw new ArgumentNullException("translation");
			}
			if (rot == null)
			{
				throw new ArgumentNullException("rot");
			}

			m_translation = translation;
			m_rotation = rot;
			m_scale = m_scale111;
			m_scaleOrientation = Rotation.Zero;
			return;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="translation">Translation to apply to object.</param>
		/// <param name="rotation">Rotation to apply to object follwed by scaling.</param>
		/// <param name="scale">Scaling to apply to the object.</param>
		/// <param name="scaleOrientation">
		/// Rotation to apply to the object follwed by scaling and followed by rotation.
		/// </param>
		/// <param name="mirrored">true if transformed object is mirrored.</param>
		public Transform(Vector3 translation, Rotation rotation, Vector3 scale, Rotation scaleOrientation,
			bool mirrored)
		{
			if (translation == null)
			{
				throw new ArgumentNullException("translation");
			}
			if (rotation == null)
			{
				throw new ArgumentNullException("rotation");
			}
			if (scale == null)
			{
				throw new ArgumentNullException("scale");
			}
			if (scaleOrientation == null)
			{
				throw new ArgumentNullException("scaleOrientation");
			}

			m_translation = translation;
			m_rotation = rotation;
			m_scale = scale;
			m_scaleOrientation = scaleOrientation;
			m_mirrored = mirrored;
			return;
		}

		/// <summary>
		/// Constructor. De-serializer.
		/// </summary>		
		private Transform(SerializationInfo info, StreamingContext context)
		{
			// GetObjectData always writes "F". A clear flag means the field equaled its default
			// and was omitted, so each default below must match the default constructor.
			SerializedFields serializedFields = (SerializedFields)info.GetValue("F", typeof(SerializedFields));

			// If something is not present construct default value for it.
            if ((serializedFields & SerializedFields.Translation) != 0)
            {
                m_translation = (Vector3)info.GetValue("T", typeof(Vector3));
            }
            else
            {
                m_translation = Vector3.Zero;
            }

			if ((serializedFields & SerializedFields.Rotation) != 0)
            {
				m_rotation = (Rotation)info.GetValue("R", typeof(Rotation));
			}
			else
			{
				m_rotation = Rotation.Zero;
			}

			if ((serializedFields & SerializedFields.Scale) != 0)
			{
				m_scale = (Vector3)info.GetValue("S", typeof(Vector3));
			}
			else
			{
				m_scale = m_scale111;
			}

			if ((serializedFields & SerializedFields.ScaleOrientation) != 0)
			{
				m_scaleOrientation = (Rotation)info.GetValue("SR", typeof(Rotation));
			}
			else
			{
				m_scaleOrientation = Rotation.Zero;
			}

			if ((serializedFields & SerializedFields.Mirror) != 0)
			{
				m_mirrored = info.GetBoolean("M");
			}
			else
			{
				m_mirrored = false;
			}
			return;
		}

		/// <summary>
		/// Translation part of the transform.
		/// </summary>
		public Vector3 Translation
		{
			get
			{
				return m_translation;
			}
		}

		/// <summary>
		/// Rotation part of the transform.
		/// </summary>
		public Rotation Rotation
		{
			get
			{
				return m_rotation;
			}
		}

		/// <summary>
		/// Scaling part of the transform.
		/// </summary>
		public Vector3 Scale
		{
			get
			{
				return m_scale;
			}
		}

		/// <summary>
		/// Scale orientation part of the transform.
		/// </summary>
		public Rotation ScaleOrientation
		{
			get
			{
				return m_scaleOrientation;
			}
		}

		/// <summary>
		/// Whether or not the object being transformed is mirrored.
		/// </summary>
		public bool Mirrored
		{
			get
			{
				return m_mirrored;
			}
		}

		/// <summary>
		/// Convert transform to transformation matrix.
		/// </summary>
		/// <returns>transformation matrix</returns>
		public Matrix4 ToMatrix4()
		{
			// lock to prevent race condition
			lock (m_matrixLock)
			{
				// The cached matrix stays valid because no field changes after construction.
				if (m_matrix != null)
				{
					return m_matrix;
				}

				// Calculate translation matrix.
				Matrix4 translationMatrix = Matrix4.CreateTranslation(m_translation);

				// Mirroring negates all three axes and leaves w at 1, which flips the determinant
				// sign.
				Matrix4 mirrorMatrix = m_mirrored ? 
					Matrix4.CreateScale(-1, -1, -1, 1) : new Matrix4();

				// Calculate rotation matrix.
				Matrix3 mRotation = m_rotation.GetRotationMatrix();

				// Calculate scale orientation matrix.
				Matrix3 mScaleOrientation = m_scaleOrientation.GetRotationMatrix();

				// Calculate scaling matrix.
				Matrix3 mScale = Matrix3.CreateScale(m_scale.X, m_scale.Y, m_scale.Z);

				// Calculate ScaleOrientation-1
				Matrix3 scaleOrientationInverse = Matrix3.Transpose(mScaleOrientation);		

				// Combine into single matrix.
				Matrix4 final = translationMatrix * mirrorMatrix *
					new Matrix4(mRotation * mScaleOrientation * mScale * scaleOrientationInverse);

				// cache result.
				m_matrix = final;

				return final;
			}
		}
	
		/// <summary>
		/// Zero transform
		/// </summary>
		public static Transform Zero
		{
			get
			{
				return m_zero;
			}
		}

		/// <summary>
		/// Create transform from 4x4 transformation matrix.
		/// </summary>
		/// <param name="m">Transformation matrix to create transfrom.</param>
		/// <returns>Newly constructed Transform.</returns>
		public static Transform CreateFromMatrix(Matrix4 m)
		{
			if (m == null)
			{
				throw new ArgumentNullException("m");
			}

			AffineParts parts;
			MatrixDecompose.DecomposeAffine(ref m, out parts);
			
			// A negative determinant sign is what marks the decomposed transform as mirrored.
			Transform result = new Transform(parts.Translation, new Rotation(parts.Rotation),
				parts.Scale, new Rotation(parts.ScaleRotation), (parts.DeterminantSign >= 0.0 ? false : true));

			return result;
		}

		/// <summary>
		/// Checks for equality among Transform classes.
		/// </summary>
		/// <param name="obj">Object expected to be a Transform.</param>
		/// <returns>true if equal false otherwise.</returns>
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			Transform right = (Transform)obj;

			// Exact componentwise comparison of all five parts.
			return (m_translation.Equals(right.Translation) 
				&& m_rotation.Equals(right.Rotation)
				&& m_scale.Equals(right.Scale)
				&& m_scaleOrientation.Equals(right.ScaleOrientation)
				&& m_mirrored.Equals(right.Mirrored)
				);
		}

		/// <summary>
		/// Returns hash code.
		/// </summary>
		/// <returns>hash code</returns>
		public override int GetHashCode()
		{			
			return this.m_translation.GetHashCode() ^ this.m_rotation.GetHashCode()
				^ this.m_scale.GetHashCode() ^ this.m_scaleOrientation.GetHashCode()
				^ m_mirrored.GetHashCode();
		}

		/// <summary>
		/// Returns component transforms as string.
		/// </summary>
		/// <returns>transform as string</returns>
		public override string ToString()
		{
			return ToString(null, null);	
		}

		/// <summary>
		/// String representation of the transform.
		/// Every component can be formatted separatley using one of the character codes
		/// 't'		Returns translation.
		/// 'f'		Returns whether mirrored is true of false.
		/// 'r'		Returns rotation.
		/// 's'		Returns scale.
		/// 'u'		Returns scale orientation.
		/// 'G'		Returns transfrom in "translation rotation scale scaleOrientation flag" format.
		/// </summary>
		/// <param name="format">Specifies what should be returned.</param>
		/// <param name="fp">Specifies valid parameters for the Format method.</param>
		/// <returns>Transform data.</returns>
		public string ToString(string format, IFormatProvider fp)
		{
			if (format == null) format = "G";

			switch(format)
			{
				case "t":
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
					// Yields fifteen words in this layout: translation 0-2, rotation angle 3,
					// rotation axis 4-6, scale 7-9, scale orientation angle 10, its axis 11-13,
					// mirrored 14. Parse reads them by these positions.
					return string.Format(fp, "{0} {1} {2} {3} {4}", m_translation, m_rotation, m_scale, 
						m_scaleOrientation, m_mirrored);
				default:
					throw new FormatException(string.Format(fp, "Invalid format string: '{0}'.", format));
			}
		}

		/// <summary>
		/// Creates Transform class initialized from string.
		/// </summary>
		/// <param name="s">String that is expected to have format:
		/// 'translation rotation scale scaleOrientation mirrored'
		/// </param>
		/// <param name="fp">Specifies valid parameters for the Format method.</param>
		/// <returns>Transform.</returns>
		public static Transform Parse(string s, IFormatProvider fp)
		{
			if (s == null)
			{
				throw new ArgumentNullException("s");
			}

			// split data among whitespaces.
			string[] words = Regex.Split(s, @"\s");
			// Fewer than fifteen words fail and extra words are ignored. Splitting is on single
			// whitespace characters, so doubled spaces shift the positions.
			if (words.Length < 15)
			{
				throw new FormatException("Format error in Transform string " + s);
			}

			Vector3 translation = new Vector3(double.Parse(words[0],fp), double.Parse(words[1],fp), double.Parse(words[2],fp));
			Rotation rotation = new Rotation(new Vector3(double.Parse(words[4],fp), double.Parse(words[5],fp), double.Parse(words[6],fp)), double.Parse(words[3],fp));
			Vector3 scale = new Vector3(double.Parse(words[7],fp), double.Parse(words[8],fp), double.Parse(words[9],fp));
			Rotation scaleOrientation = new Rotation(new Vector3(double.Parse(words[11],fp), double.Parse(words[12],fp), double.Parse(words[13],fp)), double.Parse(words[10],fp));
			bool mirrored = Boolean.Parse(words[14]);
			return new Transform(translation, rotation, scale, scaleOrientation, mirrored);
		}

		/// <summary>
		/// Creates Transform class initialized from string.
		/// </summary>
		/// <param name="s">String that is expected to have format:
		/// 'translation rotation scale scaleOrientation mirrored'
		/// </param>
		/// <returns>Transform.</returns>
		public static Transform Parse(string s)
		{
			return Parse(s, null);			
		}

		/// <summary>
		/// Called by .NET serialization when deserialization of the object graph is
		/// completed. We have to re-create object that is used for thread synchronization becasue it
		/// was skipped by the serializer.
		/// </summary>
		/// <param name="sender">Not used.</param>
		public void OnDeserialization(Object sender) 
		{
			// Supplies a new lock object after deserialization. m_matrix is not serialized, so
			// ToMatrix4 rebuilds the cache on first use.
			m_matrixLock = new Object();
			return;
		}

		/// <summary>
		/// Called by custom serialization. Sets properties being serialized by reading
		/// serialization info.
		/// </summary>
		/// <param name="info">Instance of serialization info. Holds real object data.</param>
		/// <param name="context">Serialization context.</param>
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			int fieldsToSerialize = 0;

			// The reference test is a quick exit for the shared default; Equals catches separate
			// instances holding the same value. Default-valued fields are left out of the stream.
			if (m_translation != Vector3.Zero && !m_translation.Equals(Vector3.Zero))
			{
				info.AddValue("T", m_translation);
				fieldsToSerialize |= (int)SerializedFields.Translation;
			}
			if (m_rotation != Rotation.Zero && !m_rotation.Equals(Rotation.Zero))
			{
				info.AddValue("R", m_rotation);
				fieldsToSerialize |= (int)SerializedFields.Rotation;
			}
			if (m_scale != m_scale111 && !m_scale.Equals(m_scale111))
			{
				info.AddValue("S", m_scale);
				fieldsToSerialize |= (int)SerializedFields.Scale;
			}
			if (m_scaleOrientation != Rotation.Zero && !m_scaleOrientation.Equals(Rotation.Zero))
			{
				info.AddValue("SR", m_scaleOrientation);
				fieldsToSerialize |= (int)SerializedFields.ScaleOrientation;
			}
			if (m_mirrored)
			{
				info.AddValue("M", true);
				fieldsToSerialize |= (int)SerializedFields.Mirror;
			}

			// Written even when zero, because the deserializing constructor always reads it.
			info.AddValue("F", (SerializedFields)fieldsToSerialize);
			return;
		}

		private Vector3 m_translation;
		private Rotation m_rotation;
		private Vector3 m_scale;
		private Rotation m_scaleOrientation;
		private bool m_mirrored;
			
		// matrix representing transform. It is cached because there is chance
		// it will be needed several times during rendering.
		[NonSerialized()]
		private Matrix4 m_matrix;

		// lock used to protect mMatrix to prevent race condition.
		private Object m_matrixLock = new Object();
	}
}
