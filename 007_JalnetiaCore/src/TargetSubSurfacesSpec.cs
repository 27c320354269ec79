/*
 * Holds an immutable choice of render-target sub-surface: mip level, stereo view and cube side.
 * All three are fixed at construction, and only getters are exposed. All holds -1 for each index
 * and First holds 0 for each, and ViewportNode starts from All.
 */
using System;
using System.ComponentModel;

using Jalnetia.Core.Visuals;

namespace Jalnetia.Core
{
   [Serializable]
   [ImmutableObject(true)]
   public class TargetSubSurfacesSpec
   {
      private int m_mipLevel = -1;
      private int m_stereoView = -1;
      private int m_cubeside = -1;

      public TargetSubSurfacesSpec(int miplevel, int stereoview, int cubeside)
      {
         m_mipLevel = miplevel;
         m_stereoView = stereoview;
         m_cubeside = cubeside;
      }

      public int MipLevel
      {
         get { return m_mipLevel; }
      }
      public int StereoView
      {
         get { return m_stereoView; }
      }

      public int CubeSide
      {
         get { return m_cubeside; }
      }

      public static TargetSubSurfacesSpec All
      {
         get { return m_all; }
      }

      public static TargetSubSurfacesSpec First
      {
         get { return m_first; }
      }

      /// <summary>
      /// These two instances are shared by every caller, and because there are no setters, one node
      /// cannot change another node's spec through them.
      /// </summary>
      private static readonly TargetSubSurfacesSpec m_all = new TargetSubSurfacesSpec(-1, -1, -1);
      private static readonly TargetSubSurfacesSpec m_first = new TargetSubSurfacesSpec(0, 0, 0);
   }
}
