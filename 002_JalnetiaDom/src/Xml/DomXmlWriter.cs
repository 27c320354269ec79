using System;
using System.IO;
using System.Xml;
using System.Runtime.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Jalnetia.Math;
using Jalnetia.Core;
using Jalnetia.Core.Visuals;
using Jalnetia.Graphics;


namespace Jalnetia.Dom.Xml
{
    [Serializable]
    public class XmlWriteException : Exception
    {
        public XmlWriteException()
        { }

        public XmlWriteException(string message) : base(message)
        { }

        public XmlWriteException(string message, Exception inner) : base(message, inner)
        { }

        protected XmlWriteException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }


    public class DomXmlWriter
    {
        XmlWriter writer;
        Stack<NodeInstance> nodeStack;
        Dictionary<NodeInstance, NodeInstancePath> nodeInstancePathMap;


        private DomXmlWriter(XmlWriter w)
        {
            writer = w;
        }


        protected void writeHead(Document Document)
        {
            writer.WriteStartElement("Head");

            if (Document.Title.Length > 0)
            {
                writer.WriteElementString("Title", Document.Title);
            }

            if (Document.Description.Length > 0)
            {
                writer.WriteElementString("Description", Document.Description);
            }

            if (Document.Company.Length > 0)
            {
                writer.WriteElementString("Company", Document.Company);
            }

            if (Document.Copyright.Length > 0)
            {
                writer.WriteElementString("Copyright", Document.Copyright);
            }

            if (Document.Culture.Length > 0)
            {
                writer.WriteElementString("Culture", Document.Culture);
            }

            if (Document.Version.Length > 0)
            {
                writer.WriteElementString("Version", Document.Version);
            }

            foreach (string s in Document.UsingList)
            {
                writer.WriteStartElement("Using");
                writer.WriteAttributeString("namespace", s);
                writer.WriteEndElement();
            }

            writer.WriteStartElement("Namespace");
            writer.WriteAttributeString("name", Document.Namespace);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        protected void writeBridge(Bridge b)
        {
        }

        protected void writeCodeBlock(CodeBlock cb)
        {
            if (cb == null)
            {
                return;
            }

            writer.WriteStartElement("Code");

            if (cb.Behind)
            {
                writer.WriteAttributeString("behind", XmlConvert.ToString(cb.Behind));
            }

            if (cb.Language != null && cb.Language != "csharp")
            {
                writer.WriteAttributeString("language", cb.Language);
            }


            // code as empty
            if ( cb.Code.Length == 0 && cb.File.Length == 0 && cb.Id.Length == 0 && cb.Ref.Length == 0 )
            {
                writer.WriteEndElement();
                return;
            }


            if (cb.Code != null && cb.Code.Length != 0)
            {
                writer.WriteCData(cb.Code);
            }
            writer.WriteEndElement();
        }


        protected void writePropertyTypeDecl(PropertyTypeDeclaration ptd)
        {
            writer.WriteStartElement("Property");

            writer.WriteAttributeString("name", ptd.Name);

            writer.WriteAttributeString("type", ptd.Type);

            if (ptd.DefaultValue != null)
                writeValueAsAttribute("value", null, null, ptd.DefaultValue);

            if (ptd.GetBridge != null || ptd.GetCode != null)
            {
                writer.WriteStartElement("Get");
                if (ptd.GetCode != null)
                {
                    writeCodeBlock(ptd.GetCode);
                }

                if (ptd.GetBridge != null)
                {
                    writeBridge(ptd.GetBridge);
                }

                writer.WriteEndElement();
            }


            if (ptd.SetBridge != null || ptd.SetCode != null)
            {
                writer.WriteStartElement("Set");
                if (ptd.SetCode != null)
                {
                    writeCodeBlock(ptd.SetCode);
                }

                if (ptd.SetBridge != null)
                {
                    writeBridge(ptd.SetBridge);
                }

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }


        protected void writeMethodTypeDecl(MethodTypeDeclaration mtd)
        {
            writer.WriteStartElement("Method");

            writer.WriteAttributeString("name", mtd.Name);

            writer.WriteAttributeString("type", mtd.Type);

            writer.WriteAttributeString("parameters", mtd.Parameters);

            if (mtd.Code != null)
            {
                writeCodeBlock(mtd.Code);
            }

            if (mtd.Bridge != null)
            {
                writeBridge(mtd.Bridge);
            }

            writer.WriteEndElement();
        }


        protected void writeEventTypeDecl(EventTypeDeclaration etd)
        {
            writer.WriteStartElement("Event");

            writer.WriteAttributeString("name", etd.Name);

            writer.WriteAttributeString("type", etd.Type);

            if (etd.Code != null)
            {
                writeCodeBlock(etd.Code);
            }

            if (etd.Bridge != null)
            {
                writeBridge(etd.Bridge);
            }

            writer.WriteEndElement();
        }


        protected void writeInterfaceImpl(InterfaceImplementation ii)
        {
            if (ii == null)
            {
                return;
            }

            writer.WriteStartElement("Interface");

            foreach (TypeDeclaration td in ii.Members)
            {
                if (td is PropertyTypeDeclaration)
                {
                    writePropertyTypeDecl(td as PropertyTypeDeclaration);
                }
                else if (td is MethodTypeDeclaration)
                {
                    writeMethodTypeDecl(td as MethodTypeDeclaration);
                }
                else if (td is EventTypeDeclaration)
                {
                    writeEventTypeDecl(td as EventTypeDeclaration);
                }
                else
                {
                    throw new NotImplementedException();
                }
            }
    

            writer.WriteEndElement();
        }


        protected void writeReferenceInstance( SceneGraphInstance sg, NodeInstance parent, ReferenceInstance ri )
        {
            writer.WriteStartElement("ReferenceValue");

            // write the type
            string[] typeNames = new string[ri.Type.Count];
            ri.Type.CopyTo(typeNames, 0);
            string typeList = string.Join(",", typeNames);
            writer.WriteAttributeString("type", typeList);


            switch (ri.SourceTargetType)
            {
                case ReferenceInstance.SourceType.Path:
                {
                    writer.WriteAttributeString("target", ri.Target);
                    break;
                }

                case ReferenceInstance.SourceType.Id:
                {
                    writer.WriteAttributeString("target", ri.TargetId);
                    break;
                }

                case ReferenceInstance.SourceType.Instance:
                {
                    WriteReferenceTargetInstance(sg, parent, ri);
                    break;
                }

                case ReferenceInstance.SourceType.Undefined:
                {
                    break;
                }

                default:
                {
                    throw new NotSupportedException();
                }
            }

            writer.WriteEndElement();
        }


        protected void WriteVector3(Vector3 v)
        {
            writer.WriteAttributeString("x", v.X.ToString(CultureInfo.InvariantCulture.NumberFormat));
            writer.WriteAttributeString("y", v.Y.ToString(CultureInfo.InvariantCulture.NumberFormat));
            writer.WriteAttributeString("z", v.Z.ToString(CultureInfo.InvariantCulture.NumberFormat));
        }


        protected void WriteQuaternion(Quaternion q)
        {
            writer.WriteAttributeString("s", XmlConvert.ToString(q.S));
            writer.WriteAttributeString("x", XmlConvert.ToString(q.V.X));
            writer.WriteAttributeString("y", XmlConvert.ToString(q.V.Y));
            writer.WriteAttributeString("z", XmlConvert.ToString(q.V.Z));
          }


        protected void WriteRotation(Rotation r)
        {
            writer.WriteAttributeString("x", XmlConvert.ToString(r.Axis.X));
            writer.WriteAttributeString("y", XmlConvert.ToString(r.Axis.Y));
            writer.WriteAttributeString("z", XmlConvert.ToString(r.Axis.Z));
            writer.WriteAttributeString("angle", XmlConvert.ToString(r.Angle));
        }


        protected void WriteTransform(Jalnetia.Math.Transform t)
        {
            if (!t.Translation.Equals(new Vector3()))
            {
                writer.WriteStartElement("Translation");
                WriteVector3(t.Translation);
                writer.WriteEndElement();
            }


            if (!t.Rotation.Equals(new Rotation()))
            {
                writer.WriteStartElement("Rotation");
                WriteRotation(t.Rotation);
                writer.WriteEndElement();
            }


            if (!t.ScaleOrientation.Equals(new Rotation()))
            {
                writer.WriteStartElement("ScaleOrientation");
                WriteRotation(t.ScaleOrientation);
                writer.WriteEndElement();
            }


            if (!t.Scale.Equals(new Vector3(1, 1, 1)))
            {
                writer.WriteStartElement("Scale");
                WriteVector3(t.Scale);
                writer.WriteEndElement();
            }


            if (t.Mirrored)
            {
                writer.WriteStartElement("Mirrored");
                writer.WriteValue(t.Mirrored);
                writer.WriteEndElement();
            }
        }


        protected void writeValueAsAttribute(string attrName, SceneGraphInstance sg, NodeInstance parent, object v)
        {
            if (v is string)
            {
                writer.WriteAttributeString(attrName, v as string);
            }
            else if( v is int )
            {
                writer.WriteAttributeString(attrName, XmlConvert.ToString( (int) v ));
            }
            else if (v is bool)
            {
                writer.WriteAttributeString(attrName, XmlConvert.ToString( (bool) v ));
            }
            else if (v is float)
            {
                writer.WriteAttributeString(attrName, XmlConvert.ToString( (float) v ));
            }
            else if (v is double)
            {
                writer.WriteAttributeString(attrName, XmlConvert.ToString( (double) v ));
            }
            else
            {
                // try to convert to invariant string. this might fail
                writer.WriteStartAttribute(attrName);

                bool written = false;
                try
                {
                    System.ComponentModel.TypeConverter converter =
                        System.ComponentModel.TypeDescriptor.GetConverter(v.GetType());
                    if (converter.CanConvertTo(typeof(string)))
                    {
                        string cv = converter.ConvertToInvariantString(v);
                        writer.WriteString(cv);
                        written = true;
                    }
                }
                catch (NotSupportedException)
                {
                    // don't worry, just use ToString()
                }

                if (!written)
                {
                    if (v is IFormattable)
                    {
                        writer.WriteString((v as IFormattable).ToString(null, CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        writer.WriteString(v.ToString());
                    }
                }

                writer.WriteEndAttribute();
            }
        }

        protected void writeValue(SceneGraphInstance sg, NodeInstance parent, object v)
        {
            if (v is ReferenceInstance)
            {
                writeReferenceInstance(sg, parent, v as ReferenceInstance);
            }
            else if (v is NodeInstance)
            {
                writeNodeAndChildren(sg, parent, v as NodeInstance);
            }
            else if (v is string)
            {
                writer.WriteStartElement("StringValue");
                writer.WriteValue(v);
                writer.WriteEndElement();
            }
            else if( v is int )
            {
                writer.WriteStartElement("Int32Value");
                writer.WriteValue(v);
                writer.WriteEndElement();
            }
            else if (v is bool)
            {
                writer.WriteStartElement("BoolValue");
                writer.WriteValue(v);
                writer.WriteEndElement();
            }
            else if (v is float)
            {
                writer.WriteStartElement("FloatValue");
                writer.WriteValue(v);
                writer.WriteEndElement();
            }
            else if (v is double)
            {
                writer.WriteStartElement("DoubleValue");
                writer.WriteValue(v);
                writer.WriteEndElement();
            }
            else if (v is Vector2)
            {
                writer.WriteStartElement("Vector2Value");
                writer.WriteAttributeString("x", (v as Vector2).X.ToString(CultureInfo.InvariantCulture.NumberFormat));
                writer.WriteAttributeString("y", (v as Vector2).Y.ToString(CultureInfo.InvariantCulture.NumberFormat));
                writer.WriteEndElement();
            }
            else if (v is Vector3)
            {
                writer.WriteStartElement("Vector3Value");
                WriteVector3(v as Vector3);
                writer.WriteEndElement();
            }
            else if (v is Vector4)
            {
                writer.WriteStartElement("Vector4Value");
                writer.WriteAttributeString("x", (v as Vector4).X.ToString(CultureInfo.InvariantCulture.NumberFormat));
                writer.WriteAttributeString("y", (v as Vector4).Y.ToString(CultureInfo.InvariantCulture.NumberFormat));
                writer.WriteAttributeString("z", (v as Vector4).Z.ToString(CultureInfo.InvariantCulture.NumberFormat));
                writer.WriteAttributeString("w", (v as Vector4).W.ToString(CultureInfo.InvariantCulture.NumberFormat));
                writer.WriteEndElement();
            }
            else if (v is Rotation)
            {
                writer.WriteStartElement("RotationValue");
                WriteRotation(v as Rotation);
                writer.WriteEndElement();
            }
            else if (v is Matrix2)
            {
                writer.WriteStartElement("Matrix2Value");
                Matrix2 m = v as Matrix2;
                for (int i = 0; i < 2; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        writer.WriteString(m[i, j].ToString(CultureInfo.InvariantCulture.NumberFormat));

                        if (j != 1 || i != 1)
                        {
                            writer.WriteString(" ");
                        }
                    }
                }
                writer.WriteEndElement();
            }
            else if (v is Matrix3)
            {
                writer.WriteStartElement("Matrix3Value");
                Matrix3 m = v as Matrix3;
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        writer.WriteString(m[i, j].ToString(CultureInfo.InvariantCulture.NumberFormat));

                        if (j != 2 || i != 2)
                        {
                            writer.WriteString(" ");
                        }
                    }
                }
                writer.WriteEndElement();
            }
            else if (v is Matrix4)
            {
                writer.WriteStartElement("Matrix4Value");
                Matrix4 m = v as Matrix4;
                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        writer.WriteString(m[i, j].ToString(CultureInfo.InvariantCulture.NumberFormat));

                        if (j != 3 || i != 3)
                        {
                            writer.WriteString(" ");
                        }
                    }
                }
                writer.WriteEndElement();
            }
            else if (v is Jalnetia.Math.Quaternion)
            {
                writer.WriteStartElement("QuaternionValue");
                WriteQuaternion(v as Jalnetia.Math.Quaternion);
                writer.WriteEndElement();
            }
            else if (v is Jalnetia.Math.Transform)
            {
                writer.WriteStartElement("TransformValue");
                WriteTransform(v as Jalnetia.Math.Transform);
                writer.WriteEndElement();
            }
            else if (v.GetType() == typeof(ColorRGB))
            {
                writer.WriteStartElement("ColorRGBValue");
                writer.WriteAttributeString("red", (v as ColorRGB).Red.ToString(CultureInfo.InvariantCulture.NumberFormat));
                writer.WriteAttributeString("green", (v as ColorRGB).Green.ToString(CultureInfo.InvariantCulture.NumberFormat));
                writer.WriteAttributeString("blue", (v as ColorRGB).Blue.ToString(CultureInfo.InvariantCulture.NumberFormat));
                writer.WriteEndElement();
            }
            else if (v is ColorRGBA)
            {
                writer.WriteStartElement("ColorRGBAValue");
                writer.WriteAttributeString("red", (v as ColorRGBA).Red.ToString(CultureInfo.InvariantCulture.NumberFormat));
                writer.WriteAttributeString("green", (v as ColorRGBA).Green.ToString(CultureInfo.InvariantCulture.NumberFormat));
                writer.WriteAttributeString("blue", (v as ColorRGBA).Blue.ToString(CultureInfo.InvariantCulture.NumberFormat));
                writer.WriteAttributeString("alpha", (v as ColorRGBA).Alpha.ToString(CultureInfo.InvariantCulture.NumberFormat));
                writer.WriteEndElement();
            }
            else if (v is Uniform)
            {
                Uniform uni = v as Uniform;
                writer.WriteStartElement("UniformValue");
                writer.WriteAttributeString("name", uni.Name);
                writer.WriteAttributeString("type", uni.GLSLType.ToString());

                writeValue(sg, parent, uni.Value);

                writer.WriteEndElement();
            }
            else if (v is Rectangle)
            {
                Rectangle r = v as Rectangle;
                writer.WriteStartElement("RectangleValue");
                writer.WriteAttributeString("x", XmlConvert.ToString(r.Position.X));
                writer.WriteAttributeString("y", XmlConvert.ToString(r.Position.Y));
                writer.WriteAttributeString("width", XmlConvert.ToString(r.Size.X));
                writer.WriteAttributeString("height", XmlConvert.ToString(r.Size.Y));
                writer.WriteEndElement();
            }
            else if (v is TypeReference)
            {
                writer.WriteStartElement("TypeReferenceValue");
                writer.WriteString((v as TypeReference).TypeName);
                writer.WriteEndElement();
            }
            else
            {
                // try to convert to invariant string. this might fail
                writer.WriteStartElement("Value");
                writer.WriteAttributeString("type", v.GetType().FullName);

                bool written = false;
                try
                {
                    System.ComponentModel.TypeConverter converter =
                        System.ComponentModel.TypeDescriptor.GetConverter(v.GetType());
                    if (converter.CanConvertTo(typeof(string)))
                    {
                        string cv = converter.ConvertToInvariantString(v);
                        writer.WriteString(cv);
                        written = true;
                    }
                }
                catch (NotSupportedException)
                {
                    // don't worry, just use ToString()
                }

                if ( !written )
                {
                    if (v is IFormattable)
                    {
                        writer.WriteString((v as IFormattable).ToString(null, CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        writer.WriteString(v.ToString());
                    }
                }

                writer.WriteEndElement();
            }
        }


        protected bool TryWriteSpecialNode(NodeInstance ni)
        {
            // find out the name of the type of the instance
            string typeName = ni.GetTypeName();
            if (typeName.StartsWith("Jalnetia.Core.Visuals."))
            {
                typeName = typeName.Substring("Jalnetia.Core.Visuals.".Length);
            }

            if (typeName.StartsWith("Jalnetia.Core."))
            {
                typeName = typeName.Substring("Jalnetia.Core.".Length);
            }

            if (typeName.EndsWith("Node"))
            {
                typeName = typeName.Substring(0, typeName.Length - 4);
            }


            // if it is in the set of special types, write that effectively inlined value and return true
            switch (typeName)
            {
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
                case "Viewport":
                case "Camera":
                    writer.WriteStartElement(typeName);
                    return true;

                default:
                    return false;
            }
        }


        protected NodeInstancePath GetCurrentNodeInstancePath()
        {
            List<NodeInstance> nodeList = new List<NodeInstance>();

            foreach (NodeInstance ni in nodeStack)
            {
                nodeList.Insert(0, ni);
            }

            if (nodeList.Count == 0 || nodeList[0].GetTypeName() != "Jalnetia.Core.RootNode")
            {
                return null;
            }

            return new NodeInstancePath(nodeList);
        }


        private string CreateNiceReferenceInstanceTargetPath(NodeInstance parent, NodeInstance ni)
        {
            // if it has a name, use the name
            if (ni.Id.Length > 0)
            {
                return "#" + ni.Id;
            }


            NodeInstancePath targetpath = nodeInstancePathMap[ni];

            // compute relative path
            NodeInstancePath parentpath = nodeInstancePathMap[parent];

            if (parentpath == null && targetpath == null)
            {
                throw new XmlWriteException("No path can be created to node " + ni.ToString());
            }

            if (parentpath == null)
            {
                return NodePathResolver.PathStringFromNodeInstancePath(targetpath);
            }

            if (targetpath == null)
            {
                throw new XmlWriteException("No path can be created to node " + ni.ToString());
            }


            string absolutePath = NodePathResolver.PathStringFromNodeInstancePath(targetpath);
            string relativePath = NodePathGenerator.ComputeRelativePath(parentpath, targetpath).ToString();

            // return the shorter path
            if (absolutePath.Length < relativePath.Length)
            {
                return absolutePath;
            }
            else
            {
                return relativePath;
            }
        }


        private ReferenceInstance CreateNiceReferenceInstance( NodeInstance parent, NodeInstance ni )
        {
            string targetPath = CreateNiceReferenceInstanceTargetPath(parent, ni);
            ReferenceInstance ri = new ReferenceInstance(targetPath);
            ri.AddTypeScene();
            ri.AddTypeVisual();
            return ri;
        }


        protected void WriteReferenceTargetInstance(SceneGraphInstance sg, NodeInstance parent, ReferenceInstance ri)
        {
            NodeInstance ni = ri.TargetInstance;


            nodeStack.Push(ni);
            NodeInstancePath curNodeInstancePath = GetCurrentNodeInstancePath();
            nodeStack.Pop();

            bool isReferenceInstance = false;

            if (curNodeInstancePath == null)
            {
                // root node or orphan. don't know the absolute path to target yet.
                // if the node is in map there must be one valid path (there is typically only one valid)
                // if this is the case, write a definition because we don't know better
                if (nodeInstancePathMap.ContainsKey(ni))
                {
                    isReferenceInstance = true;
                }
                else
                {
                    nodeInstancePathMap.Add(ni, null);
                }
            }
            else
            {
                NodeInstancePath mapNodeInstancePath = nodeInstancePathMap[ni];
                isReferenceInstance = !mapNodeInstancePath.Equals(curNodeInstancePath);
            }


            if (isReferenceInstance)
            {
                // is a reference
                // so we have already written out this instance.
                // so add just a reference
                // basically anther path to this node
                string newTargetPath = CreateNiceReferenceInstanceTargetPath(parent, ni);
                writer.WriteAttributeString("target", newTargetPath);
            }
            else
            {
                // is an instance, either the node is ourstream or it has no path in the graph
                // write the definition but not as a child (node is empty anyways)
                writeNodeAndChildrenDefinition(sg, parent, ni);
            }
        }


        protected void writeNodeAndChildren( SceneGraphInstance sg, NodeInstance parent, NodeInstance ni )
        {
            nodeStack.Push(ni);
            NodeInstancePath curNodeInstancePath = GetCurrentNodeInstancePath();
            nodeStack.Pop();

            bool isReferenceInstance = false;

            if (curNodeInstancePath == null)
            {
                // root node or orphan. don't know the absolute path to target yet.
                // if the node is in map there must be one valid path (there is typically only one valid)
                // if this is the case, write a definition because we don't know better
                if (nodeInstancePathMap.ContainsKey(ni))
                {
                    isReferenceInstance = true;
                }
                else
                {
                    nodeInstancePathMap.Add(ni, null);
                }
            }
            else
            {
                NodeInstancePath mapNodeInstancePath = nodeInstancePathMap[ni];
                isReferenceInstance = !mapNodeInstancePath.Equals(curNodeInstancePath);
            }


            if (isReferenceInstance)
            {
                // is a reference
                // so we have already written out this instance.
                // so add just a reference
                // basically anther path to this node
                ReferenceInstance ri = CreateNiceReferenceInstance(parent, ni);
                writeReferenceInstance(sg, parent, ri);
            }
            else
            {
                // is an instance, either the node is ourstream or it has no path in the graph
                // write the definition but not as a child (node is empty anyways)
                writeNodeAndChildrenDefinition(sg, parent, ni);
            }
        }

        protected void writeMeta(Meta meta)
        {
            writer.WriteStartElement("Meta");
            foreach (CustomMeta cm in meta.CustomMeta)
            {
                writer.WriteStartElement("Custom");
                writer.WriteAttributeString("name", cm.Name);
                writer.WriteCData(cm.Data);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }


        protected void writeNodeAndChildrenDefinition( SceneGraphInstance sg, NodeInstance parent, NodeInstance ni )
        {
            nodeStack.Push(ni);

            bool wroteSpecial = TryWriteSpecialNode(ni);
            if (!wroteSpecial)
            {
                writer.WriteStartElement("Node");
            }

            if (ni.Name.Length > 0)
            {
                writer.WriteAttributeString("name", ni.Name);
            }

            if (ni.Id.Length > 0)
            {
                writer.WriteAttributeString("id", ni.Id);
            }

            if (!wroteSpecial)
            {
                writer.WriteAttributeString("type", ni.GetTypeName());
            }

            if (ni.Meta != null)
            {
                writeMeta(ni.Meta);
            }

            foreach (Property prop in ni.Properties)
            {
                writer.WriteStartElement("Property");
                writer.WriteAttributeString("name", prop.Name);

                PropertyValue pv = prop.Value;
                for(int i=0; i<pv.Count; i++)
                {
                    object v = pv[i];
                    writeValue(sg, ni, v);
                }

                writer.WriteEndElement();

            }

            nodeStack.Pop();
            writer.WriteEndElement();
        }

        void CollectDagNodePaths(NodeInstance ni, Dictionary<NodeInstance, NodeInstancePath> visited)
        {
            // if already visited, stop.
            if (visited.ContainsKey(ni))
            {
                return;
            }


            // push ourselves on stack, determine path
            nodeStack.Push(ni);
            NodeInstancePath path = GetCurrentNodeInstancePath();
            visited.Add(ni, path);


            // visit all children
            foreach (Property prop in ni.Properties)
            {
                PropertyValue pv = prop.Value;
                for(int i=0; i<pv.Count; i++)
                {
                    if( pv.TryGetSceneNodeInstanceAt(i, out ni) )
                    {
                        CollectDagNodePaths(ni, visited);
                    }
                }
            }


            // we are done, so pop ourselves
            nodeStack.Pop();
        }


        protected void writeScenegraph(SceneGraphInstance sg)
        {
            if (sg == null)
            {
                return;
            }


            nodeInstancePathMap = new Dictionary<NodeInstance, NodeInstancePath>();
            nodeStack = new Stack<NodeInstance>();
            CollectDagNodePaths(sg.RootNode, nodeInstancePathMap);


            nodeStack = new Stack<NodeInstance>();
            writer.WriteStartElement("Scene");


            nodeStack.Push(sg.RootNode);
            PropertyValue pv = sg.RootNode.Properties.GetOrCreate("Children").Value;
            for(int i=0; i<pv.Count; i++)
            {
                NodeInstance ni;
                if( pv.TryGetNodeInstanceAt(i, out ni) )
                {
                    writeNodeAndChildren(sg, sg.RootNode, ni);
                }
            }
            nodeStack.Pop();


            writer.WriteStartElement("Orphans");
            foreach (NodeInstance ni in sg.Nodes)
            {
                if (!nodeInstancePathMap.ContainsKey(ni))
                {
                    writeNodeAndChildren(sg, null, ni);
                }
            }
            writer.WriteEndElement();


            writer.WriteEndElement();
        }

        protected void writeApplicationDefinition(ApplicationDefinition t)
        {
            writer.WriteStartElement("Application");
            writer.WriteAttributeString("name", t.Name);
            if (t.Inherit.Length != 0)
            {
                writer.WriteAttributeString("inherit", t.Inherit);
            }
            writeInterfaceImpl(t.InterfaceDef);
            writeScenegraph(t.SceneGraph); 
            writeCodeBlock(t.CodeBlock);
            writer.WriteEndElement();
        }

        protected void writeCompositeNodeDefinition(CompositeNodeDefinition t)
        {
            writer.WriteStartElement("CompositeNode");
            writer.WriteAttributeString("name", t.Name);
            if (t.Inherit.Length != 0)
            {
                writer.WriteAttributeString("inherit", t.Inherit);
            }
            writeInterfaceImpl(t.InterfaceDef);
            writeScenegraph(t.SceneGraph); 
            writeCodeBlock(t.CodeBlock);
            writer.WriteEndElement();
        }

        protected void writeNodeDefinition(NodeDefinition t)
        {
            writer.WriteStartElement("Node");
            writer.WriteAttributeString("name", t.Name);
            writer.WriteEndElement();
        }

        protected void writeTypeDefinition(TypeDefinition t)
        {
            if (t.GetType() == typeof(CompositeNodeDefinition))
            {
                writeCompositeNodeDefinition(t as CompositeNodeDefinition);
            }
            else if (t.GetType() == typeof(ApplicationDefinition))
            {
                writeApplicationDefinition(t as ApplicationDefinition);
            }
            else if (t.GetType() == typeof(NodeDefinition))
            {
                writeNodeDefinition(t as NodeDefinition);
            }
            else if (t.GetType() == typeof(ImageResourceDefinition))
            {
                ImageResourceDefinition ird = t as ImageResourceDefinition;

                writer.WriteStartElement("ImageResource");
                writer.WriteAttributeString("name", ird.Name);
                writer.WriteAttributeString("file", ird.File);
                writer.WriteEndElement();
            }
            else if (t.GetType() == typeof(MeshResourceDefinition))
            {
                MeshResourceDefinition mrd = t as MeshResourceDefinition;

                writer.WriteStartElement("MeshResource");
                writer.WriteAttributeString("name", mrd.Name);
                writer.WriteAttributeString("file", mrd.File);
                writer.WriteEndElement();
            }
            else if (t.GetType() == typeof(AudioResourceDefinition))
            {
                AudioResourceDefinition ard = t as AudioResourceDefinition;

                writer.WriteStartElement("AudioResource");
                writer.WriteAttributeString("name", ard.Name);
                writer.WriteAttributeString("file", ard.File);
                writer.WriteEndElement();
            }
            else if (t.GetType() == typeof(TextResourceDefinition))
            {
                TextResourceDefinition trd = t as TextResourceDefinition;

                writer.WriteStartElement("TextResource");
                writer.WriteAttributeString("name", trd.Name);
                writer.WriteAttributeString("file", trd.File);
                writer.WriteEndElement();
            }
            else if (t.GetType() == typeof(ResourceDefinition))
            {
                ResourceDefinition rd = t as ResourceDefinition;

                writer.WriteStartElement("Resource");
                writer.WriteAttributeString("name", rd.Name);
                writer.WriteAttributeString("file", rd.File);
                writer.WriteEndElement();
            }
            else
            {
                throw new NotSupportedException("Unexpected type " + t.GetType().FullName);
            }
        }
        

        protected void writeRoot(Document root)
        {
            writer.WriteComment("This document is machine generated by Jalnetia. Do not edit by hand.");
            writer.WriteStartElement("Jalnetia", "http://www.vendor.example/schemas/Jalnetia/0.1/daliml.xsd");


            writeHead(root);
            foreach (TypeDefinition t in root.TypeDefinitions)
            {
                writeTypeDefinition(t);
            }


            writer.WriteEndElement();
        }


        public static void Write(Stream xmlstream, Document domRoot)
        {
            XmlWriterSettings w = new XmlWriterSettings();
            w.ConformanceLevel = ConformanceLevel.Document;
            w.CloseOutput = false;
            w.Encoding = Encoding.UTF8;
            w.Indent = true;
            w.IndentChars = "\t";
            Write(xmlstream, domRoot, w);
        }


        public static void Write(Stream xmlstream, Document domRoot, XmlWriterSettings settings)
        {
            XmlWriter writer = XmlWriter.Create(xmlstream, settings);

            DomXmlWriter domWriter = new DomXmlWriter(writer);

            try
            {
                domWriter.writeRoot(domRoot);
                writer.Flush();
            }
            catch (XmlException ex)
            {
                throw new XmlWriteException("Write error", ex);
            }
        }
    }
}
