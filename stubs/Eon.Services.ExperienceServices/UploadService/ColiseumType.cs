// Stand-in for Eon.Services.ExperienceServices.UploadService.ColiseumType of the experience
// portal's upload service client, which can't be had. Holds only the value NordeRia's
// MainWindowViewModel names.
namespace Eon.Services.ExperienceServices.UploadService
{
    public enum ColiseumType
    {
        Experience
    }
}
