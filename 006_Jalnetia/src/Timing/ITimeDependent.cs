namespace Jalnetia.Timing
{
    /// <summary>
    /// Marks a service that does its work on the simulation's time steps.
    /// </summary>
    public interface ITimeDependent
    {
    }
}
