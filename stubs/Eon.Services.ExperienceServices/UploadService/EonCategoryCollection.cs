// Stand-in for Eon.Services.ExperienceServices.UploadService.EonCategoryCollection of the
// experience portal's upload service client, which can't be had.
using System.Collections.Generic;

namespace Eon.Services.ExperienceServices.UploadService
{
    public class EonCategoryCollection : List<EonCategory>
    {
    }
}
