namespace Jalnetia.Core
{
  /// <summary>
  /// A surface that a viewport can render to.
  /// </summary>
  public interface ISurface
  {
  }
}
