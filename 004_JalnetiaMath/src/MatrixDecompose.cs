using System;

namespace Jalnetia.Math
{
  /// <summary>
  /// Polar decomposition of an affine matrix into the parts of AffineParts, so that
  /// M = T * F * R * SR * S * SR^-1 (see AffineParts.CreateMatrix).
  /// </summary>
  public static class MatrixDecompose
  {
    public static Quaternion Qt_Conj(Quaternion q)
    {
      return q.Conjugate();
    }

    public static Quaternion Qt_Mul(Quaternion qL, Quaternion qR)
    {
      return qL * qR;
    }

    /// <summary>
    /// The translation is column 3. The linear part A is split as A = Q * P, Q orthogonal and
    /// P = U * K * U^T symmetric, where U and K^2 are the eigenvectors and eigenvalues of
    /// A^T * A. Q maps each eigenvector u_i to A * u_i / k_i; on axes that K flattens to zero
    /// the columns are completed to a right-handed basis. F is the sign of det(Q), and R = F * Q.
    /// </summary>
    public static void DecomposeAffine(ref Matrix4 m, out AffineParts parts)
    {
      parts = new AffineParts();
      parts.Translation = new Vector3(m[0, 3], m[1, 3], m[2, 3]);
      Matrix3 a = m.SubMatrix3(0, 0);
      Matrix3 u;
      double[] k = Eigen(Matrix3.Transpose(a) * a, out u);
      double kMax = 0;
      for (int i = 0; i < 3; ++i)
      {
        k[i] = System.Math.Sqrt(System.Math.Max(k[i], 0));
        kMax = System.Math.Max(kMax, k[i]);
      }

      // Images of the eigenvectors; those of flattened axes are rebuilt below.
      Vector3[] q = new Vector3[3];
      int flat = 0;
      for (int i = 0; i < 3; ++i)
      {
        if (k[i] > 1e-6 * kMax)
        {
          q[i] = (1 / k[i]) * (a * u.GetColumn(i));
        }
        else
        {
          k[i] = 0;
          ++flat;
        }
      }
      for (int i = 0; i < 3; ++i)
      {
        if (flat == 3)
        {
          q[i] = u.GetColumn(i);
        }
        else if (flat == 2 && q[i] != null)
        {
          // Any unit vector perpendicular to the one standing column.
          Vector3 axis = System.Math.Abs(q[i].X) < 0.6 ? new Vector3(1, 0, 0) : new Vector3(0, 1, 0);
          q[(i + 1) % 3] = Vector3.CrossProduct(q[i], axis).Normalize();
          flat = 1;
          i = -1;
        }
        else if (flat == 1 && q[i] == null)
        {
          q[i] = Vector3.CrossProduct(q[(i + 1) % 3], q[(i + 2) % 3]);
        }
      }

      Matrix3 rotation = Matrix3.CreateFromColumns(q[0], q[1], q[2]) * Matrix3.Transpose(u);
      parts.DeterminantSign = Matrix3.Determinant(rotation) < 0 ? -1 : 1;
      parts.Rotation = new Quaternion(parts.DeterminantSign * rotation);
      parts.ScaleRotation = new Quaternion(u);
      parts.Scale = new Vector3(k[0], k[1], k[2]);
    }

    /// <summary>
    /// Eigenvalues of the symmetric matrix s by cyclic Jacobi rotations; the eigenvectors are the
    /// columns of u, a proper rotation.
    /// </summary>
    private static double[] Eigen(Matrix3 s, out Matrix3 u)
    {
      double[,] a = s.GetArray();
      double[,] v = { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
      for (int sweep = 0; sweep < 50; ++sweep)
      {
        double off = a[0, 1] * a[0, 1] + a[0, 2] * a[0, 2] + a[1, 2] * a[1, 2];
        double diagonal = a[0, 0] * a[0, 0] + a[1, 1] * a[1, 1] + a[2, 2] * a[2, 2];
        if (off <= 1e-30 * diagonal)
        {
          break;
        }
        for (int p = 0; p < 2; ++p)
        {
          for (int r = p + 1; r < 3; ++r)
          {
            if (a[p, r] == 0)
            {
              continue;
            }
            // Rotation by t = tan(angle) in the (p, r) plane that zeroes a[p, r].
            double theta = (a[r, r] - a[p, p]) / (2 * a[p, r]);
            double t = (theta >= 0 ? 1 : -1) / (System.Math.Abs(theta) + System.Math.Sqrt(theta * theta + 1));
            double c = 1 / System.Math.Sqrt(t * t + 1), sn = t * c;
            for (int i = 0; i < 3; ++i)
            {
              double ip = a[i, p], ir = a[i, r];
              a[i, p] = c * ip - sn * ir;
              a[i, r] = sn * ip + c * ir;
            }
            for (int i = 0; i < 3; ++i)
            {
              double pi = a[p, i], ri = a[r, i];
              a[p, i] = c * pi - sn * ri;
              a[r, i] = sn * pi + c * ri;
              double vp = v[i, p], vr = v[i, r];
              v[i, p] = c * vp - sn * vr;
              v[i, r] = sn * vp + c * vr;
            }
          }
        }
      }
      u = new Matrix3(v);
      return new double[] { a[0, 0], a[1, 1], a[2, 2] };
    }
  }
}
