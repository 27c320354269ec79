using System.Collections.Generic;
using Jalnetia.RunStateSystem;
using Jalnetia.Core;
using Jalnetia.Core.Rendering;

namespace Jalnetia.Core
{
  internal class PeripheralServiceRunStateCombiner : IRunStateCombiner
  {
    public PeripheralServiceRunStateCombiner() { }

    /// <summary>Combines desired RunStates in a collection of people to a resultant RunState.
    /// People act as common denominators, if one person is "pausing" and
    /// one person is "running" then the resultant RunState is "paused."
    /// If one of the collection entities is a RenderService, it is given
    /// priority to determine the combination of the state.</summary>
    public RunState Combine( IEnumerable<IRunState> entities )
    {
      // Starts at Started, the identity for Min, so the other entities can only lower it.
      RunState resultantRunState  = RunState.Started;
      bool foundGfx               = false;
      bool foundSvcMgr            = false;

      foreach ( IRunState ent in entities )
      {
        if ( ent is RenderService )
        {
          foundGfx = true;
          // A RenderService can force Stop, but being paused does not lower the result.
          if ( ent.CurrentRunState == RunState.Stopped )
          {
            resultantRunState = RunState.Stopped;
          }
        }
        else if(ent is ServiceManager)
        {
          // A ServiceManager always chords with a RenderService.  It can never be set to Stop unless the entire system is going down
          // so resultantRunState is limited to the min of the two.
          resultantRunState = RunStateUtils.Min( resultantRunState, ent.CurrentRunState );
          foundSvcMgr = true;
        }
        else
        {
          resultantRunState = RunStateUtils.Min( resultantRunState, ent.CurrentRunState );
        }
      }

      //If we found the RenderService and the ServiceManager then return what they sez.
      if ( foundGfx && foundSvcMgr )
      {
        return resultantRunState;
      }

      // otherwise we must have missed one.
      return RunState.Stopped;
    }
    
  }
}
