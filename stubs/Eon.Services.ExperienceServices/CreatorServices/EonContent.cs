// Stand-in for Eon.Services.ExperienceServices.CreatorServices.EonContent of the experience
// portal's creator service client, which can't be had. Holds only the member NordeRia's
// MainWindowViewModel reads.
namespace Eon.Services.ExperienceServices.CreatorServices
{
    /// <summary>
    /// A content as the portal lists it.
    /// </summary>
    public class EonContent
    {
        public ColiseumType ColiseumType { get; set; }
    }
}
