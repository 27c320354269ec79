/*
 * Exposes a settable generic Type for implementers to read and write.
 */
using System;

namespace Jalnetia.Reflection
{
    public interface IGenericTypeConverter
    {
        Type GenericType { get; set; }
    }
}
