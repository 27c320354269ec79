using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalnetia.Core.Visuals;
using Jalnetia.Graphics;
using Jalnetia.Math;

namespace Jalnetia.Core.Visuals
{
	/// <summary>
	/// Uniform value that associates with a vertex shader and/or fragment shader.
	/// </summary>
	[Serializable]
	public class Uniform : IFormattable
	{
		/// <summary>
		/// Guards the one-time construction of TypeToGLSLTypeMap.
		/// </summary>
		private static object staticLocker = new object();



		/// <summary>
		/// Indication if the uniform is the array of the uniform value.
		/// </summary>
		private bool m_isArray;
	
		/// <summary>
		/// The array length of the uniform value.
		/// </summary>
		private int m_size;

		/// <summary>
		/// The uniform name.
		/// </summary>
		private string m_name;
		
		/// <summary>
		/// The GLSL type of the uniform value.
		/// </summary>
		private GLSLType m_type; 
		
		/// <summary>
		/// The uniform value.
		/// </summary>
		private object m_value;

		/// <summary>
		/// Built lazily by MapGLSLTypeFromType. It stays null until the first call.
		/// </summary>
		private static Dictionary <Type, GLSLType> TypeToGLSLTypeMap;
		
		/// <summary>
		/// The array length of the uniform value.
		/// </summary>
		public int ArrayLength { get { return m_size; }}

		/// <summary>
		/// Whether the array flag is on.
		/// </summary>
		public bool IsArray { get { return m_isArray; } }

		/// <summary>
		/// Constructor by Name and GLSLType.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="type">GLSLType</param>
		/// 
		public Uniform(string name, GLSLType type)
		{
			// m_size stays 0 for every non-array uniform. ToString and the type check use that to
			// tell single values from arrays.
			m_name = name;
			m_type = type;
			m_isArray = false;
			m_size = 0;
			SetDefaultValue();
		}

		/// <summary>
		/// The value is stored as given. Its CLR type should be one of those listed in
		/// CheckValueTypeInvariant for the chosen GLSLType.
		/// </summary>
		public Uniform(string name, GLSLType type, object value)
		{
			m_name = name;
			m_type = type;
			m_isArray = false;
			m_size = 0;
			m_value = value;
			CheckValueTypeInvariant();
		}

		/// <summary>
		/// Constructor of the array uniform of the IList float.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="values"> IList of float</param>
		public Uniform(string name, IList<float> values)
		{
			m_name = name;
			m_type = GLSLType.Float;
			m_size = values.Count;
			m_isArray = true;
			// The list is copied into a new array, so later changes to the caller's list do not
			// reach the uniform. An empty list gives a zero-length array that is still flagged as
			// an array.
			var v = new float[m_size];
			values.CopyTo(v, 0);
			m_value = v;
		}

		/// <summary>
		/// Constructor of the array uniform of the IList Vector2 .
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="values"> IList of Vector2</param>
		public Uniform(string name, IList<Vector2> values)
		{
			m_name = name;
			m_type = GLSLType.Vec2;
			m_size = values.Count;
			m_isArray = true;
			var v = new Vector2[m_size];
			values.CopyTo(v, 0);
			m_value = v;
		}


		/// <summary>
		/// Constructor of the array uniform of the IList Vector2F.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="values"> IList of Vector2F</param>
		public Uniform(string name, IList<Vector2F> values)
		{
			m_name = name;
			m_type = GLSLType.Vec2;
			m_size = values.Count;
			m_isArray = true;
			var v = new Vector2F[m_size];
			values.CopyTo(v, 0);
			m_value = v;
		}


		/// <summary>
		/// Constructor of the array uniform of the IList Vector3.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="values"> IList of Vector3</param>
		public Uniform(string name, IList<Vector3> values)
		{
			m_name = name;
			m_type = GLSLType.Vec3;
			m_size = values.Count;
			m_isArray = true;
			var v = new Vector3[m_size];
			values.CopyTo(v, 0);
			m_value = v;
		}


		/// <summary>
		/// Constructor of the array uniform of the IList Vector3F.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="values"> IList of Vector3F</param>
		public Uniform(string name, IList<Vector3F> values)
		{
			m_name = name;
			m_type = GLSLType.Vec3;
			m_size = values.Count;
			m_isArray = true;
			var v = new Vector3F[m_size];
			values.CopyTo(v, 0);
			m_value = v;
		}


		/// <summary>
		/// Constructor of the array uniform of the IList ColorRGB.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="values"> IList of ColorRGB</param>
		public Uniform(string name, IList<ColorRGB> values)
		{
			m_name = name;
			m_type = GLSLType.Vec3;
			m_size = values.Count;
			m_isArray = true;
			var v = new ColorRGB[m_size];
			values.CopyTo(v, 0);
			m_value = v;
		}


		/// <summary>
		/// Constructor of the array uniform of the IList Vector4.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="values"> IList of Vector4</param>
		public Uniform(string name, IList<Vector4> values)
		{
			m_name = name;
			m_type = GLSLType.Vec4;
			m_size = values.Count;
			m_isArray = true;
			var v = new Vector4[m_size];
			values.CopyTo(v, 0);
			m_value = v;
		}


		/// <summary>
		/// Constructor of the array uniform of the IList Vector4F.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="values"> IList of Vector4F</param>
		public Uniform(string name, IList<Vector4F> values)
		{
			m_name = name;
			m_type = GLSLType.Vec4;
			m_size = values.Count;
			m_isArray = true;
			var v = new Vector4F[m_size];
			values.CopyTo(v, 0);
			m_value = v;
		}


		/// <summary>
		/// Constructor of the array uniform of the IList ColorRGBA.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="values"> IList of ColorRGBA</param>
		public Uniform(string name, IList<ColorRGBA> values)
		{
			m_name = name;
			m_type = GLSLType.Vec4;
			m_size = values.Count;
			m_isArray = true;
			var v = new ColorRGBA[m_size];
			values.CopyTo(v, 0);
			m_value = v;
		}


		/// <summary>
		/// Constructor of the array uniform of the IList Int32.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="values"> IList of Int32</param>
		public Uniform(string name, IList<int> values)
		{
			m_name = name;
			m_type = GLSLType.Int;
			m_size = values.Count;
			m_isArray = true;
			var v = new int[m_size];
			values.CopyTo(v, 0);
			m_value = v;
		}


		/// <summary>
		/// Constructor of the array uniform of the IList Vector2Int32.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="values"> IList of Vector2Int32</param>
		public Uniform(string name, IList<Vector2Int32> values)
		{
			m_name = name;
			m_type = GLSLType.Ivec2;
			m_size = values.Count;
			m_isArray = true;
			var v = new Vector2Int32[m_size];
			values.CopyTo(v, 0);
			m_value = v;
		}


		/// <summary>
		/// Constructor of the array uniform of the IList Vector3Int32.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="values"> IList of Vector3Int32</param>
		public Uniform(string name, IList<Vector3Int32> values)
		{
			m_name = name;
			m_type = GLSLType.Ivec3;
			m_size = values.Count;
			m_isArray = true;
			var v = new Vector3Int32[m_size];
			values.CopyTo(v, 0);
			m_value = v;
		}


		/// <summary>
		/// Constructor of the array uniform of the IList Vector4Int32.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="values"> IList of Vector4Int32</param>
		public Uniform(string name, IList<Vector4Int32> values)
		{
			m_name = name;
			m_type = GLSLType.Ivec4;
			m_size = values.Count;
			m_isArray = true;
			var v = new Vector4Int32[m_size];
			values.CopyTo(v, 0);
			m_value = v;
		}


		/// <summary>
		/// Constructor of the array uniform of the IList Boolean.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="values"> IList of Boolean</param>
		public Uniform(string name, IList<bool> values)
		{
			m_name = name;
			m_type = GLSLType.Bool;
			m_size = values.Count;
			m_isArray = true;
			var v = new bool[m_size];
			values.CopyTo(v, 0);
			m_value = v;
		}


		/// <summary>
		/// Constructor of the array uniform of the IList Vector2Bool.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="values"> IList of Vector2Bool</param>
		public Uniform(string name, IList<Vector2Bool> values)
		{
			m_name = name;
			m_type = GLSLType.Bvec2;
			m_size = values.Count;
			m_isArray = true;
			var v = new Vector2Bool[m_size];
			values.CopyTo(v, 0);
			m_value = v;
		}


		/// <summary>
		/// Constructor of the array uniform of the IList Vector3Bool.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="values"> IList of Vector3Bool</param>
		public Uniform(string name, IList<Vector3Bool> values)
		{
			m_name = name;
			m_type = GLSLType.Bvec3;
			m_size = values.Count;
			m_isArray = true;
			var v = new Vector3Bool[m_size];
			values.CopyTo(v, 0);
			m_value = v;
		}


		/// <summary>
		/// Constructor of the array uniform of the IList Vector4Bool.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="values"> IList of Vector4Bool</param>
		public Uniform(string name, IList<Vector4Bool> values)
		{
			m_name = name;
			m_type = GLSLType.Bvec4;
			m_size = values.Count;
			m_isArray = true;
			var v = new Vector4Bool[m_size];
			values.CopyTo(v, 0);
			m_value = v;
		}


		/// <summary>
		/// Constructor of the array uniform of the IList Matrix2.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="values"> IList of Matrix2</param>
		public Uniform(string name, IList<Matrix2> values)
		{
			m_name = name;
			m_type = GLSLType.Mat2;
			m_size = values.Count;
			m_isArray = true;
			var v = new Matrix2[m_size];
			values.CopyTo(v, 0);
			m_value = v;
		}


		/// <summary>
		/// Constructor of the array uniform of the IList Matrix2F.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="values"> IList of Matrix2F</param>
		public Uniform(string name, IList<Matrix2F> values)
		{
			m_name = name;
			m_type = GLSLType.Mat2;
			m_size = values.Count;
			m_isArray = true;
			var v = new Matrix2F[m_size];
			values.CopyTo(v, 0);
			m_value = v;
		}


		/// <summary>
		/// Constructor of the array uniform of the IList Matrix3.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="values"> IList of Matrix3</param>
		public Uniform(string name, IList<Matrix3> values)
		{
			m_name = name;
			m_type = GLSLType.Mat3;
			m_size = values.Count;
			m_isArray = true;
			var v = new Matrix3[m_size];
			values.CopyTo(v, 0);
			m_value = v;
		}


		/// <summary>
		/// Constructor of the array uniform of the IList Matrix3F.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="values"> IList of Matrix3F</param>
		public Uniform(string name, IList<Matrix3F> values)
		{
			m_name = name;
			m_type = GLSLType.Mat3;
			m_size = values.Count;
			m_isArray = true;
			var v = new Matrix3F[m_size];
			values.CopyTo(v, 0);
			m_value = v;
		}


		/// <summary>
		/// Constructor of the array uniform of the IList Matrix4.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="values"> IList of Matrix4</param>
		public Uniform(string name, IList<Matrix4> values)
		{
			m_name = name;
			m_type = GLSLType.Mat4;
			m_size = values.Count;
			m_isArray = true;
			var v = new Matrix4[m_size];
			values.CopyTo(v, 0);
			m_value =v;
		}


		/// <summary>
		/// Constructor of the array uniform of the IList Matrix4F.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="values"> IList of Matrix4F</param>
		public Uniform(string name, IList<Matrix4F> values)
		{
			m_name = name;
			m_type = GLSLType.Mat4;
			m_size = values.Count;
			m_isArray = true;
			var v = new Matrix4F[m_size];
			values.CopyTo(v, 0);
			m_value = v;
		}


		/// <summary>
		/// Constructor of the array uniform of the array object.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="type">GLSLType</param>
		/// <param name="arrayvalue">Array object</param>
		public Uniform(string name, GLSLType type, object[] arrayvalue)
		{
			// The array is checked before any field is set, so a null argument leaves no partly
			// built uniform.
			if (arrayvalue == null)
			{
				throw new ArgumentNullException("arrayvalue");
			}

			m_name = name;
			m_type = type;
			// m_size records the element count even for Void, where the stored value becomes null.
			m_size = arrayvalue.Length;
			m_isArray = true;
			switch (type) 
			{
				case GLSLType.Float:
					var v0 = new float[arrayvalue.Length];
					for (int i = 0; i < arrayvalue.Length; i++)
					{
						// Unboxing casts: an element of any other boxed type, or null, throws
						// InvalidCastException or NullReferenceException. An int boxed as object
						// does not unbox to float.
						v0[i] = (float) arrayvalue[i];
					}
					m_value = v0;
					break;
				
				case GLSLType.Vec2:
					var v1 = new Vector2[arrayvalue.Length];
					for (int i = 0; i < arrayvalue.Length; i++)
					{
						// Vector2 elements are stored as given, and Vector2F elements are widened
						// to a new Vector2. The result is always a Vector2 array whatever the mix
						// of inputs.
						if (arrayvalue[i] is Vector2)
						{
							v1[i] = (arrayvalue[i] as Vector2);
						}
						else if (arrayvalue[i] is Vector2F)
						{
							var v = arrayvalue[i] as Vector2F;
							v1[i] = new Vector2(v.X, v.Y);
						}
						else
						{
							throw new ArgumentException("Unsupported Vec2 value type (Only Vector2 or Vector2F is supported).", "arrayvalue");
						}
					}
					m_value = v1;
					break;

				case GLSLType.Vec3:
					var v2 = new Vector3[arrayvalue.Length];
					for (int i = 0; i < arrayvalue.Length; i++)
					{
						if (arrayvalue[i] is Vector3)
						{
							v2[i] = (arrayvalue[i] as Vector3);
						}
						else if (arrayvalue[i] is Vector3F)
						{
							var v = arrayvalue[i] as Vector3F;
							v2[i] = new Vector3(v.X, v.Y, v.Z);
						}
						else if (arrayvalue[i] is ColorRGB)
						{
							// ColorRGB Red, Green and Blue become the X, Y and Z components.
							var v = arrayvalue[i] as ColorRGB;
							v2[i] = new Vector3(v.Red, v.Green, v.Blue);
						}
						else
						{
							throw new ArgumentException("Unsupported Vec3 value type (Only Vector3, Vector3F or ColorRGB is supported).", "arrayvalue");
						}
					}
					m_value = v2;
					break;


				case GLSLType.Vec4:
					var v3 = new Vector4[arrayvalue.Length];
					for (int i = 0; i < arrayvalue.Length; i++)
					{
						if (arrayvalue[i] is Vector4)
						{
							v3[i] = (arrayvalue[i] as Vector4);
						}
						else if (arrayvalue[i] is Vector4F)
						{
							var v = arrayvalue[i] as Vector4F;
							v3[i] = new Vector4(v.X, v.Y, v.Z, v.W);
						}
						else if (arrayvalue[i] is ColorRGBA)
						{
							var v = arrayvalue[i] as ColorRGBA;
							// ColorRGBA Red, Green, Blue and Alpha become the X, Y, Z and W
							// components, in that order.
							v3[i] = new Vector4(v.Red, v.Green, v.Blue, v.Alpha);
						}
						else
						{
							throw new ArgumentException("Unsupported Vec4 value type (Only Vector4, Vector4F or ColorRGBA is supported).", "arrayvalue");
						}
					}
					m_value = v3;
					break;


				case GLSLType.Int:
					var v4 = new int[arrayvalue.Length];
					for (int i = 0; i < arrayvalue.Length; i++)
					{
						v4[i] = (int) arrayvalue[i];
					}
					m_value = v4;
					break;

				case GLSLType.Ivec2:
					var v5 = new Vector2Int32[arrayvalue.Length];
					for (int i = 0; i < arrayvalue.Length; i++)
					{
						v5[i] = (Vector2Int32) arrayvalue[i];
					}
					m_value = v5;
					break;

				case GLSLType.Ivec3:
					var v6 = new Vector3Int32[arrayvalue.Length];
					for (int i = 0; i < arrayvalue.Length; i++)
					{
						v6[i] = (Vector3Int32) arrayvalue[i];
					}
					m_value = v6;
					break;

				case GLSLType.Ivec4:
					var v7 = new Vector4Int32[arrayvalue.Length];
					for (int i = 0; i < arrayvalue.Length; i++)
					{
						v7[i] = (Vector4Int32) arrayvalue[i];
					}
					m_value = v7;
					break;

				case GLSLType.Bool:
					var v8 = new bool[arrayvalue.Length];
					for (int i = 0; i < arrayvalue.Length; i++)
					{
						v8[i] = (bool) arrayvalue[i];
					}
					m_value = v8;
					break;
				case GLSLType.Bvec2:
					var v9 = new Vector2Bool[arrayvalue.Length];
					for (int i = 0; i < arrayvalue.Length; i++)
					{
						v9[i] = (Vector2Bool) arrayvalue[i];
					}
					m_value = v9;
					break;
				
				case GLSLType.Bvec3:
					var v10 = new Vector3Bool[arrayvalue.Length];
					for (int i = 0; i < arrayvalue.Length; i++)
					{
						v10[i] = (Vector3Bool) arrayvalue[i];
					}
					m_value = v10;
					break;
				
				case GLSLType.Bvec4:
					var v11 = new Vector4Bool[arrayvalue.Length];
					for (int i = 0; i < arrayvalue.Length; i++)
					{
						v11[i] = (Vector4Bool) arrayvalue[i];
					}
					m_value = v11;
					break;

				case GLSLType.Mat2:
					var v12 = new Matrix2[arrayvalue.Length];
					for (int i = 0; i < arrayvalue.Length; i++)
					{
						if (arrayvalue[i] is Matrix2)
						{
							v12[i] = (arrayvalue[i] as Matrix2);
						}
						else if (arrayvalue[i] is Matrix2F)
						{
							var v = arrayvalue[i] as Matrix2F;
							// The single-precision matrix is copied element by element into a
							// double array of the same shape, keeping each [row, column] position,
							// before building Matrix2.
							double[,] newmatrix = new double[2,2];
							for (int k = 0; k < 2; k++)
							{
								for (int t = 0; t < 2; t++)
								{
									newmatrix[t,k] = v[t,k];
								}
							}
							v12[i] = new Matrix2(newmatrix);
						}
						else
						{
							throw new ArgumentException("Unsupported Mat22 value type (Only Matrix2 or Matrix2F is supported).", "arrayvalue");
						}
					}
					m_value = v12;
					break;

				case GLSLType.Mat3:
					var v13 = new Matrix3[arrayvalue.Length];
					for (int i = 0; i < arrayvalue.Length; i++)
					{
						if (arrayvalue[i] is Matrix3)
						{
							v13[i] = (arrayvalue[i] as Matrix3);
						}
						else if (arrayvalue[i] is Matrix3F)
						{
							var v = arrayvalue[i] as Matrix3F;
							double[,] newmatrix = new double[3,3];
							for (int k = 0; k < 3; k++)
							{
								for (int t = 0; t < 3; t++)
								{
									newmatrix[t,k] = v[t,k];
								}
							}
							v13[i] = new Matrix3(newmatrix);
						}
						else
						{
							throw new ArgumentException("Unsupported Mat3 value type (Only Matrix3 or Matrix3F is supported).", "arrayvalue");
						}
					}
					m_value = v13;
					break;

				case GLSLType.Mat4:
					var v14 = new Matrix4[arrayvalue.Length];
					for (int i = 0; i < arrayvalue.Length; i++)
					{
						if (arrayvalue[i] is Matrix4)
						{
							v14[i] = (arrayvalue[i] as Matrix4);
						}
						else if (arrayvalue[i] is Matrix4F)
						{
							var v = arrayvalue[i] as Matrix4F;
							double[,] newmatrix = new double[4,4];
							for (int k = 0; k < 4; k++)
							{
								for (int t = 0; t < 4; t++)
								{
									newmatrix[t,k] = v[t,k];
								}
							}
							v14[i] = new Matrix4(newmatrix);
						}
						else
						{
							throw new ArgumentException("Unsupported Mat4 value type (Only Matrix4 or Matrix4F is supported).", "arrayvalue");
						}
					}
					m_value = v14;
					break;
				
				case GLSLType.Void:
					m_value = null;
					break;
				
				case GLSLType.Sampler1D:
				case GLSLType.Sampler2D:
				case GLSLType.Sampler3D:
				case GLSLType.SamplerCube:
				case GLSLType.Sampler1DShadow:
				case GLSLType.Sampler2DShadow:
					// All sampler kinds share one storage form, an array of Reference.
					// Non-Reference elements throw on the cast.
					var value = new Reference[arrayvalue.Length];
					for (int i = 0; i < arrayvalue.Length; i++)
					{
						value[i] = (Reference) arrayvalue[i];
					}
					m_value = value;
					break;

				default:
				{
					// GLSL types with no array conversion, such as other enum members, are
					// rejected rather than stored unconverted.
					throw new NotImplementedException();
				}
			}
		}

		/// <summary>
		/// Set the default value of uniform value.
		/// </summary>
		private void SetDefaultValue() 
		{
		}

		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		public Uniform(string name, int value)
		{
			m_name = name;
			m_type = GLSLType.Int;
			m_value = value;
			m_size= 0;
			m_isArray = false;
		}

		
		public Uniform(string name, Vector2Int32 value)
		{
			m_name = name;
			m_type = GLSLType.Ivec2;
			m_value = value;
			m_size= 0;
			m_isArray = false;
		}


		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="i0;i1">int values</param>
		public Uniform(string name, int i0, int i1)
		{
			m_name = name;
			m_type = GLSLType.Ivec2;
			// The components are stored as an int array rather than a Vector2Int32, matching what
			// the int[] constructor stores for length 2.
			m_value = new int[2]{i0, i1};
			m_size= 0;
			m_isArray = false;
		}

		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		public Uniform(string name, Vector3Int32 value)
		{
			m_name = name;
			m_type = GLSLType.Ivec3;
			m_value = value;
			m_size= 0;
			m_isArray = false;
		}


		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="i0;i1;i2">int values</param>
		public Uniform(string name, int i0, int i1, int i2)
		{
			m_name = name;
			m_type = GLSLType.Ivec3;
			m_value = new int[3] {i0, i1, i2};
			m_size= 0;
			m_isArray = false;
		}

		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		public Uniform(string name, Vector4Int32 value)
		{
			m_name = name;
			m_type = GLSLType.Ivec4;
			m_value = value;
			m_size= 0;
			m_isArray = false;
		}

		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="i0;i1;i2;i3">int values</param>
		public Uniform(string name, int i0, int i1, int i2, int i3)
		{
			m_name = name;
			m_type = GLSLType.Ivec4;
			m_value = new int[4] {i0, i1, i2, i3};
			m_size= 0;
			m_isArray = false;
		}


		/// <summary>
		/// An int array of length 1 collapses to a scalar Int. Lengths 2 to 4 are kept as the array
		/// and typed Ivec2 to Ivec4. For example, {1, 2} gives Ivec2. m_size stays 0, so these
		/// count as single values, not uniform arrays.
		/// </summary>
		public Uniform(string name, int[] value)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			m_name = name;
			m_value = value;
			m_size= 0;
			m_isArray = false;
			
			if (value.Length == 1)
			{
				m_type = GLSLType.Int;
				m_value = value[0];
				return;
			}
			if (value.Length == 2)
			{
				m_type = GLSLType.Ivec2;
				return;
			}
			if (value.Length == 3)
			{
				m_type = GLSLType.Ivec3;
				return;
			}
			if (value.Length == 4)
			{
				m_type = GLSLType.Ivec4;
				return;
			}

			// Empty arrays and arrays longer than 4 reach this point.
			throw new System.ArgumentException("Unsupported array size", "value");
		}

		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="value">float/double value<param>
		public Uniform(string name, float value)
		{
			m_name = name;
			m_type = GLSLType.Float;
			m_value = value;
			m_size= 0;
			m_isArray = false;
		}

		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="value">float/double value<param>
		public Uniform(string name, double value)
		{
			m_name = name;
			m_type = GLSLType.Float;
			// The double is narrowed to float, so precision beyond single is dropped. For example,
			// 0.1 is stored as the nearest float.
			m_value = (float) value;
			m_size= 0;
			m_isArray = false;
		}

		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="value">Vector2/Vector2F value<param>
		public Uniform(string name, Vector2 value)
		{
			m_name = name;
			m_type = GLSLType.Vec2;
			m_value = value;
			m_size= 0;
			m_isArray = false;
		}

		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="value">Vector3/Vector3F value<param>
		public Uniform(string name, Vector3 value)
		{
			m_name = name;
			m_type = GLSLType.Vec3;
			m_value = value;
			m_size= 0;
			m_isArray = false;
		}

		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="value">Vector2/Vector2F value<param>
		public Uniform(string name, Vector2F value)
		{
			m_name = name;
			m_type = GLSLType.Vec2;
			m_value = value;
			m_size= 0;
			m_isArray = false;
		}

		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="value">Vector3/Vector3F value<param>
		public Uniform(string name, Vector3F value)
		{
			m_name = name;
			m_type = GLSLType.Vec3;
			m_value = value;
			m_size= 0;
			m_isArray = false;
		}

		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="value">Vector3/Vector3F value<param>
		public Uniform(string name, ColorRGB value)
		{
			m_name = name;
			m_type = GLSLType.Vec3;
			m_value = value;
			m_size= 0;
			m_isArray = false;
		}

		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="value">Vector4\Vector4F value<param>
		public Uniform(string name, Vector4 value)
		{
			m_name = name;
			m_type = GLSLType.Vec4;
			m_value = value;
			m_size= 0;
			m_isArray = false;
		}

		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="value">Vector4\Vector4F value<param>
		public Uniform(string name, ColorRGBA value)
		{
			m_name = name;
			m_type = GLSLType.Vec4;
			m_value = value;
			m_size= 0;
			m_isArray = false;
		}

		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="value">bool value<param>
		public Uniform(string name, bool value)
		{
			m_name = name;
			m_type = GLSLType.Bool;
			m_value = value;
			m_size= 0;
			m_isArray = false;
		}

		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="value">Vector2Bool value<param>
		public Uniform(string name, Vector2Bool value)
		{
			m_name = name;
			m_type = GLSLType.Bvec2;
			m_value = value;
			m_size= 0;
			m_isArray = false;
		}


		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="b0;b1">bool values<param>
		public Uniform(string name, bool b0, bool b1)
		{
			m_name = name;
			m_type = GLSLType.Bvec2;
			// Stored as a bool array, the same form the bool[] constructor keeps for lengths 2 to
			// 4.
			m_value = new bool[2] {b0, b1};
			m_size= 0;
			m_isArray = false;
		}

	
		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="value">Vector3Bool value<param>
		public Uniform(string name, Vector3Bool value)
		{
			m_name = name;
			m_type = GLSLType.Bvec3;
			m_value = value;
			m_size= 0;
			m_isArray = false;
		}
		
		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="b0;b1;b2">bool values<param>
		public Uniform(string name, bool b0, bool b1, bool b2)
		{
			m_name = name;
			m_type = GLSLType.Bvec3;
			m_value = new bool[3] {b0, b1, b2};
			m_size= 0;
			m_isArray = false;
		}

		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="value">Vector4Bool value<param>
		public Uniform(string name, Vector4Bool value)
		{
			m_name = name;
			m_type = GLSLType.Bvec4;
			m_value = value;
			m_size= 0;
			m_isArray = false;
		}
		
		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="b0;b1;b2;b3">bool values<param>
		public Uniform(string name, bool b0, bool b1, bool b2, bool b3)
		{
			m_name = name;
			m_type = GLSLType.Bvec4;
			m_value = new bool[4] {b0, b1, b2, b3};
			m_size= 0;
			m_isArray = false;
		}

		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="value">value<param>
		public Uniform(string name, bool[] value)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			m_name = name;
			m_value = value;
			m_size= 0;
			m_isArray = false;
			
			// Same rule as the int array constructor: length 1 becomes a scalar Bool, and lengths
			// 2 to 4 become Bvec2 to Bvec4.
			if (value.Length == 1)
			{
				m_type = GLSLType.Bool;
				m_value = (object)value[0];
				return;
			}
			if (value.Length == 2)
			{
				m_type = GLSLType.Bvec2;
				return;
			}
			if (value.Length == 3)
			{
				m_type = GLSLType.Bvec3;
				return;
			}
			if (value.Length == 4)
			{
				m_type = GLSLType.Bvec4;
				return;
			}

			throw new System.ArgumentException("Unsupported array size", "value");
		}

		
		/// <summary>
		/// Only square 2x2, 3x3 and 4x4 arrays are accepted. They map to Mat2, Mat3 and Mat4. Any
		/// other shape, such as 2x3, throws.
		/// </summary>
		public Uniform(string name, double[,] value)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			m_name = name;
			m_value = value;
			m_size = 0;
			m_isArray = false;
			//2x2
			if (value.Rank == 2 && value.GetLength(0) == 2 && value.GetLength(1) == 2)
			{
				m_type = GLSLType.Mat2;
				return;
			}
			//3x3
			if (value.Rank == 2 && value.GetLength(0) == 3 && value.GetLength(1) == 3)
			{
				m_type = GLSLType.Mat3;
				return;
			}
			//4x4
			if (value.Rank == 2 && value.GetLength(0) == 4 && value.GetLength(1) == 4)
			{
				m_type = GLSLType.Mat4;
				return;
			}

			throw new System.ArgumentException("Not 2x2 array", "value");
		}

		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="value">floatvalue<param>
		/// mat2 m4 = transpose(mat4(....));
		public Uniform(string name, Matrix2 value)
		{
			m_name = name;
			m_type = GLSLType.Mat2;
			m_value = value;
			m_size= 0;
			m_isArray = false;
		}

		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="value">floatvalue<param>
		/// mat3 m4 = transpose(mat4(....));
		public Uniform(string name, Matrix3 value)
		{
			m_name = name;
			m_type = GLSLType.Mat3;
			m_value = value;
			m_size= 0;
			m_isArray = false;
		}

		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="value">floatvalue<param>
		/// mat4 m4 = transpose(mat4(....));
		public Uniform(string name, Matrix4 value)
		{
			m_name = name;
			m_type = GLSLType.Mat4;
			m_value = value;
			m_size= 0;
			m_isArray = false;
		}
		
		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="value">floatvalue<param>
		/// mat2 m4 = transpose(mat4(....));
		public Uniform(string name, Matrix2F value)
		{
			m_name = name;
			m_type = GLSLType.Mat2;
			m_value = value;
			m_size= 0;
			m_isArray = false;
		}

		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="value">floatvalue<param>
		/// mat3 m4 = transpose(mat4(....));
		public Uniform(string name, Matrix3F value)
		{
			m_name = name;
			m_type = GLSLType.Mat3;
			m_value = value;
			m_size= 0;
			m_isArray = false;
		}

		/// <summary>
		/// Constructor by Name, Values.
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="value">floatvalue<param>
		/// mat4 m4 = transpose(mat4(....));
		public Uniform(string name, Matrix4F value)
		{
			m_name = name;
			m_type = GLSLType.Mat4;
			m_value = value;
			m_size= 0;
			m_isArray = false;
		}

		/// <summary>
		/// A bare Reference is assumed to be a 2D sampler. Use the overload taking a GLSLType for
		/// other sampler kinds.
		/// </summary>
		public Uniform(string name, Reference value)
		{
			m_name = name;
			m_type = GLSLType.Sampler2D;
			m_value = value;
			m_size= 0;
			m_isArray = false;
		}

		public Uniform(string name, GLSLType type, Reference value)
		{
			m_name = name;
			m_type = type;
			m_value = value;
			m_size= 0;
			m_isArray = false;
			
			// The fields are assigned before this check, so the exception is the only thing that
			// stops a non-sampler type from being used with a Reference.
			switch(type)
			{
				case GLSLType.Sampler1D:
				case GLSLType.Sampler2D:
				case GLSLType.Sampler3D:
				case GLSLType.SamplerCube:
				case GLSLType.Sampler1DShadow:
				case GLSLType.Sampler2DShadow:
				{
					break;
				}
				default:
				{
					throw new System.ArgumentException("Type must be a sampler type", "type");
				}
			
			}
		}
	
		/// <summary>
		/// Name of the uniform.
		/// </summary>
		public string Name
		{
			get 
			{ 
				return m_name;
			}
		}
	
		/// <summary>
		/// GLSLType of the uniform.
		/// </summary>
		public GLSLType GLSLType 
		{
			get 
			{
				return m_type;
			}
		}

		/// <summary>
		/// Value of the uniform.
		/// </summary>
		public object Value
		{
			get 
			{
				return m_value;
			}
		}

		public override bool Equals(object obj)
		{
			Uniform p = obj as Uniform;
			if (p == null)
			{
				return false;
			}
			// Equality compares name and value but not GLSLType. Array values go through
			// object.Equals, so two arrays with equal contents but different instances do not
			// compare equal.
			return (m_name == p.m_name) && object.Equals(m_value, p.m_value);
		}

		public override int GetHashCode()
		{
			// The hash combines the same two parts Equals compares, so equal uniforms hash alike.
			return m_name.GetHashCode() ^ (m_value == null ? 0 : m_value.GetHashCode());
		}

		public override string ToString()
		{
			return ToString(null, null);
		}

		public string ToString(string format, IFormatProvider fp)
		{
			if (format == null)
				format = "G";

			switch (format)
			{
				case "n":
				{
					return m_name;
				}
				case "t":
				{
					return m_type.ToString();
				}
				case "v":
				{
					// Single values (not m_isArray) are written with their own ToString.
					// An IFormattable value uses fp, so a float like 0.5 prints with the
					// provider's decimal separator.
					if (!m_isArray)
					{
						if (m_value is IFormattable)
						{
							return (m_value as IFormattable).ToString(null, fp);
						}
						return m_value.ToString();
					}
					
					// Array values are joined with ';' in element order. For example, a float
					// array {1, 2, 3} gives "1;2;3", which Parse splits back into three elements.
					StringBuilder sb = new StringBuilder();
					var v = m_value as Array;
					for (int i = 0; i < v.Length; i++)
					{
						var o = v.GetValue(i);
						// Reference elements contribute no text, but the separator is still
						// written, so the element count survives. Three references give ";;".
						if (!(o is Reference))
						{
							if (o is IFormattable)
							{
								sb.Append((o as IFormattable).ToString(null, fp));
							}
							else
							{
								sb.Append((o.ToString()));
							}
						}
						if (i != v.Length - 1)
						{
							sb.Append(";");
						}
					}
					return sb.ToString();
				}
				case "G":
				{
					// The "G" form is "name:Type:values", the same layout Parse expects. The type
					// is written with the enum member name, so Enum.Parse can read it back.
					return string.Format(fp, "{0}:{1}:{2}", m_name, m_type, ToString("v", fp));
				}
				
				default:
				{
					// Only "n", "t", "v" and "G" are recognised, and the letters are
					// case-sensitive. A null format means "G".
					throw new FormatException(string.Format(fp, "Invalid format string: '{0}'.", format));
				}
			}
		}

		/// <summary>
		/// Map GLSLType to type.
		/// </summary>
		/// <param name="type">GLSLType</param>
		/// <returns>type</returns>
		public static Type MapFromGLSLType(GLSLType type)
		{
			// Vec and Mat types map to the single-precision F types. Integer and boolean vectors
			// map to plain int[] and bool[], so several GLSL types share one CLR type. All sampler
			// kinds map to Reference.
			switch (type)
			{
				case GLSLType.Float: 
					return typeof(float); 

				case GLSLType.Vec2: 
					return typeof(Vector2F); 

				case GLSLType.Vec3: 
					return typeof(Vector3F); 

				case GLSLType.Vec4: 
					return typeof(Vector4F); 

				case GLSLType.Int: 
					return typeof(int); 

				case GLSLType.Ivec2: 
					return typeof(int[]); 

				case GLSLType.Ivec3:
					return typeof(int[]); 

				case GLSLType.Ivec4: 
					return typeof(int[]);

				case GLSLType.Bool: 
					return typeof(bool); 

				case GLSLType.Bvec2: 
				case GLSLType.Bvec3:
				case GLSLType.Bvec4:
					return typeof(bool[]); 

				case GLSLType.Mat2: 
					return typeof(Matrix2F); 

				case GLSLType.Mat3: 
					return typeof(Matrix3F); 

				case GLSLType.Mat4: 
					return typeof(Matrix4F);

				case GLSLType.Sampler1D:
				case GLSLType.Sampler2D:
				case GLSLType.Sampler3D:
				case GLSLType.SamplerCube:
				case GLSLType.Sampler1DShadow:
				case GLSLType.Sampler2DShadow:
				{
					return typeof(Reference);
				}
				
				default: break;			
			}
			// Unmapped values, including Void, end here. MapGLSLTypeFromType relies on this
			// exception to skip them.
			throw new NotImplementedException();
		}	
	
		/// <summary>
		/// Map type to GLSL type.
		/// </summary>
		/// <param name="type">type</param>
		/// <returns>GLSLType</returns>
		public static GLSLType MapGLSLTypeFromType(Type type)
		{
			// The reverse map is built once, lazily, under the static lock, so concurrent first
			// calls do not both populate it.
			lock (staticLocker)
			{
				if (TypeToGLSLTypeMap == null)
				{
					TypeToGLSLTypeMap = new Dictionary<Type, GLSLType>();
					// The map is derived from MapFromGLSLType over every enum value, so the two
					// mappings stay in step when a case is added there.
					var glslTypes = Enum.GetValues(typeof(GLSLType));
					foreach (GLSLType glslType in glslTypes)
					{
						try
						{
							var t = MapFromGLSLType(glslType);
							// Types several GLSL types share (int[], bool[], Reference) keep the first.
							if (!TypeToGLSLTypeMap.ContainsKey(t))
								TypeToGLSLTypeMap.Add(t, glslType);
						}
						catch (NotImplementedException)
						{
							// Fail silently
						}					
					}
				}
			}

			// A CLR type that no GLSLType maps to throws NotImplementedException. The F variants
			// such as Vector2F are keys here; types like Vector2 or Matrix4 are not.
			if (TypeToGLSLTypeMap.ContainsKey(type))
			{
				return TypeToGLSLTypeMap[type];
			}

			throw new NotImplementedException();
		}

		/// <summary>
		/// The Parse method is found by reflection on pt. The variant with an IFormatProvider is
		/// preferred, so culture-aware types such as int honour fp. Types that only have
		/// Parse(string) fall back to the second attempt.
		/// </summary>
		private static object GenericParse(Type pt, string value, IFormatProvider fp)
		{
			object po = null;
			// Try to parse using both value and FormatProvider
			// Int has Parse(string, IFormatProvider)
			// Color does not have Parse(string, IFormatProvider)
			// Boolean does not have Parse(string, IFormatProvider)
			bool ok = false;
			try
			{
				// InvokeMember throws MissingMethodException when no public static Parse with
				// matching parameters exists. That is the only exception treated as "try the next
				// form". An exception thrown inside Parse itself surfaces wrapped in a
				// TargetInvocationException and is not caught here.
				po = pt.InvokeMember(
					"Parse",
					System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod,
					null,
					null,
					new object[] { value, fp });
				ok = true;
			}
			catch (MissingMethodException)
			{ }

			// In not, try to parse using just value
			if (!ok)
			{
				try
				{
					po = pt.InvokeMember(
						"Parse",
						System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod,
						null,
						null,
						new object[] { value }
						);
					ok = true;
				}
				catch (MissingMethodException)
				{ }
			}

			// Still not ok, time to give up
			if (!ok)
			{
				// This point is reached only when pt has neither Parse(string, IFormatProvider)
				// nor Parse(string).
				throw new InvalidOperationException("Unable to set property because type do not support Parse.");
			}
			return po;
		}

		public static Uniform Parse(string s)
		{
			return Parse(s, null);
		}

	
		public static Uniform Parse(string s, IFormatProvider fp)
		{
			if (s == null)
				throw new ArgumentNullException("s");

			// Name must not have any colons (:)
			s = s.Trim();
			
			// Split into at most three parts, so the value text may itself contain colons but the
			// name may not. For example, "tint:Vec3:1,2,3" gives the name "tint", the type "Vec3"
			// and the value "1,2,3". With fewer than two colons the array has fewer than three
			// entries, and indexing it throws.
			var sp = s.Split(new char[] { ':' }, 3);
			var name = sp[0];
			var typename = sp[1].Trim();
			var valuestring = sp[2];

			// Find out by type name.
			var glslType = (GLSLType) Enum.Parse(typeof(GLSLType), typename);
			// Each piece of value text is parsed as the CLR type that MapFromGLSLType gives, not
			// as the type the single-value constructors would store. For example, Vec2 text is
			// parsed by Vector2F and Mat4 text by Matrix4F.
			var type = MapFromGLSLType(glslType);
			
			// Check if semi-colon present, if so parse as array
			var valuesp = valuestring.Split(new char[] { ';' });
			object[] array = new object[valuesp.Length];
			for (int i = 0; i < valuesp.Length; i++)
			{
				var po = GenericParse(type, valuesp[i], fp);
				array[i] = po;
			}
			
			Uniform uniform;
			// A one-element result goes through the (name, type, object) constructor. Several
			// elements go through the object[] constructor, which converts and type-checks each
			// element per GLSLType.
			if (array.Length == 1)
			{
				uniform = new Uniform(name, glslType, array[0]);
			}
			else
			{
				uniform = new Uniform(name, glslType, array);
			}

			return uniform;
		}

		/// <summary>
		/// The rules: Float accepts float or double; Vec2 to Vec4 accept the double, F or colour
		/// forms; integer and boolean vectors accept their Int32 or Bool vector types; matrices
		/// accept the double or F forms; samplers accept only Reference. Array forms use the
		/// matching element array types. A size of 0 marks a single value and returns before any
		/// check.
		/// </summary>
		private void CheckValueTypeInvariant()
		{
			////single value
			if (m_size == 0)
			{
				return;
			}
			//single
			if (m_size == 1)
			{
				switch (m_type)
				{
					case GLSLType.Float:
					{
						if (!( m_value is float || m_value is double))
							throw new System.Exception("Uniform value type is not supported.");
						break;
					}
					case GLSLType.Vec2:
					{
						if (!((m_value is Vector2) || (m_value is Vector2F)))
							throw new System.Exception("Uniform value type is not supported.");
						break;
					}
					case GLSLType.Vec3: 
					{
						if (!((m_value is Vector3) || (m_value is Vector3F) || (m_value is ColorRGB)))
							throw new System.Exception("Uniform value type is not supported.");
						break;
					}
					case GLSLType.Vec4:
					{
						if (!((m_value is Vector4) || (m_value is Vector4F) || (m_value is ColorRGBA)))
							throw new System.Exception("Uniform value type is not supported.");
						break;
					}
					case GLSLType.Int:
					{
						if (!(m_value is int))
							throw new System.Exception("Uniform value type is not supported.");
						break;
					}
					case GLSLType.Ivec2:
					{
						if (!(m_value is Vector2Int32))
							throw new System.Exception("Uniform value type is not supported.");
						break;
					}
					case GLSLType.Ivec3:
					{
						if (!(m_value is Vector3Int32))
							throw new System.Exception("Uniform value type is not supported.");
						break;
					}
					case GLSLType.Ivec4: 
					{
						if (!(m_value is Vector4Int32))
							throw new System.Exception("Uniform value type is not supported.");
						break;
					}
					case GLSLType.Bool:
					{
						if (!(m_value is bool))
							throw new System.Exception("Uniform value type is not supported.");
						break;
					}
					case GLSLType.Bvec2:
					{
						if (!(m_value is Vector2Bool))
							throw new System.Exception("Uniform value type is not supported.");
						break;
					}
					case GLSLType.Bvec3:
					{
						if (!(m_value is Vector3Bool))
							throw new System.Exception("Uniform value type is not supported.");
						break;
					}
					case GLSLType.Bvec4:
					{
						if (!(m_value is Vector4Bool))
							throw new System.Exception("Uniform value type is not supported.");
						break;
					}
					case GLSLType.Mat2:
					{
						if (!((m_value is Matrix2) || (m_value is Matrix2F)))
							throw new System.Exception("Uniform value type is not supported.");
						break;
					}
					case GLSLType.Mat3:
					{
						if (!((m_value is Matrix3) || (m_value is Matrix3F)))
							throw new System.Exception("Uniform value type is not supported.");
						break;
					}
					case GLSLType.Mat4:
					{
						if (!((m_value is Matrix4) || (m_value is Matrix4F)))
							throw new System.Exception("Uniform value type is not supported.");
						break;
					}
					
					case GLSLType.Sampler1D:
					case GLSLType.Sampler2D:
					case GLSLType.Sampler3D:
					case GLSLType.SamplerCube:
					case GLSLType.Sampler1DShadow:
					case GLSLType.Sampler2DShadow:
					{
						if ((m_value is Reference) == false)
						{
							throw new System.Exception("Uniform value type is not supported.");
						}
						break;
					}
				}
			}
			// Array
			else
			{
				// For array values the integer and boolean vector cases, and unlisted types,
				// accept any stored value.
				switch (m_type)
				{
					case GLSLType.Float: 
					{
						if (!((m_value is float[]) || (m_value is double[])))
							throw new System.Exception("Uniform value type is not supported.");
						break;
					}

					case GLSLType.Vec2:
					{
						if (!((m_value is Vector2[]) || (m_value is Vector2F[])))
							throw new System.Exception("Uniform value type is not supported.");
						break;
					}

					case GLSLType.Vec3:
					{
						if (!((m_value is Vector3[]) || (m_value is Vector3F[]) || (m_value is ColorRGB[])))
							throw new System.Exception("Uniform value type is not supported.");
						break;
					}
					case GLSLType.Vec4: 
					{
						if (!((m_value is Vector4[]) || (m_value is Vector4F[]) || (m_value is ColorRGBA[])))
							throw new System.Exception("Uniform value type is not supported.");
						break;
					}
					case GLSLType.Int:
					{
						if (!((m_value is int[])))
							throw new System.Exception("Uniform value type is not supported.");
						break;
					}
					case GLSLType.Ivec2:
					{
						
						break; 
					}
					case GLSLType.Ivec3:
					{
						
						break; 
					}
					case GLSLType.Ivec4:
					{
						
						break; 
					}
					case GLSLType.Bool:
					{
						if (!((m_value is bool[])))
							throw new System.Exception("Uniform value type is not supported.");
						break;
					}
					case GLSLType.Bvec2:
					{
						break;
					}
					case GLSLType.Bvec3:
					{
						break;
					}
					case GLSLType.Bvec4:
					{
						break;
					}
					case GLSLType.Mat2:
					{
						if (!((m_value is Matrix2[]) || (m_value is Matrix2F[])))
							throw new System.Exception("Uniform value type is not supported.");

						break;
					}
					case GLSLType.Mat3:
					{
						if (!((m_value is Matrix3[]) || (m_value is Matrix3F[])))
							throw new System.Exception("Uniform value type is not supported.");
						break;
					}
					case GLSLType.Mat4:
					{
						if (!((m_value is Matrix4[]) || (m_value is Matrix4F[])))
							throw new System.Exception("Uniform value type is not supported.");
						break;
					}
					case GLSLType.Sampler1D:
					case GLSLType.Sampler2D:
					case GLSLType.Sampler3D:
					case GLSLType.SamplerCube:
					case GLSLType.Sampler1DShadow:
					case GLSLType.Sampler2DShadow:
					{
						if ((m_value is Reference[]) == false)
						{
							throw new System.Exception("Uniform value type is not supported.");
						}
						break;
					}
					default:
					{
						break;
					}
				}
			}
		}
		
	}
}
