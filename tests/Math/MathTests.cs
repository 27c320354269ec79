/*
 * Checks the math library's vectors, matrices, rotations, transforms, shapes and text conversion
 * against inputs whose results can be worked by hand. The Near helpers compare matrices element by
 * element and vectors by the length of their difference, for results that carry floating-point
 * error; exact Assert.Equal is used where the arithmetic is exact. General is a shared affine
 * matrix used by the product, inverse, transpose and range tests. Conversion tests go through
 * TypeDescriptor, so they use the converter each type has registered.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Jalnetia.Math;
using Xunit;

namespace Jalnetia.Tests.Math
{
	public class MathTests
	{
		static void Near(Matrix4 expected, Matrix4 actual, double tolerance = 1e-9)
		{
			for (int r = 0; r < 4; ++r)
				for (int c = 0; c < 4; ++c)
					Assert.True(System.Math.Abs(expected[r, c] - actual[r, c]) <= tolerance,
						string.Format("[{0},{1}] expected {2}, got {3}", r, c, expected, actual));
		}

		static void Near(Vector3 expected, Vector3 actual)
		{
			Assert.True((expected - actual).Length() < 1e-9, "expected " + expected + ", got " + actual);
		}

		/// <summary>
		/// Arguments are row by row: the last column (3, -1, 2, 1) is the translation and the last
		/// row is 0 0 0 1. Its determinant is that of the upper 3 x 3 block, 2·(1·1 − 4·0) − 1·(0·1
		/// − 4·1) = 6.
		/// </summary>
		static readonly Matrix4 General = new Matrix4(2, 1, 0, 3, 0, 1, 4, -1, 1, 0, 1, 2, 0, 0, 0, 1);

		[Fact]
		public void VectorArithmetic()
		{
			Vector3 a = new Vector3(1, 2, 3), b = new Vector3(4, -5, 6);
			// 1·4 + 2·(−5) + 3·6 = 12, and the cross product is (2·6 − 3·(−5), 3·4 − 1·6, 1·(−5) −
			// 2·4) = (27, 6, −13).
			Assert.Equal(12.0, Vector3.DotProduct(a, b));
			Assert.Equal(new Vector3(27, 6, -13), Vector3.CrossProduct(a, b));
			Assert.Equal(new Vector3F(0, 0, 1), Vector3F.CrossProduct(new Vector3F(1, 0, 0), new Vector3F(0, 1, 0)));
			Assert.Equal(5.0, new Vector3(0, 3, 4).Length());
			// The length is 5, so (0, 3, 4) becomes (0, 0.6, 0.8).
			Assert.Equal(new Vector3(0, 0.6, 0.8), new Vector3(0, 3, 4).Normalize());
			Assert.Equal(new Vector2(0.6, 0.8), new Vector2(3, 4).Normalize());
			Assert.Equal(1.0, new Vector4(1, 1, 1, 1).Normalize().Length(), 12);
			Assert.Equal(new Vector3(5, -3, 9), a + b);
		}

		[Fact]
		public void MatrixProductInverseAndTranspose()
		{
			Matrix4 b = Matrix4.CreateRotateZ(0.3) * Matrix4.CreateScale(1, 2, 3);
			Near(Matrix4.Identity, General * Matrix4.Inverse(General));
			// Checks the rule that the transpose of a product is the product of the transposes in
			// reverse order.
			Near(Matrix4.Transpose(b) * Matrix4.Transpose(General), Matrix4.Transpose(General * b));
			// Multiplying by the point (0, 0, 0, 1) picks out General's last column, its
			// translation.
			Assert.Equal(new Vector4(3, -1, 2, 1), General * new Vector4(0, 0, 0, 1));
			Assert.Equal(6.0, Matrix4.Determinant(General), 9);

			Matrix3 m3 = General.SubMatrix3(0, 0);
			Assert.Equal(Matrix3.Identity, m3 * Matrix3.Inverse(m3));
			Assert.Equal(new Matrix3(2, 0, 1, 1, 1, 0, 0, 4, 1), Matrix3.Transpose(m3));

			Matrix2 m2 = new Matrix2(1, 2, 3, 4);
			// [[1,2],[3,4]] squared: 1·1 + 2·3 = 7, 1·2 + 2·4 = 10, 3·1 + 4·3 = 15, 3·2 + 4·4 =
			// 22.
			Assert.Equal(new Matrix2(7, 10, 15, 22), m2 * m2);
			Assert.Equal(new Matrix2(1, 3, 2, 4), Matrix2.Transpose(m2));
			Matrix2F f2 = new Matrix2F(1, 2, 3, 4);
			Assert.Equal(new Matrix2F(7, 10, 15, 22), f2 * f2);
			Matrix3F f3 = Matrix3F.CreateScale(1, 2, 3);
			// A diagonal scale is its own transpose, so the product squares the diagonal: 1, 4, 9.
			Assert.Equal(Matrix3F.CreateScale(1, 4, 9), f3 * Matrix3F.Transpose(f3));
		}

		[Fact]
		public void MatrixIndexOutOfRangeThrows()
		{
			// Valid indices are 0 to 3; a 3 x 3 block starting at row 2 would run past row 3.
			Assert.Throws<ArgumentOutOfRangeException>(() => General.GetElement(4, 0));
			Assert.Throws<ArgumentOutOfRangeException>(() => General.SubMatrix3(2, 0));
			Assert.Throws<ArgumentOutOfRangeException>(() => Matrix4F.Parse("1 0 0 0 0 1 0 0 0 0 1 0 0 0 0 1")[0, 4]);
		}

		[Fact]
		public void RotationCompositionRotatesVectors()
		{
			// The axis (0, 0, 2) is not unit length, yet the later half-turn check expects a
			// rotation about Z.
			Rotation aboutZ = new Rotation(new Vector3(0, 0, 2), System.Math.PI / 2);
			Rotation aboutX = new Rotation(new Vector3(1, 0, 0), System.Math.PI / 2);
			// aboutZ first: x -> y, then aboutX: y -> z.
			Rotation both = Rotation.CompositeRotation(aboutZ, aboutX);
			Near(new Vector3(0, 0, 1), Quaternion.RotatePointWithUnitQuaternion(both.GetQuaternion(), new Vector3(1, 0, 0)));
			Near(new Vector3(0, 0, 1), both.GetRotationMatrix() * new Vector3(1, 0, 0));
			Near(new Vector3(0, 0, 1), Vector3.Multiply(new Vector3(1, 0, 0), both.GetQuaternion()));
			// Halfway between new Quaternion() and a 90° turn about Z, the expected result is a
			// 45° turn, taking x to (√0.5, √0.5, 0).
			Quaternion half = Quaternion.Slerp(new Quaternion(), aboutZ.GetQuaternion(), 0.5, 0);
			Near(new Vector3(System.Math.Sqrt(0.5), System.Math.Sqrt(0.5), 0), Quaternion.RotatePointWithUnitQuaternion(half, new Vector3(1, 0, 0)));
		}

		/// <summary>
		/// The trace of a rotation matrix is 1 + 2·cos(angle): for 0.5 it is about 2.76, but for
		/// 3.0 about −0.98, so a different branch is taken.
		/// </summary>
		[Theory]
		[InlineData(0.5)] // trace > 0
		[InlineData(3.0)] // largest diagonal element
		public void QuaternionFromRotationMatrixGivesSameRotation(double angle)
		{
			Rotation r = new Rotation(new Vector3(1, 2, 3), angle);
			Rotation back = new Rotation(new Quaternion(r.GetRotationMatrix()));
			Near(r.Axis, back.Axis);
			Assert.Equal(angle, back.Angle, 9);
		}

		[Fact]
		public void TransformToMatrixAndBack()
		{
			Transform t = new Transform(new Vector3(1, 2, 3), new Rotation(new Vector3(0, 1, 1), 0.7),
				new Vector3(2, 3, 4), new Rotation(new Vector3(1, 0, 0), 0.4), true);
			Matrix4 m = t.ToMatrix4();
			// With both rotations zero, unit scale and the mirror flag set, the expected matrix
			// negates all three axes and keeps the translation (1, 2, 3).
			Near(new Matrix4(new double[,] { { -1, 0, 0, 1 }, { 0, -1, 0, 2 }, { 0, 0, -1, 3 }, { 0, 0, 0, 1 } }),
				new Transform(new Vector3(1, 2, 3), Rotation.Zero, new Vector3(1, 1, 1), Rotation.Zero, true).ToMatrix4());
			Transform back = Transform.CreateFromMatrix(m);
			Assert.True(back.Mirrored);
			Near(m, back.ToMatrix4());

			// TransformF's matrix leaves the mirror flag out (T * R * SR * S * SR^T).
			t = new Transform(t.Translation, t.Rotation, t.Scale, t.ScaleOrientation, false);
			m = t.ToMatrix4();
			// The transform is sent through its invariant text form into the float type; 1e-5
			// allows for single precision.
			Matrix4F mf = TransformF.Parse(t.ToString(null, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture).GetMatrix();
			for (int r = 0; r < 4; ++r)
				for (int c = 0; c < 4; ++c)
					Assert.Equal(m[r, c], mf[r, c], 1e-5);
		}

		[Theory]
		[InlineData(2, 3, 4, -1)] // mirrored
		[InlineData(2, 0, 4, 1)]  // one axis flattened
		[InlineData(0, 3, 0, 1)]  // two axes flattened
		[InlineData(0, 0, 0, 1)]
		public void DecomposeAffineRebuildsAndInverts(double sx, double sy, double sz, double sign)
		{
			// The scale is applied along axes turned by 0.3 about Z, and a sign of −1 negates all
			// three axes, making the determinant negative.
			Matrix4 m = Matrix4.CreateTranslation(new Vector3(4, 5, 6)) * Matrix4.CreateScale(sign, sign, sign, 1)
				* Matrix4.CreateRotateY(0.9) * Matrix4.CreateRotateZ(0.3) * Matrix4.CreateScale(sx, sy, sz)
				* Matrix4.CreateRotateZ(-0.3);
			AffineParts parts;
			MatrixDecompose.DecomposeAffine(ref m, out parts);
			Assert.Equal(sign, parts.DeterminantSign);
			Near(m, parts.CreateMatrix());
			// With a zero scale m has no inverse, so the check becomes m · X · m = m for the
			// decomposition's inverse X.
			if (sx * sy * sz != 0)
				Near(Matrix4.Identity, parts.Inverse().CreateMatrix() * m);
			else
				Near(m, m * parts.Inverse().CreateMatrix() * m);
		}

		[Fact]
		public void ShapeQueries()
		{
			Box a = Box.CreateFromMinMax(new Vector3(0, 0, 0), new Vector3(2, 2, 2));
			// The union and intersection below show b spans 1 to 3 on each axis: centre 2, size 2.
			Box b = new Box(new Vector3(2, 2, 2), new Vector3(2, 2, 2));
			Assert.Equal(Box.CreateFromMinMax(new Vector3(0, 0, 0), new Vector3(3, 3, 3)), Box.Union(a, b));
			Assert.Equal(Box.CreateFromMinMax(new Vector3(1, 1, 1), new Vector3(2, 2, 2)), Box.Intersection(a, b));
			// Scaling y by 2 then moving x by 1 takes 0..2 on each axis to x 1..3, y 0..4, z 0..2.
			Assert.Equal(Box.CreateFromMinMax(new Vector3(1, 0, 0), new Vector3(3, 4, 2)),
				Matrix4.CreateTranslation(new Vector3(1, 0, 0)) * Matrix4.CreateScale(1, 2, 1) * a);

			Sphere s = new Sphere(new Vector3(0, 0, 0), 1);
			// The centres are 3 apart: radii 1 + 2 just reach that, while 1 + 1.9 fall short.
			Assert.True(s.IntersectsWith(new Sphere(new Vector3(3, 0, 0), 2)));
			Assert.False(s.IntersectsWith(new Sphere(new Vector3(3, 0, 0), 1.9)));
			// Centres 2 apart with radii 1 and 2 give 2 − 1 − 2 = −1, an overlap.
			Assert.Equal(-1.0, Sphere.Distance(s, new Sphere(new Vector3(0, 2, 0), 2)));

			// All three points have z = 1, so the point at z = 3 is 2 away.
			Plane p = new Plane(new Vector3(0, 0, 1), new Vector3(1, 0, 1), new Vector3(0, 1, 1));
			Assert.Equal(2.0, p.DistanceTo(new Vector3(5, 5, 3)));
			// The origin lies one unit below the plane z = 1 on the side opposite the normal, so
			// the distance is −1.
			Assert.Equal(-1.0, new Plane(new Vector3(0, 0, 1), new Vector3(0, 0, 2)).DistanceTo(new Vector3(0, 0, 0)));

			// The line is printed as its start point followed by a unit direction: (3, 4, 0)
			// divided by its length 5.
			Assert.Equal("0 0 0 0.6 0.8 0", Line3.Line3FromPoints(new Vector3(), new Vector3(3, 4, 0)).ToString(null, CultureInfo.InvariantCulture));
			Assert.Equal(5.0, new LineSegment3(new Vector3(1, 1, 1), new Vector3(4, 5, 1)).Length());
		}

		[Fact]
		public void RectangleOperations()
		{
			// Read as x 1, y 2, width 3, height 4: the centre is (1 + 1.5, 2 + 2), the upper right
			// (4, 6) and the area 3·4 = 12.
			Rectangle r = Rectangle.Parse("1 2 3 4", CultureInfo.InvariantCulture);
			Assert.Equal(new Vector2(2.5, 4), r.Center);
			Assert.Equal(new Vector2(4, 6), r.UpperRight);
			Assert.Equal(new Vector2(4, 2), r.LowerRight);
			Assert.Equal(12.0, r.Area);
		}

		[Theory]
		[InlineData(typeof(Vector3), "1.5 -2 3")]
		[InlineData(typeof(Vector4F), "1 2 3 4")]
		[InlineData(typeof(Matrix4), "1 2 3 4 5 6 7 8 9 10 11 12 13 14 15 16")]
		[InlineData(typeof(Matrix4F), "1 2 3 4 5 6 7 8 9 10 11 12 13 14 15 0.5")]
		[InlineData(typeof(Quaternion), "1 0 0 0")]
		[InlineData(typeof(Rotation), "0.5 0 1 0")]
		[InlineData(typeof(RotationF), "0.5 0 0 1")]
		[InlineData(typeof(Transform), "1 2 3 0.5 0 1 0 1 2 3 0 1 0 0 True")]
		[InlineData(typeof(TransformF), "1 2 3 0.5 0 1 0 1 2 3 0 1 0 0 False")]
		[InlineData(typeof(Plane), "0 0 1 -2")]
		[InlineData(typeof(Line3), "0 0 0 1 0 0")]
		[InlineData(typeof(LineSegment3), "0 0 0 1 2 3")]
		[InlineData(typeof(Rectangle), "1 2 3 4")]
		public void TypeConverterRoundTrips(Type type, string text)
		{
			TypeConverter converter = TypeDescriptor.GetConverter(type);
			object value = converter.ConvertFromInvariantString(text);
			Assert.IsType(type, value);
			// The text must come back unchanged, so each sample is written in the form the
			// converter itself produces.
			Assert.Equal(text, converter.ConvertToInvariantString(value));
		}

		/// <summary>
		/// Too few numbers, and the doubled space in the Rotation text, are each expected to raise
		/// FormatException.
		/// </summary>
		[Theory]
		[InlineData(typeof(Vector3), "1 2")]
		[InlineData(typeof(Matrix4F), "1 2 3")]
		[InlineData(typeof(Rotation), "1  0 0 1")]
		[InlineData(typeof(RotationF), "1 0 0")]
		[InlineData(typeof(Transform), "1 2 3")]
		public void TypeConverterRejectsMalformedText(Type type, string text)
		{
			Assert.Throws<FormatException>(() => TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text));
		}

		[Fact]
		public void UnknownFormatCodeThrows()
		{
			// "q" is not an accepted format code for any of these types.
			Assert.Throws<FormatException>(() => new Transform().ToString("q", null));
			Assert.Throws<FormatException>(() => new RotationF().ToString("q", null));
			Assert.Throws<FormatException>(() => new Sphere().ToString("q", null));
		}
	}
}
