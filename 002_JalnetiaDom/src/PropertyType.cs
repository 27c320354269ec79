/*
 * Classifies a property as simple or reference, single or list.
 */
namespace Jalnetia.Dom
{
  public enum PropertyType
  {
    Unspecified,

    SimpleValue,
    ReferenceValue,

    SimpleValueList,
    ReferenceList,
  }
}
