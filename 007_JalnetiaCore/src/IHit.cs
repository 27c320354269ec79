using Jalnetia.Math;

namespace Jalnetia.Core
{
  /// <summary>
  /// A ray-cast hit: where the ray met the geometry, in the hit node's and in world coordinates,
  /// and the path of T that leads to that node.
  /// </summary>
  public interface IHit<T>
  {
    int PolygonIndex { get; }

    Vector3 LocalIntersectPoint { get; }

    Vector3 LocalIntersectNormal { get; }

    Vector3 WorldIntersectPoint { get; }

    Vector3 WorldIntersectNormal { get; }

    int MeshGroupIndex { get; }

    int MeshGroupMaterialIndex { get; }

    T NodePath { get; }
  }
}
