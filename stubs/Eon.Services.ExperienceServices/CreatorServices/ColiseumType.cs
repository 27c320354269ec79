// Stand-in for Eon.Services.ExperienceServices.CreatorServices.ColiseumType of the experience
// portal's creator service client, which can't be had. None is the value NordeRia's
// MainWindowViewModel names; Experience is the type it uploads.
namespace Eon.Services.ExperienceServices.CreatorServices
{
    public enum ColiseumType
    {
        None,
        Experience
    }
}
