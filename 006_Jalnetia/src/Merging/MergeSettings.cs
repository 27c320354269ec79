/*
 * Declares an empty merge settings type with only a default constructor.
 */
namespace Jalnetia.Merging
{
    public class MergeSettings
    {
        public MergeSettings()
        {
        }
    }
}
