/*
 * Declares the navigation contract: events raised around navigation and when the mode cycles, ways
 * to place the camera from a transform or a saved slot, orbit-point and overlay controls, spin,
 * and queries for the camera's normalized up, direction and right vectors and its current rho and
 * radius.
 */
using System;
using Jalnetia.Math;

namespace Jalnetia.Core.Navigation
{
    /// <summary>
    /// What a NavigationNode offers through its remote object, NavigationNodeRemoteObject.
    /// </summary>
    public interface INavigationNode
    {
        event EventHandler<NavigationEventArgs> NavigatedEvent;

        event EventHandler<NavigationEventArgs> NavigatingEvent;

        event EventHandler<CycleNavModeEventArgs> ModeCycledEvent;

        void SetSavedCameraPosition(int aSlotId);

        void SetCameraPosition(Transform aTransform, bool aSendEventsFlag);

        void SyncTrigBar();

        void SetNewOrbitPoint();

        void PreviewRuntimeOrbitPoint();

        void HideOverlays(bool aFlag);

        void Spin();

        Vector3 GetNormalizedUpVector();

        Vector3 GetNormalizedDirectionVector();

        Vector3 GetNormalizedRightVector();

        double GetCurrentRho();

        double GetCurrentRadius();
    }
}
