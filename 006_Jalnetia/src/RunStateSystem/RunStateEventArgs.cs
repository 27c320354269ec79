/*
 * Carries the state before and after one transition, as passed to RaisePostStateChangeEvents once
 * the change is stored.
 */
using System;

namespace Jalnetia.RunStateSystem
{
	/// <summary>
	/// Summary description for RunStateEventArgs.
	/// </summary>
	public class RunStateEventArgs : EventArgs
	{
		public RunState fromState;
		public RunState toState;
		
		public RunStateEventArgs(RunState from, RunState to)
		{
			fromState = from;
			toState = to;
		}
	}
}
