using System.Runtime.InteropServices;

namespace Jalnetia.Design.SceneBuilder
{
    /// <summary>
    /// Save options that an exporter hands to ISceneBuilder.PersistToFile. The builder reads none
    /// of them yet, so callers may pass null.
    /// </summary>
    [ComVisible(true)]
    public interface ISceneBuilderSaveSettings
    {
    }
}
