/*
 * Represents one DOM document: descriptive strings, a list of using names, a namespace and the
 * collection of type definitions. The namespace is checked against a dotted-identifier pattern
 * whenever it comes through the constructor or the setter. The parameterless constructor leaves it
 * empty. ResolveAndReplace walks the type definitions that own a scene graph, resolves types and
 * then node paths on each graph, and adds their results into one report.
 */
using System;
using System.Collections.Generic;

namespace Jalnetia.Dom {
    public class Document : DomObject {
        private bool isModified = false;
        private string m_title = "";
        private string m_description = "";
        private string m_company = "";
        private string m_copyright = "";
        private string m_culture = "";
        /// <summary>
        /// Stored and returned as text; neither the default nor assigned values are parsed in this
        /// class.
        /// </summary>
        private string m_version = "1.0.*";
        private UsingCollection m_usingList = new UsingCollection();
        private string m_namespace = "";


        public Document() { }
        public Document(string namespaceName) {
            CheckValidNamespace(namespaceName);
            m_namespace = namespaceName;
        }

        /// <summary>
        /// Tests if a dom-document namespace is valid.
        /// </summary>
        public static bool IsValidNamespace(string name) {
            // Accepts one or more identifiers joined by single dots, each starting with a letter
            // or underscore. "Game.Scenes_2" passes, while "2Game", "Game..Scenes", "Game." and
            // the empty string fail. A null name makes IsMatch throw ArgumentNullException.
            System.Text.RegularExpressions.Regex validator =
                new System.Text.RegularExpressions.Regex(
                    @"^([_a-zA-Z][_a-zA-Z0-9]*)(\.[_a-zA-Z][_a-zA-Z0-9]*)*$");
            bool isValid = validator.IsMatch(name);
            return isValid;
        }

        private void CheckValidNamespace(string name) {
            if (!IsValidNamespace(name)) {
                // The message uses the runtime type name, so a derived class reports its own name.
                throw new InvalidNamespaceDomException(string.Format("{0} namespace name {1} is not valid.", GetType().Name, name));
            }
        }

        public string Title {
            get {
                return m_title;
            }
            set {
                m_title = value;
            }
        }

        public string Description {
            get {
                return m_description;
            }
            set {
                m_description = value;
            }
        }

        public string Company {
            get {
                return m_company;
            }
            set {
                m_company = value;
            }
        }

        public string Copyright {
            get {
                return m_copyright;
            }
            set {
                m_copyright = value;
            }
        }

        public string Culture {
            get {
                return m_culture;
            }
            set {
                m_culture = value;
            }
        }

        public string Version {
            get {
                return m_version;
            }
            set {
                m_version = value;
            }
        }

        public UsingCollection UsingList {
            get {
                return m_usingList;
            }
        }

        public string Namespace {
            get {
                return m_namespace;
            }
            set {
                // Validation runs before assignment, so a rejected value leaves the previous
                // namespace in place.
                CheckValidNamespace(value);
                m_namespace = value;
            }
        }


        /// <summary>
        /// A plain flag that nothing in this class sets, so it changes only when a caller assigns
        /// it.
        /// </summary>
        public bool IsModified {
            get {
                return isModified;
            }
            set {
                isModified = value;
            }
        }

        private TypeDefinitionCollection m_typeDefinitions = new TypeDefinitionCollection();
        public TypeDefinitionCollection TypeDefinitions {
            get {
                return m_typeDefinitions;
            }
        }

        public override string ToString() {
            return String.Format("Document(NS={0})", m_namespace);
        }


        /// <summary>
        /// Resolves all unresolved types and node paths in the scene graphs of the document.
        /// </summary>
        public ResolveAndReplaceResults ResolveAndReplace(IEnumerable<string> refAssemblies, IEnumerable<string> assemblySearchPath) {
            int totalUnresolvedPaths = 0;
            int totalResolvedPaths = 0;
            System.Collections.Specialized.StringCollection allUnresTypes =
                new System.Collections.Specialized.StringCollection();
            System.Collections.Specialized.StringCollection allUnresPaths =
                new System.Collections.Specialized.StringCollection();
            int totalResolvedTypes = 0;

            // Only definitions derived from TypeWithInnerSceneDefinition own a scene graph. Every
            // other definition is skipped and adds nothing to the totals.
            foreach (TypeDefinition td in TypeDefinitions) {
                TypeWithInnerSceneDefinition tisd = td as TypeWithInnerSceneDefinition;
                if (tisd != null) {
                    // Type resolving
                    SceneGraphInstance sgi = tisd.SceneGraph;
                    // Types are resolved first and node paths second, both on the same graph, for
                    // each definition in collection order.
                    TypeResolveResults typeResolveResults = TypeResolver.ResolveAndReplaceTypes(this, sgi, refAssemblies, assemblySearchPath);
                    totalResolvedTypes += typeResolveResults.ResolvedTypesCount;
                    foreach (string typeName in typeResolveResults.UnresolvedTypes) {
                        // Names are appended as reported, so an unresolved type found in two
                        // graphs appears twice.
                        allUnresTypes.Add(typeName);
                    }

                    // NodePath resolving
                    NodePathResolverResult nodePathResolverResult 
                        = NodePathResolver.ResolveAndReplacePathsToNodeInstance(sgi);

                    totalUnresolvedPaths += nodePathResolverResult.UnresolvedPathsCount;
                    totalResolvedPaths += nodePathResolverResult.ResolvedPathsCount;

                    // Unresolved paths
                    foreach (string newPath in nodePathResolverResult.UnresolvedPaths) {
                        allUnresPaths.Add(newPath);
                    }
                }
            }

            // With no scene-graph definitions, both results carry zero counts and empty lists.
            return new ResolveAndReplaceResults(
                new TypeResolveResults(totalResolvedTypes, allUnresTypes),
                new NodePathResolverResult(totalResolvedPaths, totalUnresolvedPaths, allUnresPaths)
                );
        }
    }
}
