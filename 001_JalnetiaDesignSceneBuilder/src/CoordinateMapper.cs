using Jalnetia.Math;

namespace Jalnetia.Design.SceneBuilder
{
    /// <summary>
    /// Converts transforms from the modelling tool's conventions into the engine's.
    /// </summary>
    public class CoordinateMapper
    {
        /// <summary>
        /// Negates both rotation angles to flip handedness. Mirrored transforms get absolute scale
        /// values; the mirror flag itself is passed on.
        /// </summary>
        public static Transform ToJalnetiaTransform(Transform transform)
        {
            Rotation rotation = new Rotation(transform.Rotation.Axis, -transform.Rotation.Angle);
            Rotation scaleOrientation = new Rotation(transform.ScaleOrientation.Axis, -transform.ScaleOrientation.Angle);
            Vector3 scale = transform.Scale;
            
            // For example, a scale of (-2, 1, -3) becomes (2, 1, 3).
            if (transform.Mirrored)
                scale = new Vector3(scale.X < 0 ? -scale.X : scale.X, scale.Y < 0 ? -scale.Y : scale.Y, scale.Z < 0 ? -scale.Z : scale.Z);
                
            return new Transform(transform.Translation, rotation, scale, scaleOrientation, transform.Mirrored);
        }

        public static Transform ToJalnetiaCamera(Transform transform)
        {
            //solution: converting 3dsmax camera to jalnetia camera implies a rotation of the coordinate system we can achive this by multiplying the 3dsmax matrix with another matrix 
            //in opengl the camera shoots in negative z direction, we need to turn it 90 degres around its x axis we build this matrix and multiply it with the 3dsmax matrix   
            Transform tmpTransform = ToJalnetiaTransform(transform);

            Matrix4 maxMatrix = tmpTransform.ToMatrix4();
            // The rotation is PI/2 radians (90 degrees) about X with no translation; it is applied
            // on the right of the converted matrix.
            Matrix4 rotationMatrix = (new Transform(new Vector3(), new Rotation(new Vector3(1, 0, 0), System.Math.PI/2))).ToMatrix4();
            return Transform.CreateFromMatrix(Matrix4.Multiply(maxMatrix, rotationMatrix));
        }

        /// <summary>
        /// Lights reuse the camera conversion, so they receive the same extra 90 degree X rotation.
        /// </summary>
        public static Transform ToJalnetiaLight(Transform transform)
        {
            //transforms, except for rotation, is identical for lights
            return ToJalnetiaCamera(transform);
        }
    }
}
