// Stand-in for Eon.Services.ExperienceServices.UserData of the experience portal's service
// clients, which can't be had. Holds only the member NordeRia's MainWindowViewModel reads.
namespace Eon.Services.ExperienceServices
{
    /// <summary>
    /// The user that a sign-in found.
    /// </summary>
    public class UserData
    {
        public int UserID { get; set; }
    }
}
