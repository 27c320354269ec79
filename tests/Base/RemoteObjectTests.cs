/*
 * Checks that WindowsRemoteObject and EventDispatcher reach a host's private methods by name
 * through an ISynchronizeInvoke. InlineDispatcher runs each call at once, so every result is ready
 * when the call returns.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Xunit;

namespace Jalnetia.Tests.Base
{
	public class RemoteObjectTests
	{
		/// <summary>Runs every call at once on the calling thread.</summary>
		class InlineDispatcher : ISynchronizeInvoke
		{
			/// <summary>
			/// Holds a result that was already computed, so it is always complete.
			/// </summary>
			class Done : IAsyncResult
			{
				public object Result;
				public bool IsCompleted { get { return true; } }
				public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
				public object AsyncState { get { return null; } }
				public bool CompletedSynchronously { get { return true; } }
			}
			public bool InvokeRequired { get { return false; } }
			public object Invoke(Delegate method, object[] args) { return method.DynamicInvoke(args); }
			/// <summary>
			/// The call runs before BeginInvoke returns, and EndInvoke only hands back the stored
			/// result.
			/// </summary>
			public IAsyncResult BeginInvoke(Delegate method, object[] args) { return new Done { Result = Invoke(method, args) }; }
			public object EndInvoke(IAsyncResult result) { return ((Done)result).Result; }
		}

		class Host : IRemotable
		{
			public string Seen;
			readonly RemoteObject remote;
			public Host() { remote = new HostRemoteObject(this); }
			public RemoteObject RemoteObject { get { return remote; } }
			string Echo(string s) { return "echo " + s; }
			void Clicked(object sender, EventArgs e) { Seen = (string)sender; }
		}

		class HostRemoteObject : WindowsRemoteObject
		{
			public HostRemoteObject(object host) : base(new InlineDispatcher(), host, null) { }
			/// <summary>
			/// Forwards to the host's private Echo by its method name.
			/// </summary>
			public string Echo(string s) { return (string)Invoke("Echo", s); }
		}

		[Fact]
		public void RemoteCallsReachHostMethodsByName()
		{
			IRemotable host = new Host();
			Assert.Equal("echo hi", ((HostRemoteObject)host.RemoteObject).Echo("hi"));

			// Binds the host's private Clicked by name; the string passed as sender ends up in
			// Seen.
			new EventDispatcher(new InlineDispatcher(), host, "Clicked").Method("sender", EventArgs.Empty);
			Assert.Equal("sender", ((Host)host).Seen);
		}
	}
}
