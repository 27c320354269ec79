/*
 * Holds an affine transform split into a translation, a rotation, a scale with its own orientation
 * and a determinant sign. CreateMatrix rebuilds the 4×4 matrix from these as T · sign · R · X · S
 * · X⁻¹, where X is the matrix of ScaleRotation. Inverse builds a new set of parts: Qt_Conj of the
 * rotation, ScaleRotation combined with the rotation by Qt_Mul, and reciprocal scales. Its
 * translation comes from carrying −Translation through those inverted pieces.
 */
using System;

namespace Jalnetia.Math
{
  public struct AffineParts
  {
    public Vector3 Translation;
    public Quaternion Rotation;
    public Quaternion ScaleRotation;
    public Vector3 Scale;
    public double DeterminantSign;

    public Matrix4 CreateMatrix()
    {
      Matrix4 x = new Matrix4(ScaleRotation.GetRotationMatrix());
      return Matrix4.CreateTranslation(Translation) * Matrix4.CreateScale(DeterminantSign, DeterminantSign, DeterminantSign, 1) *
        Matrix4.CreateFromQuaternion(Rotation) * x * Matrix4.CreateScale(Scale.X, Scale.Y, Scale.Z, 1) * Matrix4.Inverse(x);
    }

    public AffineParts Inverse()
    {
      AffineParts ret;
      Inverse(out ret);
      return ret;
    }

    public void Inverse(out AffineParts inverse)
    {
      inverse = new AffineParts();
      inverse.DeterminantSign = DeterminantSign;
      inverse.Rotation = MatrixDecompose.Qt_Conj(Rotation);
      inverse.ScaleRotation = MatrixDecompose.Qt_Mul(Rotation, ScaleRotation);
      // A zero scale component stays zero instead of being divided into, so Scale (2, 0, 4) gives
      // (0.5, 0, 0.25).
      inverse.Scale = new Vector3(Scale.X == 0 ? 0 : 1 / Scale.X,
        Scale.Y == 0 ? 0 : 1 / Scale.Y,
        Scale.Z == 0 ? 0 : 1 / Scale.Z);
      Quaternion t = new Quaternion(0, -Translation.X,
        -Translation.Y,
        -Translation.Z);
      t = MatrixDecompose.Qt_Mul(MatrixDecompose.Qt_Conj(inverse.ScaleRotation),
        MatrixDecompose.Qt_Mul(t, inverse.ScaleRotation));
      t = new Quaternion(0, inverse.Scale.X * t.V.X, inverse.Scale.Y * t.V.Y, inverse.Scale.Z * t.V.Z);
      Quaternion q = MatrixDecompose.Qt_Mul(inverse.Rotation, inverse.ScaleRotation);
      t = MatrixDecompose.Qt_Mul(q, MatrixDecompose.Qt_Mul(t, MatrixDecompose.Qt_Conj(q)));
      inverse.Translation = inverse.DeterminantSign > 0 ? t.V : -t.V;
    }
  }
}
