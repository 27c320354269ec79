// Stand-in for Eon.Services.ExperienceServices.PrivacySettingType of the experience portal's
// service clients, which can't be had. Holds only the values NordeRia's MainWindowViewModel names.
namespace Eon.Services.ExperienceServices
{
    /// <summary>
    /// Who may see an uploaded content.
    /// </summary>
    public enum PrivacySettingType
    {
        Public,
        ShareWithLink,
        Private
    }
}
