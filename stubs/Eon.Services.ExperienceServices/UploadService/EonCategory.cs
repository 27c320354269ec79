// Stand-in for Eon.Services.ExperienceServices.UploadService.EonCategory of the experience
// portal's upload service client, which can't be had. Holds only the member NordeRia's
// MainWindowViewModel sets.
namespace Eon.Services.ExperienceServices.UploadService
{
    public class EonCategory
    {
        public int ID { get; set; }
    }
}
