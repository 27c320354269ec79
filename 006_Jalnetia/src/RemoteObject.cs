using System;
using System.ComponentModel;
using System.Security.Permissions;

namespace Jalnetia
{
    /// <summary>
    /// Executes calls on the dispatcher's thread. Method names are resolved by reflection against
    /// the host object.
    /// </summary>
    public class RemoteObject : MarshalByRefObject, ISynchronizeInvoke
    {
        private object host;
        protected ISynchronizeInvoke dispatcher;

        public RemoteObject(ISynchronizeInvoke dispatcher, object host)
        {
            this.host = host;
            this.dispatcher = dispatcher;
        }

        public object Host
        {
            get { return host; }
        }

        protected virtual object Invoke(string method, params object[] args)
        {
            // Sends the method name and arguments, not a bound delegate, so Utils.InvokeMethod
            // looks the method up on the host when it runs on the dispatcher thread.
            return dispatcher.Invoke(new Utils.InvokeMethodDelegate(Utils.InvokeMethod),
                new object[] { host, method, args });
        }

        protected virtual IAsyncResult BeginInvoke(string method, params object[] args)
        {
            return dispatcher.BeginInvoke(new Utils.InvokeMethodDelegate(Utils.InvokeMethod),
                new object[] { host, method, args });
        }

        public virtual object Invoke(Delegate method, params object[] args)
        {
            return dispatcher.Invoke(method, args);
        }

        public virtual IAsyncResult BeginInvoke(Delegate method, params object[] args)
        {
            return dispatcher.BeginInvoke(method, args);
        }

        public virtual object EndInvoke(IAsyncResult result)
        {
            return dispatcher.EndInvoke(result);
        }

        public bool InvokeRequired
        {
            get { return dispatcher.InvokeRequired; }
        }

        /// <summary>
        /// Obtains a lifetime service object to control the lifetime policy for this instance.
        /// </summary>
        /// <returns>An object of type System.Runtime.Remoting.Lifetime.ILease used to control the lifetime policy for this instance. This is the current lifetime service object for this instance if one exists; otherwise, a new lifetime service object initialized to the value of the System.Runtime.Remoting.Lifetime.LifetimeServices.LeaseManagerPollTime property.</returns>
        [SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override Object InitializeLifetimeService()
        {
            /* make lifetime infinite */
            return null;
        }
    }


    /// <summary>
    /// Meant to be instanciated inside the Jalnetia appDomain, while the host
    /// object is instanciated inside a Game appDomain.
    /// </summary>
    public class WindowsRemoteObject : RemoteObject
    {
        //  we can't do the Invoke(Delegate, ...) =>
        //  dispatcher.BeginInvoke, dispatcher.EndInvoke trick on Mono since it
        //  doesn't have dataflow support, so we need to have a message pump handy.
        private IMessagePump m_messagePump;

        public WindowsRemoteObject(ISynchronizeInvoke dispatcher, object host, IMessagePump messagePump)
            : base(dispatcher, host)
        {
            m_messagePump = messagePump;
        }

        protected override object Invoke(string method, params object[] args)
        {
            if (m_messagePump == null)
            {
                return dispatcher.Invoke(new Utils.InvokeMethodDelegate(Utils.InvokeMethod),
                    new object[] { Host, method, args });
            }
            else
            {
                // The dispatcher's result is awaited on a pool thread while this thread runs the
                // message pump. WaitForEndInvoke stops the pump once the result arrives.
                IAsyncResult firstResult = BeginInvoke(method, args);
                WaitForEndInvokeDelegate waitForEndInvoke = new WaitForEndInvokeDelegate(WaitForEndInvoke);
                IAsyncResult secondResult = waitForEndInvoke.BeginInvoke(firstResult, null, null);
                m_messagePump.Start();
                return waitForEndInvoke.EndInvoke(secondResult);
            }
        }

        protected override IAsyncResult BeginInvoke(string method, params object[] args)
        {
            return dispatcher.BeginInvoke(new Utils.InvokeMethodDelegate(Utils.InvokeMethod),
                new object[] { Host, method, args });
        }

        public IMessagePump MessagePump
        {
            get { return m_messagePump; }
            set { m_messagePump = value; }
        }

        delegate object WaitForEndInvokeDelegate(IAsyncResult result);

        protected object WaitForEndInvoke(IAsyncResult asyncResult)
        {
            try
            {
                return dispatcher.EndInvoke(asyncResult);
            }
            finally
            {
                // Stopping the pump lets the thread that started it continue and collect the result.
                m_messagePump.Stop();
            }
        }

        public override object Invoke(Delegate method, params object[] args)
        {
            if (m_messagePump == null)
            {
                return dispatcher.Invoke(method, args);
            }
            else
            {
                IAsyncResult firstResult = dispatcher.BeginInvoke(method, args);
                WaitForEndInvokeDelegate waitForEndInvoke = new WaitForEndInvokeDelegate(WaitForEndInvoke);
                IAsyncResult secondResult = waitForEndInvoke.BeginInvoke(firstResult, null, null);
                m_messagePump.Start();
                return waitForEndInvoke.EndInvoke(secondResult);
            }
        }

        public override object EndInvoke(IAsyncResult result)
        {
            if (m_messagePump == null)
            {
                return dispatcher.EndInvoke(result);
            }

            WaitForEndInvokeDelegate waitForEndInvoke = new WaitForEndInvokeDelegate(WaitForEndInvoke);
            IAsyncResult secondResult = waitForEndInvoke.BeginInvoke(result, null, null);
            m_messagePump.Start();
            return waitForEndInvoke.EndInvoke(secondResult);
        }
    }


    /// <summary>
    /// A RemoteObject capable of associating a specific method to a remote
    /// delegate.  Is used to marshal event invoke calls.
    /// </summary>
    public class EventDispatcher : RemoteObject
    {
        private string method;

        public EventDispatcher(ISynchronizeInvoke invoker, object host, string method)
            : base(invoker, host)
        {
            this.method = method;
        }

        /// <summary>
        /// Invokes the method supplied by the constructor.
        /// </summary>
        /// <param name="sender">A System.Object containing the event sender.</param>
        /// <param name="e">A System.EventArgs containing the event args.</param>
        public void Method(object sender, EventArgs e)
        {
            // Fire-and-forget: EndInvoke is never called, so the caller sees neither a result nor
            // an exception from the host method.
            BeginInvoke(method, new object[] { sender, e });
        }
    }
}
