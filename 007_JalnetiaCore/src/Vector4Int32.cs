/*
 * Immutable value of four ints with value equality; Equals and GetHashCode both read all four
 * fields, so equal instances hash alike.
 */
using System;
using System.ComponentModel;

namespace Jalnetia.Core
{
  /// <summary>
  /// Four ints, the value of an ivec4 uniform.
  /// </summary>
  [Serializable]
  [ImmutableObject(true)]
  public sealed class Vector4Int32
  {
    private int m_x;
    private int m_y;
    private int m_z;
    private int m_w;

    public Vector4Int32(int x, int y, int z, int w)
    {
      m_x = x;
      m_y = y;
      m_z = z;
      m_w = w;
    }

    public int X
    {
      get { return m_x; }
    }

    public int Y
    {
      get { return m_y; }
    }

    public int Z
    {
      get { return m_z; }
    }

    public int W
    {
      get { return m_w; }
    }

    public override bool Equals(object obj)
    {
      Vector4Int32 vector = obj as Vector4Int32;
      // A null or non-Vector4Int32 argument makes the cast yield null, so Equals returns false.
      return vector != null && m_x == vector.m_x && m_y == vector.m_y && m_z == vector.m_z && m_w == vector.m_w;
    }

    public override int GetHashCode()
    {
      // Multiplication binds tighter than XOR, so this is x ^ (3y) ^ (5z) ^ (7w); (1,1,0,0) gives
      // 1 ^ 3 = 2.
      return m_x ^ 3 * m_y ^ 5 * m_z ^ 7 * m_w;
    }
  }
}
