// Stand-in for Eon.Services.ExperienceServices.FileFormat of the experience portal's service
// clients, which can't be had. Holds only the values NordeRia's MainWindowViewModel names.
namespace Eon.Services.ExperienceServices
{
    /// <summary>
    /// File format of an uploaded content.
    /// </summary>
    public enum FileFormat
    {
        None,
        EOP,
        EOZ,
        EDZ,
        EMZ
    }
}
