/*
 * Holds the result of a ray-cast intersection: the node path that was hit, the intersection point
 * and normal in local and world coordinates, and the mesh group, material and polygon indices.
 * Hit<T> copies these into private fields in its constructor and exposes them only through
 * read-only properties, so an instance does not change after construction. Hit fixes T to a list
 * of Node and NodeHandleHit to a list of Handle. HitCollection and NodeHandleHitCollection present
 * lists of those hits as read-only collections that only this assembly can build.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Jalnetia.Math;

namespace Jalnetia.Core
{
  /// <summary>Base class for a ray-cast hit.</summary>
  [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
  [ImmutableObject(true)]
  [Serializable]
  public class Hit<T>
    :
    IHit<T>, IFormattable
  {
    #region Properties

    /// <summary>
    /// Stays -1 for an instance made with the parameterless constructor, because that constructor
    /// leaves the field at its initializer.
    /// </summary>
    public int PolygonIndex { get { return this.m_polygonIndex; } }

    public Vector3 LocalIntersectPoint { get { return this.m_localIntersectPoint; } }

    /// <summary>
    /// Gets the intersection normal in Node local coordinates.
    /// </summary>
    public Vector3 LocalIntersectNormal { get { return this.m_localIntersectNormal; } }

    public Vector3 WorldIntersectPoint { get { return this.m_worldIntersectPoint; } }

    public Vector3 WorldIntersectNormal { get { return this.m_worldIntersectNormal; } }

    public int MeshGroupIndex { get { return this.m_meshGroupIndex; } }

    public int MeshGroupMaterialIndex { get { return this.m_meshGroupMaterialIndex; } }

    /// <summary>
    /// The type of this path is fixed by the derived class: a list of Node for Hit, a list of
    /// Handle for NodeHandleHit.
    /// </summary>
    public T NodePath { get { return this.m_nodepath; } }

    #endregion Properties

    #region Constructors

    /// <summary>
    /// Leaves every vector and both mesh group indices at their defaults, the node path at
    /// default(T) and the polygon index at -1.
    /// </summary>
    public Hit()
    {
    }

    /// <summary>
    /// Copies each argument straight into its field with no validation.
    /// </summary>
    public Hit(T nodepath, Vector3 localIntersectionPoint, Vector3 localIntersectionNormal, Vector3 worldIntersectionPoint, Vector3 worldIntersectionNormal, int meshGroupIndex, int meshGroupMaterialIndex, int polygonIndex)
    {
      this.m_nodepath = nodepath;
      this.m_localIntersectNormal = localIntersectionNormal;
      this.m_localIntersectPoint = localIntersectionPoint;
      this.m_worldIntersectNormal = worldIntersectionNormal;
      this.m_worldIntersectPoint = worldIntersectionPoint;
      this.m_meshGroupIndex = meshGroupIndex;
      this.m_meshGroupMaterialIndex = meshGroupMaterialIndex;
      this.m_polygonIndex = polygonIndex;
    }

    #endregion Constructors

    #region Operators

    public override String ToString()
    {
      // Same as ToString("G", null), since a null format is mapped to "G" below.
      return ToString(null, null);
    }

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification="(axiomatically excluded for derived instance members)")]
    public virtual String ToString(String format, IFormatProvider fp)
    {
      // A null format selects the general form, so ToString() and ToString(null, fp) print the
      // same text.
      if (format == null)
      {
        format = "G";
      }

      // Format codes are case-sensitive: p and n give the local point and normal, P and N the
      // world ones, i the polygon index and a the node path.
      switch (format)
      {
        case "p":
          return m_localIntersectPoint.ToString(null, fp);

        case "n":
          return m_localIntersectNormal.ToString(null, fp);

        case "P":
          return m_worldIntersectPoint.ToString(null, fp);

        case "N":
          return m_worldIntersectNormal.ToString(null, fp);

        case "i":
          return m_polygonIndex.ToString(null, fp);

        case "a":
          // The node path uses its own parameterless ToString, so fp is not applied to it.
          return m_nodepath.ToString();

        // Lists node path, local point, local normal, world point, world normal and polygon index,
        // so a hit on polygon 5 ends in ", 5)". The mesh group and material indices are left out.
        case "G":
          return String.Format(fp, "({0}, {1}, {2}, {3}, {4}, {5})",
            m_nodepath,
            m_localIntersectPoint,
            m_localIntersectNormal,
            m_worldIntersectPoint,
            m_worldIntersectNormal,
            m_polygonIndex);
      }
      // Any other code, including an empty string, ends here.
      throw new FormatException(String.Format(fp, "Invalid format string: '{0}'.", format));
    }

    #endregion Operators

    #region Fields

    private Vector3 m_localIntersectPoint;

    private Vector3 m_localIntersectNormal;

    private Vector3 m_worldIntersectPoint;

    private Vector3 m_worldIntersectNormal;

    private int m_meshGroupIndex;

    private int m_meshGroupMaterialIndex;

    private int m_polygonIndex = -1;

    private T m_nodepath;

    #endregion Fields
  }

  /// <summary>Base class for a ray-cast hit.</summary>
  /// <remarks>
  /// Create Hit temporary classes, but not Node list
  /// </remarks>
  [ImmutableObject(true)]
  public class Hit
    :
    Hit<IList<Node>>
  {
    #region Constructors

    internal Hit()
      :
      base()
    {
    }

    internal Hit(IList<Node> nodepath, Vector3 localIntersectionPoint, Vector3 localIntersectionNormal, Vector3 worldIntersectionPoint, Vector3 worldIntersectionNormal, int meshGroupIndex, int meshGroupMaterialIndex, int polygonIndex)
      :
      base(nodepath, localIntersectionPoint, localIntersectionNormal, worldIntersectionPoint, worldIntersectionNormal, meshGroupIndex, meshGroupMaterialIndex, polygonIndex)
    {
    }

    #endregion Constructors
  }

  /// <summary>
  /// Wraps the list it is given rather than copying it, as ReadOnlyCollection does, so later
  /// changes to that list show through this collection.
  /// </summary>
  [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix", Justification="A collection would likely be a list.")]
  public class HitCollection
    :
    ReadOnlyCollection<Hit>
  {
    #region Constructors

    internal HitCollection(IList<Hit> hits)
      :
      base(hits)
    {
    }

    #endregion Constructors
  }

  /// <summary>
  /// Holds the same data as Hit but with a path of Handle values, and unlike Hit it is marked
  /// Serializable.
  /// </summary>
  [ImmutableObject(true)]
  [Serializable]
  public class NodeHandleHit
    :
    Hit<IList<Handle>>
  {
    #region Constructors

    internal NodeHandleHit()
      :
      base()
    {
    }

    internal NodeHandleHit(IList<Handle> nodepath, Vector3 localIntersectionPoint, Vector3 localIntersectionNormal, Vector3 worldIntersectionPoint, Vector3 worldIntersectionNormal, int meshGroupIndex, int meshGroupMaterialIndex, int polygonIndex)
      :
      base(nodepath, localIntersectionPoint, localIntersectionNormal, worldIntersectionPoint, worldIntersectionNormal, meshGroupIndex, meshGroupMaterialIndex, polygonIndex)
    {
    }

    #endregion Constructors
  }

  [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix", Justification="Does contain a list.")]
  [Serializable]
  public class NodeHandleHitCollection
    :
    ReadOnlyCollection<NodeHandleHit>
  {
    #region Constructors

    internal NodeHandleHitCollection(IList<NodeHandleHit> hits)
      :
      base(hits)
    {
    }

    #endregion Constructors
  }
}
