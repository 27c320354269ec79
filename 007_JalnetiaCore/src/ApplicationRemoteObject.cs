/*
 * Exposes the IFullScreen members on a remote object. Every member forwards to the inherited
 * Invoke, passing the running member's own name from MethodBase.GetCurrentMethod().Name and its
 * arguments, then casts the returned object to the member's type.
 */
using System;
using System.Reflection;

using Jalnetia.Core;
using Jalnetia.Input;

namespace Jalnetia.Core
{
    public class ApplicationRemoteObject : RuntimeRemoteObject, IFullScreen
    {
        public ApplicationRemoteObject(Object host)
            : base(host)
        {

        }


        public ApplicationRemoteObject(Object host, IMessagePump messagePump)
            : base(host, messagePump)
        {
        }

        #region IFullScreen Members

        public virtual bool IsWindowModeSupported(WindowMode mode)
        {
            // The name sent is the method's own name, so renaming this method also changes the
            // name that is sent. Casting a null result to bool throws.
            return (bool)Invoke(MethodBase.GetCurrentMethod().Name, mode);
        }

        public virtual void SwitchToWindowMode(WindowMode mode)
        {
            Invoke(MethodBase.GetCurrentMethod().Name, mode);
        }

        public virtual WindowMode CurrentWindowMode
        {
            // Inside a property accessor, GetCurrentMethod().Name is the accessor's name, such as
            // get_CurrentWindowMode, not the property name.
            get { return (WindowMode)Invoke(MethodBase.GetCurrentMethod().Name); }
        }

        public virtual bool IsWindowModeSwitchKeySupported()
        {
            return (bool)Invoke(MethodBase.GetCurrentMethod().Name);
        }

        public virtual bool WindowModeSwitchKeyEnable
        {
            get
            {
                return (bool)Invoke(MethodBase.GetCurrentMethod().Name);
            }
            set
            {
                // The setter sends set_WindowModeSwitchKeyEnable together with the new value,
                // matching the get_/set_ pairing of the getter.
                Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        public virtual KeyConstant WindowModeSwitchKey
        {
            get
            {
                return (KeyConstant)Invoke(MethodBase.GetCurrentMethod().Name);
            }
            set
            {
                Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }


        public virtual AcceleratorKeys WindowModeSwitchAcceleratorKey
        {
            get
            {
                return (AcceleratorKeys)Invoke(MethodBase.GetCurrentMethod().Name);
            }
            set
            {
                Invoke(MethodBase.GetCurrentMethod().Name, value);
            }
        }

        #endregion
    }
}
