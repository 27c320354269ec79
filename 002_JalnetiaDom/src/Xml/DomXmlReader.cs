/*
 * Reads a schema-validated XML scene document into the in-memory model: a Document holding head
 * data and a list of application, composite node, interface and resource definitions, each with
 * scene graphs of node instances, properties and typed values. Read builds a validating XmlReader
 * and calls readRoot, which walks Head and then each top-level definition. The read methods
 * recurse down the element tree, each consuming its own element from one shared XmlReader and
 * leaving it on the node that follows. Typed values are decoded either from dedicated element
 * names or from a type attribute; unknown type names are resolved through the assembly references
 * and the Using namespaces collected from Head. A stack of begin locations and an optional end
 * location let SetBeginEnd record each object's source line and column.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Xml;
using Jalnetia.Dom;
using System.Text.RegularExpressions;
using Jalnetia.Math;
using Jalnetia.Graphics;
using Jalnetia.Core;
using Jalnetia.Core.Visuals;
using Jalnetia.Timing;
using Jalnetia.Reflection;
using System.Globalization;

namespace Jalnetia.Dom.Xml
{
    /// <summary>
    /// Reader class to read a file in XML format and convert it to an object model.
    /// </summary>
    public class DomXmlReader
    {
        /// <summary>
        /// Initializes a new instance of the DomXmlReader class with the specified XML reader.
        /// </summary>
        /// <param name="reader">The XML reader to parse the file.</param>
        public DomXmlReader(XmlReader reader, IEnumerable<string> assemblyReferences,
            IEnumerable<string> assemblySearchPaths)
        {
            // The XmlReader is shared by all read methods. They expect it on the element they
            // handle and leave it past that element, which is what lets the loops test NodeType ==
            // Element to find the next sibling.
            this.reader = reader;
            // AddRange copies the given names into this reader's own lists, so later changes to
            // the caller's collections do not reach type resolution; a null argument throws
            // ArgumentNullException.
            m_assemblyReferences.AddRange(assemblyReferences);
            m_assemblySearchPaths.AddRange(assemblySearchPaths);
        }

        /// <summary>
        /// Gets or sets a filename information to be added to read document object model. Use
        /// this for debugging purpose only.
        /// </summary>
        public string Filename
        {
            get
            {
                // This name is stamped into every FileLocation built by GetCurrentLocation. Read()
                // never sets it, so locations produced on that path carry the empty default.
                return m_filename;
            }
            set
            {
                m_filename = value;
            }
        }

        /// <summary>
        /// Reads start element only if the element is not an empty element. If the element is empty
        /// go to next element.
        /// </summary>
        /// <param name="elementName"> localname of the element to read</param>
        protected void readElement(string elementName)
        {
            // trivial case where the element is empty in the file
            if (reader.NodeType == XmlNodeType.Element && reader.Name == elementName)
            {
                // An empty element has no end tag, so ReadStartElement alone consumes it; the scan
                // below would otherwise run on into the content that follows.
                if (reader.IsEmptyElement)
                {
                    reader.ReadStartElement(elementName);
                    return;
                }
            }
            
            reader.ReadStartElement(elementName);
            // Skips every node inside the element and stops at the first end tag with the same
            // name, which ReadEndElement then consumes. readCompositeDef uses this to discard a
            // Meta element.
            while (!(this.reader.NodeType == XmlNodeType.EndElement && this.reader.Name.Equals(elementName)))
            {
                this.reader.Read();
            }
            this.reader.ReadEndElement();
        }

        /// <summary>
        /// Converts a string to an instance of pt by trying, in order, the type's TypeConverter, a
        /// public static Parse(string, IFormatProvider) called with the invariant culture, and a
        /// public static Parse(string). The first that applies gives the result. If none applies an
        /// InvalidOperationException is raised, which ValueObjectFromString turns into an
        /// XmlReadException.
        /// </summary>
        private object GenericParse(Type pt, string value)
        {
            object val = null;

            try
            {
                TypeConverter converter = TypeDescriptor.GetConverter(pt);
                // A converter that cannot take strings is passed over rather than treated as an
                // error. ConvertFromInvariantString keeps number formats independent of the
                // machine culture, so the decimal separator is always '.'.
                if (converter.CanConvertFrom(typeof(string)))
                {
                    val = converter.ConvertFromInvariantString(value);
                    return val;
                }
            }
            catch (NotSupportedException)
            {
                // happens alot
            }
    
            // check to see if the object has a Parse() method taking a format provider
            bool parsed = false;
            try
            {
                // InvokeMember throws MissingMethodException when no public static Parse matches
                // the two-argument call; that case drops through to the one-argument form. An
                // exception thrown inside a Parse that does exist comes back wrapped in
                // TargetInvocationException and is not caught here.
                val = pt.InvokeMember("Parse", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static, null, null, new object[] { value, CultureInfo.InvariantCulture });
                parsed = true;
            }
            catch (MissingMethodException)
            {
                // happens all the time, just eat it.
            }
                
            // fall back to a Parse() method taking only the string
            if (!parsed)
            {
                try
                {
                    // Same lookup with only the string argument, for types whose Parse takes no
                    // format provider.
                    val = pt.InvokeMember("Parse", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static, null, null, new object[] { value });
                    parsed = true;
                }
                catch (MissingMethodException)
                {
                    // happens all of the time
                }
            }
    
            if (!parsed)
            {
                throw new InvalidOperationException("Unable to set property because type do not support Parse.");
            }
    
            return val;
        }

        /// <summary>
        /// From known types convert the string to value.
        /// </summary>
        /// <param name="type"> String type representation</param>
        /// <param name="valueStr">string where the value is kept</param>
        /// <returns></returns>
        protected object ValueObjectFromString(string type, string valueStr)
        {
            object val = null;
            Type t = null;

            // Primitive types are accepted under both their framework name and their C# keyword,
            // e.g. 'System.Int32' and 'int'. Each is converted with Convert.ChangeType under the
            // invariant culture, so type 'float' with '2.5' yields the boxed float 2.5f. An
            // out-of-range value such as '300' for byte throws OverflowException.
            switch (type)
            {
            case "System.Boolean":
            case "bool":
                return Convert.ChangeType(valueStr, System.TypeCode.Boolean, CultureInfo.InvariantCulture);
            case "System.Byte":
            case "byte":
                return Convert.ChangeType(valueStr, System.TypeCode.Byte, CultureInfo.InvariantCulture);
            case "System.SByte":
            case "sbyte":
                return Convert.ChangeType(valueStr, System.TypeCode.SByte, CultureInfo.InvariantCulture);
            case "System.Char":
            case "char":
                // Converting a string to Char needs exactly one character: 'a' gives 'a', while an
                // empty string or 'ab' throws FormatException.
                return Convert.ChangeType(valueStr, System.TypeCode.Char, CultureInfo.InvariantCulture);
            case "System.Decimal":
            case "decimal":
                return Convert.ChangeType(valueStr, System.TypeCode.Decimal, CultureInfo.InvariantCulture);
            case "System.Double":
            case "double":
                return Convert.ChangeType(valueStr, System.TypeCode.Double, CultureInfo.InvariantCulture);
            case "System.Single":
            case "float":
                return Convert.ChangeType(valueStr, System.TypeCode.Single, CultureInfo.InvariantCulture);
            case "System.Int32":
            case "int":
                return Convert.ChangeType(valueStr, System.TypeCode.Int32, CultureInfo.InvariantCulture);
            case "System.UInt32":
            case "uint":
                return Convert.ChangeType(valueStr, System.TypeCode.UInt32, CultureInfo.InvariantCulture);
            case "System.Int64":
            case "long":
                return Convert.ChangeType(valueStr, System.TypeCode.Int64, CultureInfo.InvariantCulture);
            case "System.UInt64":
            case "ulong":
                return Convert.ChangeType(valueStr, System.TypeCode.UInt64, CultureInfo.InvariantCulture);
            case "System.Int16":
            case "short":
                return Convert.ChangeType(valueStr, System.TypeCode.Int16, CultureInfo.InvariantCulture);
            case "System.UInt16":
            case "ushort":
                return Convert.ChangeType(valueStr, System.TypeCode.UInt16, CultureInfo.InvariantCulture);
            case "System.String":
            case "string":
                return valueStr;
            default:
                {
                    try
                    {
                        // Any other name is resolved as a type through the assembly references,
                        // the search paths and m_usingList, which holds the Using entries readHead
                        // has added so far, or null if none were read.
                        Jalnetia.Reflection.TypeResolver resolver = new Jalnetia.Reflection.TypeResolver(Jalnetia.Reflection.TypeResolver.AsmLoadContext.Execution, this.m_assemblyReferences, m_assemblySearchPaths, m_usingList);
                        t = resolver.Resolve(type);
                    }
                    catch (TypeResolveException e)
                    {
                        // A name that cannot be resolved is reported as an XmlReadException that
                        // keeps the resolver's exception as its inner exception.
                        throw new XmlReadException("Value of specified Type cannot be found.", e);
                    }
                }
                break;
            }

            // Enums go through Enum.Parse, which here is case-sensitive and accepts a member name,
            // a number, or comma-separated names that are OR-ed together, e.g. 'Read, Write'.
            if (t.IsEnum)
            {
                val = Enum.Parse(t, valueStr);
            }
            else
            {
                try
                {
                    // Every other resolved type is handed to GenericParse; its
                    // InvalidOperationException becomes an XmlReadException.
                    val = GenericParse(t, valueStr);
                } 
                catch(InvalidOperationException e)
                {
                    throw new XmlReadException("Unable to parse value", e);
                }
            }

            return val;
        }

        /// <summary>
        /// Read a Value element where its type attribute declares what type it is.
        /// </summary>
        /// <returns>the value element as an object</returns>
        protected object readValue(SceneGraphInstance sg)
        {
            // The type attribute picks the decoder. It has to be read before any
            // ReadElementContentAs call, because those consume the element together with its
            // attributes.
            String valueType = this.reader.GetAttribute("type");

            object val = null;
            // Known type names are read like the element of the same name in
            // readPropertyValueValue, except that the attributes sit on the Value element itself;
            // e.g. type='Vector3Value' reads x, y and z from the Value element.
            switch (valueType)
            {
                case "ReferenceValue":
                    val = readReference(sg);
                    break;
                case "StringValue":
                    val = reader.ReadElementContentAsString();
                    break;
                case "Int32Value":
                    val = reader.ReadElementContentAsInt();
                    break;
                case "BoolValue":
                     val = reader.ReadElementContentAsBoolean();
                    break;
                case "FloatValue":
                     val = reader.ReadElementContentAsFloat();
                    break;
                case "DoubleValue":
                     val = reader.ReadElementContentAsDouble();
                    break;
                case "Vector2Value":
                    val = readVector2();
                    break;
                case "Vector3Value":
                    val = readVector3();
                    break;
                case "Vector4Value":
                    val = readVector4();
                    break;
                case "RotationValue":
                    val = readRotation();
                    break;
                case "Matrix2Value":
                    val = readMatrix2();
                    break;
                case "Matrix3Value":
                    val = readMatrix3();
                    break;
                case "Matrix4Value":
                    val = readMatrix4();
                    break;
                case "QuaternionValue":
                    val = readQuaternion();
                    break;
                case "TransformValue":
                    val = readTransform();
                    break;
                case "ColorRGBValue":
                    val = readColorRGB();
                    break;
                case "ColorRGBAValue":
                    val = readColorRGBA();
                    break;
                case "UniformValue":
                    val = readUniform(sg);
                    break;
                case "TypeReferenceValue":
                {
                    // The element text is kept as a type name inside a TypeReference.
                    string typename = reader.ReadElementContentAsString();
                    val = new TypeReference(typename);
                }
                break;
                default:
                {
                    // Any other type attribute is taken as a type name and decoded from the
                    // element text by ValueObjectFromString, e.g. type='int' with text 42 gives a
                    // boxed int 42.
                    string attr = reader.ReadElementContentAsString();
                    val = ValueObjectFromString(valueType, attr);
                }
                break;
            }

            // A null result from any branch is reported as an unsupported value type through the
            // resource message.
            if (val == null)
            {
                throw new System.NotImplementedException(String.Format(Properties.Resources.ValueTypeNotSupported, valueType));
            }

            return val;
        }

        /// <summary>
        /// Read an element String as Matrix4 where each number is separated by a whitespace.
        /// </summary>
        /// <returns> a Matrix4 </returns>
        protected Matrix4 readMatrix4()
        {
            // The text is trimmed before splitting on runs of whitespace, so leading or trailing
            // spaces do not produce empty items. Items are taken row by row: item i*4+j goes to
            // row i, column j, so in '1 0 0 5 0 1 0 6 ...' the 5 lands in e[0,3] and the 6 in
            // e[1,3]. Fewer than sixteen items throws IndexOutOfRangeException; extra items are
            // ignored.
            string str = reader.ReadElementContentAsString();
            str = str.Trim();
            String[] items = Regex.Split(str, @"\s+");

            double[,] e = new double[4, 4];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    e[i, j] = Double.Parse(items[i * 4 + j], CultureInfo.InvariantCulture.NumberFormat);
                }
            }

            return new Matrix4(e);
        }

        /// <summary>
        /// Read an element String as Matrix2 where each number is separated by a whitespace.
        /// </summary>
        /// <returns> a Matrix2 </returns>
        protected Matrix2 readMatrix2()
        {
            // Same layout as readMatrix4 with four items: '1 2 3 4' gives row 0 = (1, 2) and row 1
            // = (3, 4).
            string str = reader.ReadElementContentAsString();
            str = str.Trim();
            String[] items = Regex.Split(str, @"\s+");

            double[,] e = new double[2, 2];
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    e[i, j] = Double.Parse(items[i * 2 + j], CultureInfo.InvariantCulture.NumberFormat);
                }
            }

            return new Matrix2(e);
        }


        /// <summary>
        /// Read an element String as Matrix3 where each number is separated by a whitespace.
        /// </summary>
        /// <returns> a Matrix3 </returns>
        protected Matrix3 readMatrix3()
        {
            // Same layout with nine items; item i*3+j goes to row i, column j, so item 5 fills row
            // 1, column 2.
            string str = reader.ReadElementContentAsString();
            str = str.Trim();
            String[] items = Regex.Split(str, @"\s+");

            double[,] e = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    e[i, j] = Double.Parse(items[i * 3 + j], CultureInfo.InvariantCulture.NumberFormat);
                }
            }

            return new Matrix3(e);
        }

        /// <summary>
        /// Read a vector two element with two double-type attributes x,y.
        /// </summary>
        /// <returns>a Vector2 object</returns>
        protected Vector2 readVector2()
        {
            // The attributes are parsed while the reader is still on the start tag. A missing
            // attribute passes null to Double.Parse, which throws ArgumentNullException.
            // ReadStartElement then moves past the element, which is expected to be empty.
            Vector2 value = new Vector2(Double.Parse(this.reader.GetAttribute("x"), CultureInfo.InvariantCulture.NumberFormat),
                    Double.Parse(this.reader.GetAttribute("y"), CultureInfo.InvariantCulture.NumberFormat));
            reader.ReadStartElement();
            return value;
        }

        /// <summary>
        /// Read a vector three element with three double-type attributes x,y amd z.
        /// </summary>
        /// <returns>a Vector3 object</returns>
        protected Vector3 readVector3()
        {
            // Same pattern with x, y and z. This is also the reader for the Axis, Translation and
            // Scale children handled by readRotation and readTransform.
            Vector3 value = new Vector3(Double.Parse(this.reader.GetAttribute("x"), CultureInfo.InvariantCulture.NumberFormat),
                    Double.Parse(this.reader.GetAttribute("y"), CultureInfo.InvariantCulture.NumberFormat),
                    Double.Parse(this.reader.GetAttribute("z"), CultureInfo.InvariantCulture.NumberFormat));
            reader.ReadStartElement();

            return value;
        }

        /// <summary>
        /// Read a vector four element with four double-type attributes x,y,z, and w.
        /// </summary>
        /// <returns>a Vector4 object</returns>
        protected Vector4 readVector4()
        {
            // Same pattern with a fourth attribute, w.
            Vector4 value = new Vector4(Double.Parse(this.reader.GetAttribute("x"), CultureInfo.InvariantCulture.NumberFormat),
                    Double.Parse(this.reader.GetAttribute("y"), CultureInfo.InvariantCulture.NumberFormat),
                    Double.Parse(this.reader.GetAttribute("z"), CultureInfo.InvariantCulture.NumberFormat),
                    Double.Parse(this.reader.GetAttribute("w"), CultureInfo.InvariantCulture.NumberFormat));
            reader.ReadStartElement();
            return value;
        }

        /// <summary>
        /// Read a Rotation object with children element Axis and Angle.
        /// </summary>
        /// <returns>Rotation object</returns>
        protected Rotation readRotation()
        {
            string axisXStr = this.reader.GetAttribute("x");
            string axisYStr = this.reader.GetAttribute("y");
            string axisZStr = this.reader.GetAttribute("z");
            string angleStr = this.reader.GetAttribute("angle");

            double axisX = axisXStr != null ? XmlConvert.ToDouble(axisXStr) : 0.0;
            double axisY = axisYStr != null ? XmlConvert.ToDouble(axisYStr) : 0.0;
            double axisZ = axisZStr != null ? XmlConvert.ToDouble(axisZStr) : 0.0;
            double angle = angleStr != null ? XmlConvert.ToDouble(angleStr) : 0.0;

            Vector3 axis = new Vector3(axisX, axisY, axisZ);


            // An empty element can only carry attribute values, so the rotation is built from them
            // at once.
            if (this.reader.IsEmptyElement)
            {
                reader.ReadStartElement();// an empty element
                return new Rotation(axis, angle);
            }

            reader.ReadStartElement();
            // Axis and Angle children, in any order, overwrite the attribute values, and a later
            // duplicate wins. For example x='1' with a child Angle of 1.57 gives axis (1,0,0) and
            // angle 1.57.
            while (this.reader.NodeType == XmlNodeType.Element)
            {
                // children could be any of these
                switch (this.reader.Name)
                {
                    case "Axis":
                        axis = readVector3();
                        break;
                    case "Angle":
                        angle = reader.ReadElementContentAsDouble();
                        break;
                }
            }

            reader.ReadEndElement();

            return new Rotation(axis, angle);
        }

        /// <summary>
        /// Read a Quaternion with four attributes s,x,y,and z.
        /// </summary>
        /// <returns>Quaternion object</returns>
        protected Quaternion readQuaternion()
        {
            // The scalar part s goes to the constructor first, then x, y and z. All four
            // attributes are required.
            Quaternion q = new Quaternion(
                Double.Parse(this.reader.GetAttribute("s"), CultureInfo.InvariantCulture.NumberFormat),
                Double.Parse(this.reader.GetAttribute("x"), CultureInfo.InvariantCulture.NumberFormat),
                Double.Parse(this.reader.GetAttribute("y"), CultureInfo.InvariantCulture.NumberFormat),
                Double.Parse(this.reader.GetAttribute("z"), CultureInfo.InvariantCulture.NumberFormat));
            reader.ReadStartElement();
            return q;
        }

        /// <summary>
        /// Read a Transform object with children elements.
        /// </summary>
        /// <returns>Transform object</returns>
        protected Transform readTransform()
        {
            // These values are used for children that are absent: zero translation, default
            // rotations, unit scale (1,1,1) and no mirroring.
            Vector3 translation = new Vector3();
            Rotation rotation = new Rotation();
            Vector3 scale = new Vector3(1.0, 1.0, 1.0);
            Rotation scaleOrientation = new Rotation();
            bool mirrored = false;

            // An empty element gets Transform's parameterless constructor rather than the values
            // set above.
            if (this.reader.IsEmptyElement)
            {
                reader.ReadStartElement();// an empty element
                return new Transform();
            }

            reader.ReadStartElement();
            // Children may come in any order, and a repeated child overwrites the earlier one.
            while (this.reader.NodeType == XmlNodeType.Element)
            {

                switch (this.reader.Name)
                {
                    // children elements could be any of these
                    case "Translation":
                        translation = readVector3();
                        break;
                    case "Rotation":
                        rotation = readRotation();
                        break;
                    case "ScaleOrientation":
                        scaleOrientation = readRotation();
                        break;
                    case "Scale":
                        scale = readVector3();
                        break;
                    case "Mirrored":
                        // Boolean content follows XML syntax, so true, false, 1 and 0 are
                        // accepted.
                        mirrored = reader.ReadElementContentAsBoolean();
                        break;
                }
            }

            reader.ReadEndElement();
            return new Transform(translation, rotation, scale, scaleOrientation, mirrored);
        }

        /// <summary>
        /// Read a ColorRGB with three attributes red, green, blue.
        /// </summary>
        /// <returns>ColorRGB object</returns>
        protected ColorRGB readColorRGB()
        {

            // Channels are parsed as floats with the invariant culture. All three attributes are
            // required and are passed on without range checks here.
            ColorRGB c = new ColorRGB(
                        float.Parse(this.reader.GetAttribute("red"), CultureInfo.InvariantCulture.NumberFormat),
                        float.Parse(this.reader.GetAttribute("green"), CultureInfo.InvariantCulture.NumberFormat),
                        float.Parse(this.reader.GetAttribute("blue"), CultureInfo.InvariantCulture.NumberFormat)
                        );
            reader.ReadStartElement();
            return c;
        }

        /// <summary>
        /// Read a ColorRGBA with four attributes red, green, blue, and alpha.
        /// </summary>
        /// <returns>ColorRGBA object</returns>
        protected ColorRGBA readColorRGBA()
        {
            // Same as readColorRGB plus a required alpha attribute.
            ColorRGBA c = new ColorRGBA(
                        float.Parse(this.reader.GetAttribute("red"), CultureInfo.InvariantCulture.NumberFormat),
                        float.Parse(this.reader.GetAttribute("green"), CultureInfo.InvariantCulture.NumberFormat),
                        float.Parse(this.reader.GetAttribute("blue"), CultureInfo.InvariantCulture.NumberFormat),
                        float.Parse(this.reader.GetAttribute("alpha"), CultureInfo.InvariantCulture.NumberFormat)
                        );

            reader.ReadStartElement();
            return c;
        }

        /// <summary>
        /// Read a Uniform object with children element which value of types belong to GLSLType.
        /// </summary>
        /// <returns>Uniform object</returns>
        protected Uniform readUniform(SceneGraphInstance sg)
        {
            // name is null when the attribute is absent and is passed on unchanged.
            String name = this.reader.GetAttribute("name");
            // On a Value element the type attribute names the value type, not the GLSL type.
            String typeString = this.reader.Name == "Value" ? null : this.reader.GetAttribute("type");

            // The name and type attributes are read first, because ReadStartElement moves the
            // reader off them. The element is a UniformValue, or a Value of that type.
            reader.ReadStartElement();

            // Every child is decoded by readPropertyValueValue, so a uniform can hold nodes,
            // references or any of the value element kinds.
            List<object> l = new List<object>();
            while (this.reader.NodeType == XmlNodeType.Element)
            {
                object value = readPropertyValueValue(sg);
                l.Add(value);
            }
 
            reader.ReadEndElement();

            // With no children there is no value to store and no runtime type to infer a GLSL type
            // from, so the element is rejected.
            if (l.Count == 0)
            {
                throw new XmlReadException("Uniform must contain children elements");
            }

            // An explicit type attribute is parsed as a GLSLType member name, case-sensitive.
            // Otherwise the type comes from the runtime type of the first child, so with several
            // children the first one decides.
            GLSLType t = GLSLType.None;
            if (typeString != null && typeString.Length > 0)
            {
                t = (GLSLType)Enum.Parse(typeof(GLSLType), typeString);
            }
            else
            {
                t = Uniform.MapGLSLTypeFromType(l[0].GetType());
            }

            // A single child is stored as a single value; two or more are stored as an object
            // array, e.g. three FloatValue children give an object[] of three floats.
            if (l.Count == 1)
                return new Uniform(name, t, l[0]);
            return new Uniform(name, t, l.ToArray());
        }

        /// <summary>
        /// Read a Rectangle with its attributes defining x, y, width, and height.
        /// </summary>
        /// <returns>Rectangle</returns>
        protected Rectangle readRectangle()
        {
            Rectangle rect = new Rectangle(
                XmlConvert.ToDouble(this.reader.GetAttribute("x")),
                XmlConvert.ToDouble(this.reader.GetAttribute("y")),
                XmlConvert.ToDouble(this.reader.GetAttribute("width")),
                XmlConvert.ToDouble(this.reader.GetAttribute("height")));
            reader.ReadStartElement();
            return rect;
        }

        /// <summary>
        /// Splits a node's reference attribute on commas for readPropertyValueValue and
        /// readNodeChildElements. Null stays null and an empty string gives an empty array. Items
        /// keep their surrounding spaces, so 'A, B' gives 'A' and ' B', whereas readReference trims
        /// each item.
        /// </summary>
        private static string[] ParseRefType(string type)
        {
            if (type == null)
                return null;

            if (type.Length > 0)
            {
                return Regex.Split(type, @",");
            }

            return new String[0];
        }

        /// <summary>
        /// Read a element defining a reference to a node in the scene.
        /// </summary>
        /// <returns>ReferenceInstance</returns>
        protected ReferenceInstance readReference(SceneGraphInstance sg)
        {
            // On a Value element the type attribute names the value type, not the reference types.
            string valueType = this.reader.Name == "Value" ? null : this.reader.GetAttribute("type");
            // Trimming the whole list lets a blank type attribute count as no types.
            if (valueType != null)
                valueType = valueType.Trim();
            else
                valueType = "";

            // target is null when the attribute is absent; the reference is still created with a
            // null Target.
            string value = this.reader.GetAttribute("target");
            ReferenceInstance  reference = new ReferenceInstance();
            reference.Target = value;

            if (valueType.Length > 0)
            {
                // Each comma-separated type is trimmed before it is added, e.g. ' A , B ' adds 'A'
                // and 'B'.
                String[] items = Regex.Split(valueType, @",");
                for (int i=0;i<items.Length;i++)
                {
                    reference.Type.Add(items[i].Trim());
                }
            }

            // The attributes must be read before this check, because ReadStartElement moves the
            // reader off them. The element is a ReferenceValue, or a Value of that type.
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();// an empty element
                return reference;
            }

            // A non-empty reference can carry its target node inline as a child element instead of
            // through the target attribute.
            reader.ReadStartElement();
            NodeInstance nodeInstance = tryReadNodeInstance(sg);
            if (nodeInstance != null)
            {
                // A node child together with a non-empty target attribute is rejected, since the
                // reference would then name two targets. An empty target attribute is allowed next
                // to a child.
                if (value != null && value.Length > 0)
                {
                    throw new XmlReadException("Both target and child is ambiguous.");
                }
                reference.TargetInstance = nodeInstance;
            }
            reader.ReadEndElement();

            return reference;
        }

        /// <summary>
        /// Same as the overload below, for callers that have no use for the node's reference
        /// attribute.
        /// </summary>
        protected NodeInstance tryReadNodeInstance(SceneGraphInstance sg)
        {
            string reftype;
            return tryReadNodeInstance(sg, out reftype);
        }

        /// <summary>
        /// (void) -> descendant of NodeInstance
        /// Read a child element that is a form of a NodeInstance class.
        /// </summary>
        /// <returns></returns>
        protected NodeInstance tryReadNodeInstance(SceneGraphInstance sg, out string reftype)
        {
            // reftype stays null unless the node element carries a reference attribute. When the
            // current element is not a node element the method returns null without moving the
            // reader, and callers fall back to their own switch.
            reftype = null;

            NodeInstance nodeInstance = null;

            // The begin location is pushed before the element is read, so SetBeginEnd stamps the
            // node with the start of its own element. The pop below runs on every path that does
            // not throw, which keeps the stack balanced.
            PushBeginLocation();


            // Node takes its runtime type from its type attribute, Route builds a
            // RouteNodeInstance, and the named tags map to fixed runtime types in readSpecialNode.
            switch (this.reader.Name)
            {
                case "Node":
                    nodeInstance = readNode(sg, out reftype);
                    break;
                case "Route":
                    nodeInstance = readRouteNode(sg);
                    break;
                case "Group":
                case "Transform":
                case "Object":
                case "Shape":
                case "Mesh":
                case "Texture":
                case "DirectionalLight":
                case "PointLight":
                case "SpotLight":
                case "Box":
                case "Cone":
                case "Cylinder":
                case "HeightField":
                case "Sphere":
                case "GLSLMaterial":
                case "Shader":
                case "Switch":
                case "Billboard":
                case "LevelOfDetail":
                case "Material":
                case "Camera":
                case "Viewport":
                    nodeInstance = readSpecialNode(sg, this.reader.Name, out reftype);
                    break;
            }

            // SetBeginEnd runs after the element has been consumed, so the block end is the reader
            // position just past it.
            if (nodeInstance != null) SetBeginEnd(nodeInstance);
            PopBeginLocation();

            return nodeInstance;
        }

        protected object readPropertyValueValue(SceneGraphInstance sg)
        {
            object value = null;
            string reftype;

            // trivial case, where instance of a node is directly
            // the child, no reference, no property value
            value = tryReadNodeInstance(sg, out reftype);
            // A node with a reference attribute is returned wrapped in a ReferenceInstance with
            // source Instance and the comma-split types, rather than as the bare node.
            if (value != null)
            {
                if (reftype == null)
                    return value;

                string[] types = ParseRefType(reftype);
                ReferenceInstance reference = new ReferenceInstance(ReferenceInstance.SourceType.Instance, value as NodeInstance, types);
                return reference;
            }

            // The value elements below get their own begin location, which DomObject results are
            // stamped with further down.
            PushBeginLocation();

            switch (this.reader.Name)
            {
                case "Node":
                    value = readNode(sg);
                    break;
                case "Value":
                    value = readValue(sg);
                    break;
                case "ReferenceValue":
                    value = readReference(sg);
                    break;
                case "StringValue": 
                    value = reader.ReadElementContentAsString();
                    break;
                case "Int32Value":
                    value = reader.ReadElementContentAsInt();
                    break;
                case "BoolValue":
                    value = reader.ReadElementContentAsBoolean();
                    break;
                case "FloatValue":
                    value = reader.ReadElementContentAsFloat();
                    break;
                case "DoubleValue":
                    value = reader.ReadElementContentAsDouble();
                    break;
                case "Vector2Value":
                    // Read the same way as readVector2: attributes first, then ReadStartElement
                    // moves past the empty element.
                    value = new Vector2(Double.Parse(this.reader.GetAttribute("x"), CultureInfo.InvariantCulture.NumberFormat),
                        Double.Parse(this.reader.GetAttribute("y"), CultureInfo.InvariantCulture.NumberFormat));
                    reader.ReadStartElement();
                    break;
                case "Vector3Value":
                    value = readVector3();
                    break;
                case "Vector4Value":
                    value = new Vector4(Double.Parse(this.reader.GetAttribute("x"), CultureInfo.InvariantCulture.NumberFormat),
                        Double.Parse(this.reader.GetAttribute("y"), CultureInfo.InvariantCulture.NumberFormat),
                        Double.Parse(this.reader.GetAttribute("z"), CultureInfo.InvariantCulture.NumberFormat),
                        Double.Parse(this.reader.GetAttribute("w"), CultureInfo.InvariantCulture.NumberFormat));
                    reader.ReadStartElement();
                    break;
                case "RotationValue":
                    value = readRotation();
                    break;
                case "Matrix2Value":
                    value = readMatrix2();
                    break;
                case "Matrix3Value":
                    value = readMatrix3();
                    break;
                case "Matrix4Value":
                    value = readMatrix4();
                    break;
                case "QuaternionValue":
                    value = readQuaternion();
                    break;
                case "TransformValue":
                    value = readTransform();
                    break;
                case "ColorRGBValue":
                    value = readColorRGB();
                    break;
                case "ColorRGBAValue":
                    value = readColorRGBA();
                    break;
                case "UniformValue":
                    value = readUniform(sg);
                    break;
                case "RectangleValue":
                    value = readRectangle();
                    break;
                case "TypeReferenceValue":
                {
                    string typename = reader.ReadElementContentAsString();
                    value = new TypeReference(typename);
                    break;
                }
            }

            // Only DomObject results carry source data; plain values such as numbers or vectors
            // get none.
            if (value is DomObject)
                SetBeginEnd(value as DomObject);

            PopBeginLocation();

            return value;
        }

        /// <summary>
        /// Read a Property in a definition with name attribute and child of types Node,Color etc.
        /// </summary>
        /// <param name="node">node in which the Property is declared</param>
        /// <param name="sg">scene graph the read nodes are added to</param>
        protected void readPropertyValue(NodeInstance node, SceneGraphInstance sg)
        {
            // A Property without a name attribute fills the Children property.
            string childrenPropertyName = "Children";

            // Attributes are scanned one by one and only name is used. MoveToElement then returns
            // the reader to the element so that IsEmptyElement and ReadStartElement work on it.
            bool next = this.reader.MoveToFirstAttribute();
            while (next)
            {
                switch (this.reader.Name)
                {
                    case "name":
                        childrenPropertyName = this.reader.Value;
                        break;
                }
                next = this.reader.MoveToNextAttribute();
            }

            this.reader.MoveToElement();

            List<object> valueElementList = new List<object>();

            if (this.reader.IsEmptyElement)
                reader.ReadStartElement("Property");// an empty element
            else
            {
                // All values are collected before the property is touched, so the element is fully
                // consumed even if the assignment below throws.
                reader.ReadStartElement("Property");
                //iterate all children 
                while (this.reader.NodeType == XmlNodeType.Element)
                {
                    object value =  readPropertyValueValue(sg);
                    valueElementList.Add(value);
                }

              reader.ReadEndElement();
            }

            // GetOrCreate returns the named property and creates it if needed. A property that
            // already holds values makes the read fail, so each property can be filled by only one
            // Property element per node. Direct child nodes also land in Children, so an unnamed
            // Property after child nodes throws.
            Property property = node.Properties.GetOrCreate(childrenPropertyName);

            if (property.Value.Count > 0)
            {
                throw new InvalidOperationException(string.Format("Property {0}.{1} already assigned.", node.Name, childrenPropertyName));
            }

            // Values are appended in document order.
            for (int i = 0; i < valueElementList.Count; i++)
            {
                property.AddElement(valueElementList[i]);
            }

        }

        /// <summary>
        /// Read a custom meta from xml.
        /// </summary>
        /// <returns></returns>
        protected CustomMeta readCustomMeta()
        {
            // name is read before the content call, which consumes the element. MoveToContent
            // leaves the reader where it is when it already stands on the element.
            string name = reader.GetAttribute("name");
            reader.MoveToContent();
            String data = reader.ReadElementContentAsString();
            return new CustomMeta(name, data);
        }

        /// <summary>
        /// Read a child meta element..
        /// </summary>
        protected Meta readMeta(SceneGraphInstance sg, NodeInstance parent)
        {
            reader.ReadStartElement("Meta");

            Meta meta = new Meta();

            // Custom entries are gathered in document order; Description and Icon are skipped
            // whole with reader.Skip.
            while (this.reader.NodeType == XmlNodeType.Element)
            {
                switch (this.reader.Name)
                {
                    case "Custom":
                        CustomMeta c = readCustomMeta();
                        meta.CustomMeta.Add(c);
                        break;
                    case "Description":
                    case "Icon":
                        reader.Skip();
                        break;
                }

            }

            reader.ReadEndElement();

            return meta;
        }

        /// <summary>
        /// Read child elements of a node: Meta, Property, Node, ReferenceValue.
        /// </summary>
        protected void readNodeChildElements(SceneGraphInstance sg, NodeInstance parent)
        {
            // Loops over sibling elements until an end tag stops it. Node children are added to
            // the parent's Children property in document order, wrapped in a ReferenceInstance
            // when they carry a reference attribute.
            while (this.reader.NodeType == XmlNodeType.Element)
            {
                string reftype;
                NodeInstance child = tryReadNodeInstance(sg, out reftype);
                if (child != null)
                {
                    Property childrenProperty = parent.Properties.GetOrCreate("Children");
                    if (reftype != null)
                    {
                        String[] types = ParseRefType(reftype);
                        ReferenceInstance reference = new ReferenceInstance(ReferenceInstance.SourceType.Instance, child, types);
                        childrenProperty.AddElement(reference);
                    }
                    else
                    {
                        childrenProperty.AddElement(child);
                    }
                }
                else
                {
                    switch (this.reader.Name)
                    {
                        // A later Meta element replaces an earlier one on the parent.
                        case "Meta":
                            Meta m = readMeta(sg, parent);
                            parent.Meta = m;
                            break;
                        case "Property":
                            readPropertyValue(parent, sg);
                            break;
                        case "Node":
                           child = readNode(sg);
                            Property cprop = parent.Properties.GetOrCreate("Children");
                            cprop.AddElement(child);
                            break;
                        // A ReferenceValue child is appended to Children alongside the node
                        // children, keeping document order.
                        case "ReferenceValue":
                            ReferenceInstance reference = readReference(sg);
                            Property prop = parent.Properties.GetOrCreate("Children");
                            prop.AddElement(reference);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Read a special Node : like Group,Transform,... restricted to know Nodes
        /// </summary>
        /// <param name="sg">scene graph instance</param>
        /// <param name="type">type name string</param>
        /// <returns>Created instance for the type</returns>
        protected NodeInstance readSpecialNode(SceneGraphInstance sg, string type)
        {
            string reftype;
            // Discards the reference attribute read by the overload below.
            return  readSpecialNode(sg, type, out reftype);
        }

        /// <summary>
        /// Read the scene graph action restricted to know Node
        /// </summary>
        /// <param name="sg">scene graph instance</param>
        /// <param name="type">type name string</param>
        /// <param name="reftype">reference type attribute</param>
        ///  <returns></returns>
        protected NodeInstance readSpecialNode(SceneGraphInstance sg, string type, out string reftype)
        {
            // Missing name and id become empty strings. reftype stays null when the reference
            // attribute is absent, which callers treat as a plain child.
            String name = this.reader.GetAttribute("name");
            String id = this.reader.GetAttribute("id");
            reftype = reader.GetAttribute("reference");

            if (name == null)
                name = "";
            if (id == null)
                id = "";
            
            string runtimeTypeName;
            
            // Maps the element name to a runtime type name by adding a namespace prefix and a Node
            // suffix: Group gives Jalnetia.Core.GroupNode, Sphere gives
            // Jalnetia.Core.Visuals.SphereNode and Viewport gives Jalnetia.Core.ViewportNode. Any
            // name not listed is used as the type name unchanged.
            switch (type)
            {
                case "Group":
                case "Transform":
                case "Object":
                    runtimeTypeName = "Jalnetia.Core." + type + "Node";
                    break;
                case "Shape":
                case "Mesh":
                case "Texture":
                case "DirectionalLight":
                case "PointLight":
                case "SpotLight":
                case "Box":
                case "Cone":
                case "Cylinder":
                case "HeightField":
                case "Sphere":
                case "GLSLMaterial":
                case "Shader":
                case "Switch":
                case "Billboard":
                case "LevelOfDetail":
                case "Material":
                case "Camera":
                    runtimeTypeName = "Jalnetia.Core.Visuals." + type + "Node";
                    break;
                case "Viewport":
                    runtimeTypeName = "Jalnetia.Core." + type + "Node";
                    break;
                default:
                    runtimeTypeName = type;
                    break;
            }

            NodeInstance nodeInstance = new NodeInstance(runtimeTypeName, name);
            nodeInstance.Id = id;
            // The node is added to the scene graph before its children are read, so in sg.Nodes a
            // parent comes before the nodes read inside it.
            sg.Nodes.Add(nodeInstance);

            if (this.reader.IsEmptyElement)
                this.reader.ReadStartElement(type);// an empty element
            else
            {
                // ReadStartElement(type) checks the element name, so type must be the current
                // element's name, as tryReadNodeInstance passes it.
                this.reader.ReadStartElement(type);

                readNodeChildElements(sg, nodeInstance);

                this.reader.ReadEndElement();//read in node object end tag, should be </Group>,</Transform>,.... etc.
            }

            return nodeInstance;
        }

        /// <summary>
        /// Records the reader's current position as the start of the block being read. Each caller
        /// pairs this with PopBeginLocation, and the top of the stack is the innermost element
        /// being read.
        /// </summary>
        protected FileLocation PushBeginLocation()
        {
            FileLocation loc = GetCurrentLocation();
            m_beginLocationStack.Push(loc);
            return loc;
        }

        /// <summary>
        /// Drops the innermost begin location once its element has been stamped.
        /// </summary>
        protected void PopBeginLocation()
        {
            m_beginLocationStack.Pop();
        }

        /// <summary>
        /// Sets a one-shot end location that the next SetBeginEnd uses instead of the current
        /// position.
        /// </summary>
        protected FileLocation StoreEndLocation()
        {
            m_endLocation = GetCurrentLocation();
            return m_endLocation;
        }

        /// <summary>
        /// Stamps a DomObject with its source block. The start is the innermost pushed location, or
        /// the current position when the stack is empty. The end is the stored end location if one
        /// was set, otherwise the current position, which after a read is the node just past the
        /// element.
        /// </summary>
        protected void SetBeginEnd(DomObject o)
        {
            if (o.SourceData == null)
                o.SourceData = new SourceData();

            // was there an explicit start location
            if (m_beginLocationStack.Count > 0)
                o.SourceData.BlockStart = m_beginLocationStack.Peek();
            else
                o.SourceData.BlockStart = GetCurrentLocation();

            // was there an explicit end location
            if (m_endLocation != null)
                o.SourceData.BlockEnd = m_endLocation;
            else
                o.SourceData.BlockEnd = GetCurrentLocation();
            // remove the end so that it is not accidentially reused
            m_endLocation = null;
        }

        /// <summary>
        /// Builds a location from the reader's line information with the Filename value; a reader
        /// that does not implement IXmlLineInfo yields a default FileLocation.
        /// </summary>
        protected FileLocation GetCurrentLocation()
        {
            IXmlLineInfo li = reader as IXmlLineInfo;
            if (li == null)
                return new FileLocation();

            return new FileLocation(m_filename, li.LineNumber, li.LinePosition);
        }

        /// <summary>
        /// (void) -> NodeInstance
        /// Read a node instance from a Node element
        /// </summary>
        /// <returns>The read Node instance</returns>
        protected NodeInstance readNode(SceneGraphInstance sg)
        {
            string reftype;
            // Discards the reference attribute read by the overload below.
            return readNode(sg, out reftype);
        }

         /// <summary>
        /// Read a node instance.
        /// </summary>
        /// <returns>The read Node instance</returns>
        protected NodeInstance readNode(SceneGraphInstance sg, out string reftype)
        {
            // Attributes default to empty strings. type is used as the runtime type name exactly
            // as written, with no namespace added, unlike readSpecialNode.
            String name = "";
            String type = "";
            String id = "";

            reftype = null;

            for (bool next = this.reader.MoveToFirstAttribute(); next; next = this.reader.MoveToNextAttribute())
            {
                switch (this.reader.Name)
                {
                    case "name":
                        name = this.reader.Value;
                        break;
                    case "id":
                        id = this.reader.Value;
                        break;
                    case "type":
                        type = this.reader.Value;
                        break;
                    case "reference":
                        reftype = reader.Value;
                        break;
                }
            }

            // Returns the reader from the last attribute to the element, which IsEmptyElement and
            // ReadStartElement need.
            this.reader.MoveToElement();

            NodeInstance nodeInstance = new NodeInstance(type, name);
            nodeInstance.Id = id;

            // Like readSpecialNode, the node is registered before its children so it precedes them
            // in sg.Nodes.
            sg.Nodes.Add(nodeInstance);

            if (this.reader.IsEmptyElement)
                this.reader.ReadStartElement("Node");// an empty element
            else
            {
                this.reader.ReadStartElement("Node");

                readNodeChildElements(sg, nodeInstance);

                this.reader.ReadEndElement();//read in node object end tag, should be of tag name </Node>
            }


            return nodeInstance;
        }

        /// <summary>
        /// Read a route node instance.
        /// </summary>
        /// <returns>The read Node instance</returns>
        protected NodeInstance readRouteNode(SceneGraphInstance sg)
        {
            // source and target stay null when absent and are passed to RouteNodeInstance
            // unchanged; name and id default to empty strings.
            String name = this.reader.GetAttribute("name");
            String id = this.reader.GetAttribute("id");
            String source = this.reader.GetAttribute("source");
            String target = this.reader.GetAttribute("target");

            if (name == null)
                name = "";
            if (id == null)
                id = "";
            
            // note that it uses RouteNodeInstance instead of NodeInstance
            RouteNodeInstance nodeInstance = new RouteNodeInstance(source, target);
            nodeInstance.Id = id;
            nodeInstance.Name = name;

            sg.Nodes.Add(nodeInstance);

            if (this.reader.IsEmptyElement)
                this.reader.ReadStartElement();// an empty element
            else
            {
                // A Route may hold the same child elements as any node, read into its own Children
                // and properties.
                this.reader.ReadStartElement();

                readNodeChildElements(sg, nodeInstance);

                this.reader.ReadEndElement();//read in node object end tag, should be Route
            }

            return nodeInstance;
        }


        /// <summary>
        /// Read Orphans element in scene graph.
        /// </summary>
        /// <param name="sg">scene graph instance</param>
        protected void readOrphans(SceneGraphInstance sg)
        {
            // An empty Orphans element is consumed alone, since the loop below needs a start tag
            // with content.
            if (this.reader.NodeType == XmlNodeType.Element
             && this.reader.Name == "Orphans"
             && this.reader.IsEmptyElement )
            {
                reader.ReadStartElement("Orphans");
                return;
            }

            reader.ReadStartElement("Orphans");
            // Orphan nodes are placed with false as the second SetAsRootChild argument, where
            // scene children use true.
            while (this.reader.NodeType == XmlNodeType.Element)
            {
                NodeInstance child = tryReadNodeInstance(sg);
                sg.SetAsRootChild(child, false);
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Read the scene graph starting in the scene element
        /// </summary>
        /// <param name="sg">an instance of a scene graph</param>
        protected void readSceneGraph(SceneGraphInstance sg)
        {
            // reads a scene without childs
            if (this.reader.NodeType == XmlNodeType.Element 
                && this.reader.Name == "Scene"
                && this.reader.IsEmptyElement)
            {
                reader.ReadStartElement("Scene");
                return;
            }

            reader.ReadStartElement("Scene");
            // Reads scene children until the Orphans element or the end tag, so Orphans is only
            // recognized as the last child of Scene.
            while (this.reader.NodeType == XmlNodeType.Element && this.reader.Name != "Orphans")
            {
                // node elements can have sub elements of such as Node so
                // it is neccessary to try care before

                NodeInstance child = tryReadNodeInstance(sg);
                if (child != null)
                {
                    sg.SetAsRootChild(child, true);
  
                    // The node element has already been consumed, so the switch below is skipped
                    // for it.
                    continue;
                }

                switch (this.reader.Name)
                {
                    case "ReferenceValue":
                        {
                            ReferenceInstance reference = readReference(sg);
                            
                            // A top-level ReferenceValue is added to the root node directly, not
                            // through SetAsRootChild.
                            sg.RootNode.AddChild(reference);
                       }
                        break;
                    case "Node":
                        child = readNode(sg);
                        sg.SetAsRootChild(child, true);
                        break;

                }
            }

            // After the loop the reader stands either on Orphans or on the Scene end tag that
            // ReadEndElement consumes.
            if (this.reader.NodeType == XmlNodeType.Element && this.reader.Name == "Orphans")
            {
                readOrphans(sg);
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Read Code element in scene graph application definition.
        /// </summary>
        /// <returns>code</returns>
        protected CodeBlock readCode()
        {
            CodeBlock code = new CodeBlock();

            // Attributes ref, id, language, file and behind are copied when present. behind uses
            // XML boolean syntax, so 'true' or '1' set it, 'false' or '0' clear it, and any other
            // text throws FormatException.
            for (bool next = this.reader.MoveToFirstAttribute(); next; next = this.reader.MoveToNextAttribute())
            {
                switch (this.reader.Name)
                {
                    case "ref":
                        code.Ref = this.reader.Value;
                        break;
                    case "id":
                        code.Id = this.reader.Value;
                        break;
                    case "language":
                        code.Language = this.reader.Value;
                        break;
                    case "file":
                        code.File = this.reader.Value;
                        break;
                    case "behind":
                        code.Behind = XmlConvert.ToBoolean(this.reader.Value);
                        break;
                }
            }

            // MoveToElement leaves the attribute list, MoveToContent keeps the reader on the
            // element, and ReadElementContentAsString consumes the element with its text.
            this.reader.MoveToElement();

            reader.MoveToContent();
            String content = reader.ReadElementContentAsString();

            // Code is set only for non-empty text, so an empty element keeps the CodeBlock's
            // default Code value.
            if (content != null && content.Length > 0)
            {
                code.Code = content;
            }          

            return code;
        }

        /// <summary>
        /// Reads a Bridge element, which carries only a target attribute. A non-empty Bridge is
        /// expected to have nothing between its tags, because the end tag is read right after the
        /// start tag.
        /// </summary>
        protected Bridge readBridge()
        {
            Bridge b = new Bridge();

            string target = reader.GetAttribute("target");
            if (target != null)
                b.Target = target;

            if (reader.IsEmptyElement)
            {
                this.reader.ReadStartElement();
            }
            else
            {
                this.reader.ReadStartElement();
                this.reader.ReadEndElement();
            }

            return b;
        }

        /// <summary>
        /// Reads at most one Code or Bridge child into the declaration; any other element, or a
        /// node that is not an element, is left for the caller.
        /// </summary>
        protected void readTypeDeclarationChilds(TypeDeclaration d)
        {
            if (reader.NodeType != XmlNodeType.Element)
                return;

            switch (this.reader.Name)
            {
                case "Code":
                    d.Code = readCode();
                    break;
                case "Bridge":
                    d.Bridge = readBridge();
                    break;
            }
        }

        /// <summary>
        /// Read a Interface Property which is a child of InterfaceImplementation or of InterfaceDefinition.
        /// </summary>
        /// <returns>PropertyType</returns>
        protected PropertyTypeDeclaration readInterfaceProperty()
        {
            // Each attribute is copied only when present, so absent ones keep the declaration's
            // defaults.
            PropertyTypeDeclaration pt = new PropertyTypeDeclaration();

            String attr = this.reader.GetAttribute("name");
            if(attr != null)
                pt.Name = attr;
            attr = this.reader.GetAttribute("type");
            String typeAttr = attr;
            if (attr != null)
              pt.Type = attr;
            attr = this.reader.GetAttribute("access");
            if (attr != null)
              pt.Access = attr;
            attr = this.reader.GetAttribute("value");

            // The default value is decoded with the type attribute through ValueObjectFromString,
            // e.g. type='int' value='3' gives a boxed int 3 and type='string' keeps the text. No
            // value attribute gives a null default.
            object value = attr != null ? ValueObjectFromString(typeAttr, attr) : null;
            pt.DefaultValue = value;

            if (this.reader.IsEmptyElement)
                this.reader.ReadStartElement();// an empty element
            else
            {
                this.reader.ReadStartElement();

                // Children are expected in a fixed order: an optional Get, then an optional Set,
                // then at most one Code or Bridge for the property itself. Get and Set each hold
                // at most one Code or Bridge.
                if (this.reader.Name == "Get")
                {
                    if (this.reader.IsEmptyElement)
                        reader.ReadStartElement(); // an empty element
                    else
                    {
                        this.reader.ReadStartElement();

                        // Get may contain only text or nothing; the Code or Bridge inside it is
                        // optional.
                        if (this.reader.NodeType == XmlNodeType.Element)
                        {
                            if (this.reader.Name == "Code")
                            {
                                CodeBlock c = readCode();
                                if (c != null)
                                {
                                    pt.GetCode = c;
                                }
                            }
                            else if (this.reader.Name == "Bridge")
                            {
                                Bridge b = readBridge();
                                if (b != null)
                                    pt.GetBridge = b;
                            }
                         }
                        this.reader.ReadEndElement();//read in Get method tag, should be of tag name </Get>
                    }
                }

                // Set is checked after Get, so a Set written before Get is not read as an
                // accessor.
                if (this.reader.Name == "Set")
                {
                    if (this.reader.IsEmptyElement)
                        this.reader.ReadStartElement();// an empty element
                    else
                    {
                        this.reader.ReadStartElement();

                        if (this.reader.NodeType == XmlNodeType.Element)
                        {
                            if (this.reader.Name == "Code")
                            {
                                CodeBlock c = readCode();
                                if (c != null)
                                {
                                    pt.SetCode = c;
                                }
                            }
                            else if (this.reader.Name == "Bridge")
                            {
                                Bridge b = readBridge();
                                if (b != null)
                                    pt.SetBridge = b;
                            }
                        }

                        this.reader.ReadEndElement();//read in Set method tag, should be of tag name </Set>
                    }
                }

                readTypeDeclarationChilds(pt);

                // Closes the Property declaration after its accessors and its own Code or Bridge.
                this.reader.ReadEndElement();//read in property tag end, should be </Property>
            }

            return pt;
        }

        /// <summary>
        /// Reads an Event declaration: name, type and access attributes, each copied when present,
        /// plus at most one Code or Bridge child.
        /// </summary>
        protected  EventTypeDeclaration readInterfaceEvent()
        {
            EventTypeDeclaration et = new EventTypeDeclaration();

            String attr = this.reader.GetAttribute("name");
            if (attr != null)
                et.Name = attr;
            attr = this.reader.GetAttribute("type");
            if (attr != null)
                et.Type = attr;
            attr = this.reader.GetAttribute("access");
            if (attr != null)
                et.Access = attr;

            if (this.reader.IsEmptyElement)
                this.reader.ReadStartElement();// an empty element
            else
            {
                this.reader.ReadStartElement();

                readTypeDeclarationChilds(et);

                this.reader.ReadEndElement();//read in event tag end, should be </Event>
            }
            return et;
        }

        /// <summary>
        /// Same as readInterfaceEvent with an extra parameters attribute, kept as a single unparsed
        /// string.
        /// </summary>
        protected MethodTypeDeclaration readInterfaceMethod()
        {
            MethodTypeDeclaration mt = new MethodTypeDeclaration();

            String attr = this.reader.GetAttribute("name");
            if (attr != null)
                mt.Name = attr;
            attr = this.reader.GetAttribute("type");
            if (attr != null)
                mt.Type = attr;
            attr = this.reader.GetAttribute("access");
            if (attr != null)
                mt.Access = attr;
            attr = this.reader.GetAttribute("parameters");
            if (attr != null)
                mt.Parameters = attr;

            if (this.reader.IsEmptyElement)
                this.reader.ReadStartElement();// an empty element
            else
            {
                this.reader.ReadStartElement();

                readTypeDeclarationChilds(mt);

                this.reader.ReadEndElement();//read in method tag end, should be </Method>
            }
            return mt;
        }



        // read Interface implementation
        protected InterfaceImplementation readInterface()
        {
            // Reads the Interface block of an Application or CompositeNode into an
            // InterfaceImplementation; Method, Event and Property children are added to Members in
            // document order.
            InterfaceImplementation implement = new InterfaceImplementation();
            if (this.reader.NodeType == XmlNodeType.Element && this.reader.Name == "Interface" 
                && this.reader.IsEmptyElement)
            {
                this.reader.ReadStartElement("Interface");// an empty element
                return implement;
            }

            // ReadStartElement("Interface") throws XmlException when the current element is not
            // Interface, so the block is required wherever this is called.
            this.reader.ReadStartElement("Interface");

            while (this.reader.NodeType == XmlNodeType.Element)
            {

                switch (this.reader.Name)
                {
                    case "Method":
                        MethodTypeDeclaration m = readInterfaceMethod();
                        implement.Members.Add(m);
                        break;
                    case "Event":
                        EventTypeDeclaration e = readInterfaceEvent();
                        implement.Members.Add(e);
                        break;
                    case "Property":
                        PropertyTypeDeclaration p = readInterfaceProperty();
                        implement.Members.Add(p);
                        break;
                }

            }

            reader.ReadEndElement();

            return implement;
        }

        // read Application Definition
        //requires -> scene graph
        protected ApplicationDefinition readAppDef(IEnumerable<String> usingList, String defNamespace)
        {
            // Application children are read in fixed order: Interface, Scene, then an optional
            // Code. Each definition gets a fresh scene graph.
            ApplicationDefinition appdef = new ApplicationDefinition();

            String attr = this.reader.GetAttribute("name");
            if (attr != null)
                appdef.Name = attr;

            attr = this.reader.GetAttribute("inherit");
            if (attr != null)
                appdef.Inherit = attr;

            // The attributes are taken before ReadStartElement, which moves the reader past them.
            reader.ReadStartElement("Application");


            InterfaceImplementation inter = readInterface();

            appdef.InterfaceDef = inter;
            appdef.SceneGraph = new SceneGraphInstance();
            readSceneGraph(appdef.SceneGraph);

            if (this.reader.Name == "Code")
                appdef.CodeBlock = readCode();

            // Only the Application end tag may follow the optional Code element.
            this.reader.ReadEndElement();//read in application tag end, should be a </Application>

            return appdef;
        }

        // read Composite Node Definition
        //requires -> scene graph
        protected CompositeNodeDefinition readCompositeDef(IEnumerable<String> usingList, String defNamespace)
        {
            CompositeNodeDefinition xmldef = new CompositeNodeDefinition();
            xmldef.SceneGraph = new SceneGraphInstance();

            // Only name and inherit are taken from the attributes; MoveToElement below returns the
            // reader to the element before it is entered.
            for (bool next = this.reader.MoveToFirstAttribute(); next; next = this.reader.MoveToNextAttribute())
            {

                switch (this.reader.Name)
                {
                    case "name":
                        xmldef.Name = this.reader.Value;
                        break;
                    case "inherit":
                        xmldef.Inherit = this.reader.Value;
                        break;
                }
            }

            reader.MoveToElement();            
            reader.ReadStartElement("CompositeNode");

            // An optional Meta is skipped whole with readElement; nothing from it is kept on the
            // composite definition.
            if (this.reader.Name == "Meta")
                readElement("Meta");

            InterfaceImplementation inter = readInterface();
            xmldef.InterfaceDef = inter;
            readSceneGraph(xmldef.SceneGraph);

            // Code, when present, must come after the Scene, just before the CompositeNode end
            // tag.
            if (this.reader.Name == "Code")
                xmldef.CodeBlock = readCode();

            this.reader.ReadEndElement();//read in composite node tag end, should be a </CompositeNode>
            

            return xmldef;
        }

        // read Node Definition
        protected NodeDefinition readNodeDef()
        {
            // A top-level Node definition is skipped with its whole subtree and null is returned,
            // so readRoot adds nothing for it.
            reader.Skip();
            return null;
        }

        // read Interface Definition
        protected InterfaceDefinition readInterfaceDef()
        {
            // Reads a top-level Interface element the same way as readInterface, but into an
            // InterfaceDefinition.
            InterfaceDefinition implement = new InterfaceDefinition();
            if (this.reader.NodeType == XmlNodeType.Element && this.reader.Name == "Interface"
                && this.reader.IsEmptyElement)
            {
                this.reader.ReadStartElement("Interface");// an empty element
                return implement;
            }

            this.reader.ReadStartElement("Interface");

            while (this.reader.NodeType == XmlNodeType.Element)
            {
                switch (this.reader.Name)
                {
                    case "Method":
                        MethodTypeDeclaration m = readInterfaceMethod();
                        implement.Members.Add(m);
                        break;
                    case "Event":
                        EventTypeDeclaration e = readInterfaceEvent();
                        implement.Members.Add(e);
                        break;
                    case "Property":
                        PropertyTypeDeclaration p = readInterfaceProperty();
                        implement.Members.Add(p);
                        break;
                }

            }

            reader.ReadEndElement();

            return implement;
        }

        // read Resource Definition
        protected ResourceDefinition readResourceDef()
        {
            // name and file are copied when present. The element is expected to be empty or to
            // have nothing between its tags.
            ResourceDefinition resource = new ResourceDefinition();

            string name = reader.GetAttribute("name");
            string file = reader.GetAttribute("file");

            if (name != null)
                resource.Name = name;
            if (file != null)
                resource.File = file;

            if (this.reader.IsEmptyElement)
                this.reader.ReadStartElement("Resource");// an empty element
            else
            {
                this.reader.ReadStartElement("Resource");
                this.reader.ReadEndElement();
            }
            return resource;
        }

        /// <summary>
        /// Read MeshResource element in the form of &lt;MeshResource name="MeshName" file="Filename"/&gt;.
        /// </summary>
        /// <returns>MeshResourceDefinition object</returns>
        protected MeshResourceDefinition readMeshResourceDef()
        {
            // Same as readResourceDef, producing a MeshResourceDefinition and checking the
            // MeshResource element name.
            MeshResourceDefinition resource = new MeshResourceDefinition();

            string name = reader.GetAttribute("name");
            string file = reader.GetAttribute("file");

            if (name != null)
                resource.Name = name;
            if (file != null)
                resource.File = file;

            if (this.reader.IsEmptyElement)
                this.reader.ReadStartElement("MeshResource");// an empty element
            else
            {
                this.reader.ReadStartElement("MeshResource");
                this.reader.ReadEndElement();
            }

            return resource;
        }

        /// <summary>
        /// Read ImageResource element in the form of &lt;ImageResource name="ImageName" file="Filename"/&gt;.
        /// </summary>
        /// <returns>ImageResourceDefinition object</returns>
        protected ImageResourceDefinition readImageResourceDef()
        {
            // Same as readResourceDef, producing an ImageResourceDefinition and checking the
            // ImageResource element name.
            ImageResourceDefinition resource = new ImageResourceDefinition();

            string name = reader.GetAttribute("name");
            string file = reader.GetAttribute("file");

            if (name != null)
                resource.Name = name;
            if (file != null)
                resource.File = file;

            if (this.reader.IsEmptyElement)
                this.reader.ReadStartElement("ImageResource");// an empty element
            else
            {
                this.reader.ReadStartElement("ImageResource");
                this.reader.ReadEndElement();
            }
            return resource;
        }

        /// <summary>
        /// Read TextResource element in the form of &lt;TextResource name="TextName" file="Filename"/&gt;.
        /// </summary>
        /// <returns>TextResourceDefinition object</returns>
        protected TextResourceDefinition readTextResourceDef()
        {
            // Same as readResourceDef, producing a TextResourceDefinition and checking the
            // TextResource element name.
            TextResourceDefinition resource = new TextResourceDefinition();

            string name = reader.GetAttribute("name");
            string file = reader.GetAttribute("file");

            if (name != null)
                resource.Name = name;
            if (file != null)
                resource.File = file;

            if (this.reader.IsEmptyElement)
                this.reader.ReadStartElement("TextResource");// an empty element
            else
            {
                this.reader.ReadStartElement("TextResource");
                this.reader.ReadEndElement();
            }
            return resource;
        }

        /// <summary>
        /// Read AudioResource element in the form of &lt;AudioResource name="AudioName" file="Filename"/&gt;.
        /// </summary>
        /// <returns>AudioResourceDefinition object</returns>
        protected AudioResourceDefinition readAudioResourceDef()
        {
            // Same as readResourceDef, producing an AudioResourceDefinition and checking the
            // AudioResource element name.
            AudioResourceDefinition resource = new AudioResourceDefinition();

            string name = reader.GetAttribute("name");
            string file = reader.GetAttribute("file");

            if (name != null)
                resource.Name = name;
            if (file != null)
                resource.File = file;

            if (this.reader.IsEmptyElement)
                this.reader.ReadStartElement("AudioResource");// an empty element
            else
            {
                this.reader.ReadStartElement("AudioResource");
                this.reader.ReadEndElement();
            }
            return resource;
        } 

        /// <summary>
        /// Maps a resource element name to its reader. Any other name returns null without moving
        /// the reader.
        /// </summary>
        protected ResourceDefinition tryReadAnyResourceDefinition(string elemName)
        {
            switch(elemName)
            {
                case "Resource":
                    return readResourceDef();
                case "MeshResource":
                    return readMeshResourceDef();
                case "ImageResource":
                    return readImageResourceDef();
                case "AudioResource":
                    return readAudioResourceDef();
                case "TextResource":
                    return readTextResourceDef();

                default:
                    return null;
            }

        }

        protected void readHead(Document Document)
        {
            this.reader.ReadStartElement("Head");
            while (this.reader.NodeType == XmlNodeType.Element)
            {
                if (this.reader.Name == "Title")
                {
                    // ReadStartElement moves onto the text node; ReadContentAsString reads the
                    // text and stops at the end tag consumed next.
                    this.reader.ReadStartElement();
                    Document.Title = reader.ReadContentAsString();
                    this.reader.ReadEndElement();//read in Title tag end, should be a </Title>
                }
                else if (this.reader.Name == "Description")
                {
                    this.reader.ReadStartElement();
                    Document.Description = reader.ReadContentAsString();
                    this.reader.ReadEndElement();//read in Description tag end, should be a </Description>
                }
                else if (this.reader.Name == "Company")
                {
                    this.reader.ReadStartElement();
                    Document.Company = reader.ReadContentAsString();
                    this.reader.ReadEndElement();//read in Company tag end, should be a </Company>
                }
                else if (this.reader.Name == "Version")
                {
                    this.reader.ReadStartElement();
                    Document.Version = reader.ReadContentAsString();
                    this.reader.ReadEndElement();//read in Version tag end, should be a </Version>
                }
                else if (this.reader.Name == "Copyright")
                {
                    this.reader.ReadStartElement();
                    Document.Copyright = reader.ReadContentAsString();
                    this.reader.ReadEndElement();//read in Copyright tag end, should be a </Copyright>
                }
                else if (this.reader.Name == "Culture")
                {
                    this.reader.ReadStartElement();
                    Document.Culture = reader.ReadContentAsString();
                    this.reader.ReadEndElement();//read in Culture tag end, should be a </Culture>
                }
                else if (this.reader.Name == "Using")
                {
                    // A Using element contributes the value of its first attribute. m_usingList is
                    // pointed at the document's list, so later type lookups in
                    // ValueObjectFromString see every Using entry; Head is read before any
                    // definition, so all of them are known by then.
                    this.reader.MoveToFirstAttribute();
                    Document.UsingList.Add(this.reader.Value);
                    this.m_usingList = Document.UsingList;
                    // ReadStartElement first moves from the attribute back to its element and then
                    // past it; the element is expected to be empty.
                    this.reader.ReadStartElement();
                }
                else if (this.reader.Name == "Namespace")
                {
                    // Namespace also takes the value of its first attribute; a later Namespace
                    // element overwrites an earlier one.
                    this.reader.MoveToFirstAttribute();
                    Document.Namespace = this.reader.Value;
                    this.reader.ReadStartElement();
                }
                else
                {
                    throw new NotSupportedException();
                }
            }

            this.reader.ReadEndElement();//read in head tag end, should be a </Head>
        }

        ///<summary>
        ///Read the root element of the scene graph starting with Jalnetia element
        ///</summary>
        /// <exception cref="XmlReadException">The exception is thrown when schema validation fails.</exception>
        protected Document readRoot(String schema)
        {
            // MoveToContent skips the XML declaration and other non-content nodes to land on the
            // root element.
            reader.MoveToContent();

            // The namespace check applies only when both the expected schema and the element's
            // namespace are non-empty, so a root element without a namespace passes.
            if (schema != null && reader.NamespaceURI != null 
                && schema.Length > 0 && reader.NamespaceURI.Length > 0
                &&  reader.NamespaceURI != schema)
            {
                throw new XmlReadException("Wrong schema namespace or version.");
            }

            // Outer push for the whole Jalnetia element. It stays at the bottom of the stack while the
            // definitions are read, so SetBeginEnd(Document) at the end sees the document's own
            // start.
            PushBeginLocation();
            
            this.reader.ReadStartElement("Jalnetia");
            Document Document = new Document();
            readHead(Document);
            while (this.reader.NodeType == XmlNodeType.Element)
            {
                // Each definition gets its own begin location on top of the outer one, popped
                // after it has been stamped.
                PushBeginLocation();

                if (this.reader.Name == "Application")
                {
                    ApplicationDefinition aDef = readAppDef(Document.UsingList, Document.Namespace);
                    SetBeginEnd(aDef);
                    Document.TypeDefinitions.Add(aDef);
                }
                else if (this.reader.Name == "CompositeNode")
                {
                    TypeDefinition c = readCompositeDef(Document.UsingList, Document.Namespace);
                    SetBeginEnd(c);
                    Document.TypeDefinitions.Add(c);
                }
                else if (this.reader.Name == "Node")
                {
                    TypeDefinition n = readNodeDef();
                    if (n != null)
                    {
                        SetBeginEnd(n);
                        Document.TypeDefinitions.Add(n);
                    }
                }
                else if (this.reader.Name == "Interface")
                {
                    InterfaceDefinition i = readInterfaceDef();
                    SetBeginEnd(i);
                    Document.TypeDefinitions.Add(i);
                }
                else if (this.reader.Name.EndsWith("Resource"))
                {
                    // Any element whose name ends in Resource is offered to
                    // tryReadAnyResourceDefinition, and a null result is not added to the
                    // document.
                    ResourceDefinition resource = tryReadAnyResourceDefinition(this.reader.Name);
                    SetBeginEnd(resource);
                    if (resource != null)
                        Document.TypeDefinitions.Add(resource);
                }
                else
                {
                    // Any other top-level element stops the read with NotSupportedException.
                    throw new NotSupportedException();
                }

                PopBeginLocation();
            }

            // SetBeginEnd runs before the pop so the Document gets the outer start location; its
            // end is the position of the closing root tag.
            SetBeginEnd(Document);
            PopBeginLocation();
            this.reader.ReadEndElement();
            return Document;
        }

        /// <summary>
        /// The shared reader; its position is the state every read method advances.
        /// </summary>
        private XmlReader reader;
        /// <summary>
        /// One-shot end location, set by StoreEndLocation and cleared by SetBeginEnd.
        /// </summary>
        private FileLocation m_endLocation;
        /// <summary>
        /// Start locations of the elements being read, innermost on top; pushes and pops are paired
        /// by the read methods.
        /// </summary>
        private Stack<FileLocation> m_beginLocationStack = new Stack<FileLocation>();
        private string m_filename = "";
        /// <summary>
        /// Refers to the Document's Using list once readHead has read a Using element, and is null
        /// before that.
        /// </summary>
        private IEnumerable<string> m_usingList;
        /// <summary>
        /// Copy of the constructor's assembly references, given to each TypeResolver built in
        /// ValueObjectFromString.
        /// </summary>
        private List<string> m_assemblyReferences = new List<string>();
        /// <summary>
        /// Copy of the constructor's search paths, given to each TypeResolver along with the
        /// references.
        /// </summary>
        private List<string> m_assemblySearchPaths = new List<string>();


        /// <summary>
        /// Writes a schema validation message to the console through the resource format string.
        /// </summary>
        static void ValidationCallBack(object sender, System.Xml.Schema.ValidationEventArgs e)
        {
            System.Console.WriteLine(Properties.Resources.XmlValidationError, e.Message);
        }

        /// <summary>
        /// Builds a validating reader from the schema embedded in this assembly, reads the whole
        /// document with readRoot and returns it.
        /// </summary>
        static public Document Read(System.IO.Stream xmlstream, 
            IEnumerable<string> assemblyReferences, IEnumerable<string> assemblySearchPaths)
        {
            XmlReaderSettings xs = new XmlReaderSettings();
            // Comments and whitespace are dropped so that after each ReadStartElement the next
            // node is the child element or the end tag; the loops that test NodeType == Element
            // would otherwise stop at a whitespace node.
            xs.IgnoreComments = true;
            xs.IgnoreWhitespace = true;

            System.Xml.Schema.XmlSchemaSet s = new System.Xml.Schema.XmlSchemaSet();
            // The schema comes from a manifest resource of this assembly and is registered under
            // the same namespace that readRoot checks the root element against.
            System.IO.Stream xsdstream = typeof(DomXmlReader).Assembly.GetManifestResourceStream("Jalnetia.Dom.daliml.xsd");
            XmlReader xsdreader = XmlReader.Create(xsdstream);
            
            string schema = "http://www.vendor.example/schemas/Jalnetia/0.1/daliml.xsd";
            s.Add(schema, xsdreader);
            s.Compile();

            // With schema validation and no ValidationEventHandler set, a validation error is
            // thrown as XmlSchemaValidationException while reading.
            xs.ValidationType = ValidationType.Schema;
            xs.Schemas = s;

            DomXmlReader r = new DomXmlReader(XmlReader.Create(xmlstream, xs), assemblyReferences, assemblySearchPaths);
            Document Document = null;

            try
            {
                // Schema and XML syntax errors are wrapped in XmlReadException with the resource
                // message, DomException passes through unchanged, and any other exception
                // propagates as it is.
                Document = r.readRoot(schema);
            }
            catch(System.Xml.Schema.XmlSchemaValidationException e)
            {
                throw new XmlReadException(String.Format(Properties.Resources.XmlReadError, e.Message), e);
            }
            catch(System.Xml.XmlException e)
            {
                throw new XmlReadException(String.Format(Properties.Resources.XmlReadError, e.Message), e);
            }
            catch(DomException)
            {
                throw;
            }

            return Document;
        }
    }
}
