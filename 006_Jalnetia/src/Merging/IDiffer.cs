/*
 * Compares two values of one type and returns their differences as a patch.
 */
namespace Jalnetia.Merging
{
    public interface IDiffer<T>
    {
        IPatch<T> Diff(T data1, T data2);
    }
}
