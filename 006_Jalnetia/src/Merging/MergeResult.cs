/*
 * Declares an empty merge result type with only a default constructor.
 */
namespace Jalnetia.Merging
{
    public class MergeResult
    {
        public MergeResult()
        {
        }
    }
}
