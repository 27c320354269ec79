/*
 * Keeps the table of supported value types with their default values and answers questions about a
 * Type from it. Table lookups scan s_valueTypes in order and take the first entry whose type is
 * assignable from the query. Enum therefore covers every enum, Array every array type, and IValue
 * every implementer. GetDefaultValue checks Reference and IValue types before using the table.
 * Assign copies one mutable value into another only when both have the same runtime type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using Jalnetia.Graphics;
using Jalnetia.Math;
using Jalnetia.Core.Visuals;

namespace Jalnetia.Core
{
    /// <summary>
    /// Thrown by GetValueTypeInfo, with the unlisted type's full name as the message.
    /// </summary>
    [Serializable]
    public class InvalidValueTypeException : Exception
    {
        public InvalidValueTypeException()
        {
        }

        public InvalidValueTypeException(string message)
            : base(message)
        {
        }

        public InvalidValueTypeException(string message, Exception inner)
                : base(message, inner)
        {
        }

        /// <summary>
        /// Serialization constructor so the exception can cross serialization boundaries.
        /// </summary>
        protected InvalidValueTypeException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    public class ValueType
    {
        /// <summary>
        /// Order matters because lookups stop at the first assignable match. The Enum entry's
        /// default is a boxed int 0, not a value of the enum type. Array and IValue default to
        /// null.
        /// </summary>
        private static ReadOnlyCollection<ValueTypeInfo> s_valueTypes = new ReadOnlyCollection<ValueTypeInfo>(
            new ValueTypeInfo[] {
                new ValueTypeInfo( typeof(bool), true ),
                new ValueTypeInfo( typeof(byte), (byte)0 ),
                new ValueTypeInfo( typeof(sbyte), (sbyte)0 ),
                new ValueTypeInfo( typeof(short), (short)0 ),
                new ValueTypeInfo( typeof(ushort), (ushort)0 ),
                new ValueTypeInfo( typeof(int), 0 ),
                new ValueTypeInfo( typeof(uint), 0u ),
                new ValueTypeInfo( typeof(long), 0L ),
                new ValueTypeInfo( typeof(ulong), 0UL ),
                new ValueTypeInfo( typeof(char), '\0' ),
                new ValueTypeInfo( typeof(double), 0.0 ),
                new ValueTypeInfo( typeof(float), 0.0f ),
                new ValueTypeInfo( typeof(Enum), 0 ),
                new ValueTypeInfo( typeof(string), "" ),
                new ValueTypeInfo( typeof(Array), null ),
                new ValueTypeInfo( typeof(Vector2), new Vector2() ),
                new ValueTypeInfo( typeof(Vector3), new Vector3() ),
                new ValueTypeInfo( typeof(Vector4), new Vector4() ),
                new ValueTypeInfo( typeof(Rotation), new Rotation() ),
                new ValueTypeInfo( typeof(Transform), new Transform() ),
                new ValueTypeInfo( typeof(Matrix3), new Matrix3() ),
                new ValueTypeInfo( typeof(ColorRGBA), new ColorRGBA() ),
                new ValueTypeInfo( typeof(ColorRGB), new ColorRGB() ),
                new ValueTypeInfo( typeof(ColorRGB), new ColorRGB() ),
                new ValueTypeInfo( typeof(Uniform), new Uniform("Name", true) ),
                new ValueTypeInfo( typeof(Rectangle), new Rectangle() ),
                new ValueTypeInfo( typeof(Reference), Reference.Null ),
                new ValueTypeInfo( typeof(TypeReference), new TypeReference(typeof(int)) ),
                new ValueTypeInfo( typeof(IValue), null ) } );

        /// <summary>
        /// Pairs a type with its default. The same DefaultValue object is handed out on every
        /// lookup of that entry.
        /// </summary>
        public class ValueTypeInfo
        {
            public readonly Type Type;
            public readonly Object DefaultValue;

            public ValueTypeInfo(Type type, Object defaultValue)
            {
                Type = type;
                DefaultValue = defaultValue;
            }
        }

        /// <summary>
        /// Reflection's IsAssignableFrom does no numeric widening, so int matches only the int
        /// entry, not long or double. Example: int[] is valid through Array, and any enum through
        /// Enum.
        /// </summary>
        public static bool IsValidValueType(Type type)
        {
            foreach (ValueTypeInfo info in ValueType.ValueTypes)
            {
                if (info.Type.IsAssignableFrom(type))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsValue(Type type)
        {
            return typeof(IValue).IsAssignableFrom( type );
        }

        public static bool IsCollectionValue(Type type)
        {
            return typeof(System.Collections.ICollection).IsAssignableFrom( type );
        }

        /// <summary>
        /// Simply the negation of IsMutableValue, so any type not implementing IMutableValue counts
        /// as immutable, including int and string.
        /// </summary>
        public static bool IsImmutableValue(Type type)
        {
            return ! IsMutableValue( type );
        }

        public static bool IsMutableValue(Type type)
        {
            return typeof(IMutableValue).IsAssignableFrom( type );
        }

        public static bool IsReferenceValue(Type type)
        {
            return typeof(Reference).IsAssignableFrom( type );
        }

        public static ReadOnlyCollection<ValueTypeInfo> ValueTypes
        {
            get
            {
                return ValueType.s_valueTypes;
            }
        }

        /// <summary>
        /// Reference types return Reference.Null. Other IValue types get a new instance by full
        /// name from their own assembly, which needs a public parameterless constructor, so the
        /// table's IValue entry is never reached here. Anything else falls through to the table,
        /// which throws InvalidValueTypeException for unlisted types.
        /// </summary>
        public static Object GetDefaultValue(Type type)
        {
            if (ValueType.IsReferenceValue(type))
            {
                return Reference.Null;
            }
            else if (ValueType.IsValue(type))
            {
                return type.Assembly.CreateInstance(type.FullName);
            }
            else
            {
                return ValueType.GetValueTypeInfo(type).DefaultValue;
            }
        }

        /// <summary>
        /// First assignable entry wins, so a subclass of a listed type gets its base's entry and
        /// default.
        /// </summary>
        public static ValueTypeInfo GetValueTypeInfo(Type type)
        {
            foreach ( ValueTypeInfo info in ValueType.ValueTypes )
            {
                if ( info.Type.IsAssignableFrom( type ) )
                {
                    return info;
                }
            }

            throw new InvalidValueTypeException( type.FullName );
        }

        /// <summary>
        /// Both arguments must be non-null, since GetType is called on each. They must have exactly
        /// the same runtime type, so a subclass is rejected, and that type must implement
        /// IMutableValue.
        /// </summary>
        public static void Assign( Object target, Object source )
        {
            if ( target.GetType() != source.GetType() )
            {
                throw new InvalidOperationException( "Target and source are not the same type" );
            }
            if ( ! IsMutableValue( target.GetType() ) )
            {
                throw new InvalidOperationException( "Type is not mutable" );
            }
            ( ( IMutableValue )target ).Assign( ( IMutableValue )source );
        }
    }
}
