/*
 * Finds the local transform of nodes whose type looks like a transform node and multiplies these
 * along a path into a world matrix.
 */
using System;
using Jalnetia.Core;

namespace Jalnetia.Dom
{
	public class Transformations
	{
		public Transformations() : base() {}

		/// <summary>
		/// Returns true when the runtime type's full name contains "Transform". It also returns
		/// true when the type string, after dropping a trailing "Node", ends in Transform, Camera
		/// or Object; for example "CameraNode" becomes "Camera" and matches.
		/// </summary>
		private static bool IsITransformNode(Document doc, NodeInstance ni)
		{
			string type = ni.Type;

			Type tt = ni.TypeType;
			if (null!=tt && tt.FullName.Contains("Transform") )
			    return true;

			if (type.EndsWith("Node"))
			    type = type.Substring(0, type.Length - 4);

		    if (type.EndsWith("Transform") || type.EndsWith("Camera") || type.EndsWith("Object"))
		        return true;

		    return false;
		}

		public static bool TryGetLocalTransform(Document doc, NodeInstance ni, out Jalnetia.Math.Transform t)
		{
		    t = null;

		    if (!IsITransformNode(doc, ni))
			    return false;

			PropertyValue pv;
			{
			    // Only a "Transform" property holding exactly one Transform value counts; anything
			    // else reports false with t null.
			    if (ni.TryGetPropertyValue("Transform", out pv) && pv.Count == 1)
			    {
			        Jalnetia.Math.Transform tt = pv[0] as Jalnetia.Math.Transform;
			        if (null != tt)
			        {
			            t = tt;
			            return true;
			        }
			    }
			}

			return false;
		}

		public static bool TryGetLocalMatrix(Document doc, NodeInstance ni, out Jalnetia.Math.Matrix4 m)
		{
		    m = null;
		    Jalnetia.Math.Transform t;
		    if (TryGetLocalTransform(doc, ni, out t))
		    {
		        m = t.ToMatrix4();
		        return true;
		    }
		    return false;
		}

		public static Jalnetia.Math.Matrix4 ComputeWorldMatrix(Document document, SceneGraphInstance sg, NodeInstancePath nodepath)
		{
			// Starts from identity and multiplies each local matrix on the right in path order,
			// root first. Nodes without a transform are skipped, and an empty path yields
			// identity.
			Jalnetia.Math.Matrix4 ret = Jalnetia.Math.Matrix4.Identity;
			Jalnetia.Math.Matrix4 m;
		    foreach(NodeInstance ni in nodepath)
			{
			    if (TryGetLocalMatrix(document, ni, out m))
			    {
			        ret *= m;
			    }
			}

			return ret;
		}
	}
}
