/*
 * Each node keeps a table of the references other nodes hold to it, keyed by the Reference and
 * storing a Link back to the holder and its property. Node.AddParent and RemoveParent maintain it,
 * and the parent enumerations and Notify*Parents methods read it.
 */
using System.Collections.Generic;

namespace Jalnetia.Core
{
    public abstract partial class Node
    {
        #region Parents Database

        private ParentsDatabase m_parentsDatabase = new ParentsDatabase();

        private class ParentsDatabase
        {
            /// <summary>
            /// Dictionary.Add throws if r is already recorded, so the same Reference cannot be
            /// registered twice.
            /// </summary>
            public void AddParent(Node parentNode, int propertyId, Reference r)
            {
                parentReferences.Add(r, new Link(parentNode, propertyId, r));
            }

            /// <summary>
            /// Removal uses only r as the key; removing a reference that is not recorded does
            /// nothing.
            /// </summary>
            public void RemoveParent(Node parentNode, int propertyId, Reference r)
            {
                parentReferences.Remove(r);
            }

            /// <summary>
            /// This overload records the holding property by name instead of by id.
            /// </summary>
            public void AddParent(Node parentNode, string refProperty, Reference r)
            {
                parentReferences.Add(r, new Link(parentNode, refProperty, r));
            }

            public void RemoveParent(Node parentNode, string refProperty, Reference r)
            {
                parentReferences.Remove(r);
            }

        
            public IEnumerable<Link> AllReferences
            {
                get
                {
                    foreach (Link pr in parentReferences.Values)
                    {
                        yield return pr;
                    }
                }
            }



            /// <summary>
            /// Filters by holding node; ReferencesFromNodePropertyId below also requires the
            /// holder's property id to match.
            /// </summary>
            public IEnumerable<Link> ReferencesFromNode(Node source)
            {
                foreach (Link pr in parentReferences.Values)
                {
                    if (pr.SourceNode == source)
                    {
                        yield return pr;
                    }
                }
            }

                

            public IEnumerable<Link> ReferencesFromNodePropertyId(Node source, int propertyId)
            {
                foreach (Link pr in parentReferences.Values)
                {
                    if (pr.SourceNode == source && pr.SourcePropertyId == propertyId)
                    {
                        yield return pr;
                    }
                }
            }

            private Dictionary<Reference, Link> parentReferences = new Dictionary<Reference, Link>();
        }

#endregion
    }
}
