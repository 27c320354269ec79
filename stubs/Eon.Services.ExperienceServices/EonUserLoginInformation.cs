// Stand-in for Eon.Services.ExperienceServices.EonUserLoginInformation of the experience
// portal's service clients, which can't be had. Holds only the members NordeRia's
// MainWindowViewModel sets.
namespace Eon.Services.ExperienceServices
{
    /// <summary>
    /// The machine and application a user signs in from.
    /// </summary>
    public class EonUserLoginInformation
    {
        public string MachineName { get; set; }

        public string MachineDomainName { get; set; }

        public string[] MacAddresses { get; set; }

        public string ApplicationName { get; set; }

        public string ApplicationBuild { get; set; }

        public string MachineID { get; set; }
    }
}
