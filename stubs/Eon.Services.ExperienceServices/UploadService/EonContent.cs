// Stand-in for Eon.Services.ExperienceServices.UploadService.EonContent of the experience
// portal's upload service client, which can't be had. Holds only the members NordeRia's
// MainWindowViewModel sets.
namespace Eon.Services.ExperienceServices.UploadService
{
    /// <summary>
    /// The metadata sent with an uploaded content package.
    /// </summary>
    public class EonContent
    {
        public string FileName { get; set; }

        public string ThumbnailName { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Keyword { get; set; }

        public EonCategoryCollection Categories { get; set; }

        public ColiseumType ContentType { get; set; }

        public PrivacySettingType PrivacySetting { get; set; }

        public int UserID { get; set; }

        public FileFormat EonFormat { get; set; }

        public int FileSize { get; set; }
    }
}
