// Stand-in for Eon.Services.ExperienceServices.CreatorServices.EonCategory of the experience
// portal's creator service client, which can't be had. NordeRia's MainWindowViewModel reads
// ParentID and caches the list as XML; its window shows Name and selects by ID.
namespace Eon.Services.ExperienceServices.CreatorServices
{
    /// <summary>
    /// A category of the portal; ParentID is 0 for a top category.
    /// </summary>
    public class EonCategory
    {
        public int ID { get; set; }

        public int ParentID { get; set; }

        public string Name { get; set; }
    }
}
