/*
 * Builds a WindowsRemoteObject and sets the inherited dispatcher to SimulationService.Instance
 * when a Runtime instance exists, otherwise to null.
 */
using System;
using System.Runtime.CompilerServices;

using Jalnetia.Timing;

namespace Jalnetia.Core
{
    public class RuntimeRemoteObject : WindowsRemoteObject
    {
        public RuntimeRemoteObject(Object host)
            : base(null, host, null)
        {
            // Checked only at construction, so creating a Runtime later leaves this object's
            // dispatcher null.
            if (Runtime.Instance != null)
            {
                dispatcher = SimulationService.Instance;
            }
            else
            {
                dispatcher = null;
            }
        }

        public RuntimeRemoteObject(Object host, IMessagePump messagePump)
            : base(null, host, messagePump)
        {
            if (Runtime.Instance != null)
            {
                dispatcher = SimulationService.Instance;
            }
            else
            {
                dispatcher = null;
            }
        }
    }
}
