/*
 * Wraps a native hit-collection handle from the renderer library and reads each hit into a managed
 * Hit whose node path is an array of handles. A caller reads NumberOfHits, calls GetHit for each
 * index, then calls Dispose to release the native handle, which is the order ConvertHitCollection
 * in IntersectService follows. Each GetHit first asks the native side which kind of hits the
 * collection holds. Line hits carry points and normals, while polytope hits carry only the node
 * path and mesh group indices.
 */
using System;
using System.Runtime.InteropServices;
using Jalnetia.Math;

namespace Jalnetia.Core.Rendering
{
	/// <summary>
	/// This is the raw native hit, with node paths as handles. IntersectService converts it into
	/// the public Jalnetia.Core.Hit.
	/// </summary>
	internal class Hit
	{
		/// <summary>
		/// Filled from native 32-bit ints in the order the native side returns them.
		/// </summary>
		public Jalnetia.Core.Handle[] NodePath;
		public int MeshGroupIndex;
		public int MeshGroupMaterialIndex;
		public Vector3 Point;
		public Vector3 Normal;
		public Vector3 PointWorld;
		public Vector3 NormalWorld;
	} // Hit

	internal class HitCollection : System.IDisposable
	{
		private class NativeMethods
		{
			/// <summary>
			/// Every entry point below binds to this library by name.
			/// </summary>
			private const string m_nativeRendererDll = "JalnetiaOSGRenderer.dll";

			[System.Runtime.InteropServices.DllImport(m_nativeRendererDll)]
			internal static extern int EON_NR_HitCollection_GetNumberOfHits(IntPtr hHC);

			[System.Runtime.InteropServices.DllImport(m_nativeRendererDll)]
			internal static extern int EON_NR_HitCollection_GetHitsType(IntPtr hHC, out int type);

			/// <summary>
			/// The native call fills a caller-allocated struct passed by ref, so the managed layout
			/// must match the native one field for field.
			/// </summary>
			[System.Runtime.InteropServices.DllImport(m_nativeRendererDll)]
			internal static extern int EON_NR_HitCollection_GetLineHit(IntPtr hHC, int index, ref _LineHit pHitResult);

			[System.Runtime.InteropServices.DllImport(m_nativeRendererDll)]
			internal static extern int EON_NR_HitCollection_GetPolytopeHit(IntPtr hHC, int index, ref _PolytopeHit pHitResult);

			[System.Runtime.InteropServices.DllImport(m_nativeRendererDll)]
			internal static extern int EON_NR_HitCollection_Release(IntPtr hHC);
		}

		//! C++ structure : EON_NR_Vector3
		[StructLayout(LayoutKind.Sequential)]
		struct _Vector3 {
			/// <summary>
			/// Sequential layout keeps x, y, z as three consecutive doubles, matching the native
			/// vector.
			/// </summary>
			public Double x;
			public Double y;
			public Double z;
		}

		//! C++ structure : EON_NR_LineHit
		[StructLayout(LayoutKind.Sequential)]
		struct _LineHit {
			/// <summary>
			/// NodePathLength is the count of ints at the NodePath pointer, which GetHit reads with
			/// Marshal.Copy.
			/// </summary>
			public Int32 NodePathLength;
			public IntPtr NodePath;
			public Int32 MeshGroupIndex;
			public Int32 MeshGroupMaterialIndex;
			public _Vector3 Point;
			public _Vector3 Normal;
			public _Vector3 PointWorld;
			public _Vector3 NormalWorld;
		}

		//! C++ structure : EON_NR_PolytopeHit
		[StructLayout(LayoutKind.Sequential)]
		struct _PolytopeHit {
			/// <summary>
			/// Same leading fields as a line hit, but with no point or normal.
			/// </summary>
			public Int32 NodePathLength;
			public IntPtr NodePath;
			public Int32 MeshGroupIndex;
			public Int32 MeshGroupMaterialIndex;
		}

		/// <summary>
		/// Set to IntPtr.Zero once released.
		/// </summary>
		private IntPtr m_hHitCollection;

		internal HitCollection(IntPtr hHC)
		{
			m_hHitCollection = hHC;
		}
		
		public int NumberOfHits
		{
			get
			{
				return NativeMethods.EON_NR_HitCollection_GetNumberOfHits(m_hHitCollection);
			}
		}
		
		public Hit GetHit(int index)
		{
			int hitsType = 0;
			// The type is asked of the whole collection, not of one index, and the native return
			// codes are not checked.
			NativeMethods.EON_NR_HitCollection_GetHitsType(m_hHitCollection, out hitsType);

			switch (hitsType)
			{
				case /*EON_NR_HIT_TYPE_LINE*/ 1:
				{
					_LineHit linehit = new _LineHit();
					NativeMethods.EON_NR_HitCollection_GetLineHit(m_hHitCollection, index, ref linehit);

					Hit retHit = new Hit();
					retHit.Point = new Vector3(linehit.Point.x, linehit.Point.y, linehit.Point.z);
					retHit.Normal = new Vector3(linehit.Normal.x, linehit.Normal.y, linehit.Normal.z);
					retHit.PointWorld = new Vector3(linehit.PointWorld.x, linehit.PointWorld.y, linehit.PointWorld.z);
					retHit.NormalWorld = new Vector3(linehit.NormalWorld.x, linehit.NormalWorld.y, linehit.NormalWorld.z);
					retHit.NodePath = new Jalnetia.Core.Handle[linehit.NodePathLength];
					retHit.MeshGroupIndex = linehit.MeshGroupIndex;
					retHit.MeshGroupMaterialIndex = linehit.MeshGroupMaterialIndex;

					int [] locInts = new int[linehit.NodePathLength];
					// Copies NodePathLength ints from native memory; each is then cast to
					// unsigned, so -1 becomes 4294967295.
					System.Runtime.InteropServices.Marshal.Copy(linehit.NodePath, locInts, 0, linehit.NodePathLength); 
					for (int j = 0; j < linehit.NodePathLength; j++)
					{
						retHit.NodePath[j] = new Jalnetia.Core.Handle((System.UInt32)locInts[j]);  
					}

					return retHit;
				}
				case /*EON_NR_HIT_TYPE_POLYTOPE*/ 2:
				{
					_PolytopeHit polyhit = new _PolytopeHit();
					NativeMethods.EON_NR_HitCollection_GetPolytopeHit(m_hHitCollection, index, ref polyhit);

					Hit retHit = new Hit();
					// The vectors are zero, so ConvertHitCollection turns such a hit into the node
					// path's translation with a zero normal.
					retHit.Point = Vector3.Zero;
					retHit.Normal = Vector3.Zero;
					retHit.PointWorld = Vector3.Zero;
					retHit.NormalWorld = Vector3.Zero;
					retHit.NodePath = new Jalnetia.Core.Handle[polyhit.NodePathLength];
					retHit.MeshGroupIndex = polyhit.MeshGroupIndex;
					retHit.MeshGroupMaterialIndex = polyhit.MeshGroupMaterialIndex;

					int [] locInts = new int[polyhit.NodePathLength];
					System.Runtime.InteropServices.Marshal.Copy(polyhit.NodePath, locInts, 0, polyhit.NodePathLength); 
					for (int j = 0; j < polyhit.NodePathLength; j++)
					{
						retHit.NodePath[j] = new Jalnetia.Core.Handle((System.UInt32)locInts[j]);  
					}

					return retHit;
				}
				default :
					// Any type other than 1 or 2 throws a plain Exception.
					throw new Exception();
			}

		}
		
		/// <summary>
		/// Releases the handle during finalization if Dispose was never called.
		/// </summary>
		~HitCollection()
		{
			Dispose(false);
		}
		
		public void Dispose()
		{
			Dispose(true);
			// The handle is already released, so finalization is skipped.
			System.GC.SuppressFinalize(this);
		}
		
		protected virtual void Dispose(bool disposing)
		{
			// The flag makes repeated calls release only once, and release runs whether disposing
			// is true or false, since the handle is the only resource.
			if (!disposed)
			{
				NativeMethods.EON_NR_HitCollection_Release(m_hHitCollection);
				m_hHitCollection = IntPtr.Zero;
			}
			disposed = true;
		}
		
		private bool disposed;
	} // HitCollection
} // Jalnetia.Core.Rendering
