/*
 * Instance factory for math and color values, exposed to COM so clients can create them through
 * method calls. Each method passes its arguments straight to a single constructor and returns the
 * result without checks. Vector and rotation values take doubles and colors take floats.
 * CreateTransform takes translation, rotation, scale, scale orientation and the mirrored flag, in
 * that order.
 */
using System;
using Jalnetia.Math;
using Jalnetia.Graphics;
using System.Runtime.InteropServices;

namespace Jalnetia.Design.SceneBuilder
{
    [Guid("1002A8DE-2DBB-3C82-B2F8-8A1500FAE1F5")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ValueFactory
    {
        public Vector2 CreateVector2(double x, double y)
        {
            return new Vector2(x, y);
        }

        public Vector3 CreateVector3(double x, double y, double z)
        {
            return new Vector3(x, y, z);
        }

        public Vector4 CreateVector4(double x, double y, double z, double w)
        {
            return new Vector4(x, y, z, w);
        }

        public Transform CreateTransform(Vector3 t, Rotation r, Vector3 s, Rotation so, bool mirrored)
        {
            return new Transform(t, r, s, so, mirrored);
        }

        public Rotation CreateRotation(Vector3 axis, double a)
        {
            return new Rotation(axis, a);
        }

        public ColorRGB CreateColorRGB(float red, float green, float blue)
        {
            return new ColorRGB(red, green, blue);
        }

        public ColorRGBA CreateColorRGBA(float red, float green, float blue, float alpha)
        {
            return new ColorRGBA(red, green, blue, alpha);
        }
    }
}
