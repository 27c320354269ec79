// Stand-in for Eon.Services.ExperienceServices.CreatorServices.EonCategoryCollection of the
// experience portal's creator service client, which can't be had.
using System.Collections.Generic;

namespace Eon.Services.ExperienceServices.CreatorServices
{
    public class EonCategoryCollection : List<EonCategory>
    {
    }
}
