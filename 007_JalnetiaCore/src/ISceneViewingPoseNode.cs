using System;

namespace Jalnetia.Core
{
    /// <summary>
    /// A scene viewing pose's events, raised by the node and passed on by its remote object.
    /// </summary>
    public interface ISceneViewingPoseNode
    {
        event EventHandler<PoseNodeTriggedEventArgs> PoseNodeTriggedEvent;

        event EventHandler<EventArgs> PoseNodeGuiNameUpdatedEvent;
    }
}
