using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.AdConnectorBase
{
    /// <summary>
    /// The naming contexts (domains, partitions) the connector browses and imports from.
    /// </summary>
    public interface INamingContexts
    {
        int Count { get; }

        ContainerEntry GetByDn(string dn);

        ContainerEntry GetById(string id);

        /// <summary>
        /// Gets the naming context that holds the DN: the one with the longest DN that the DN ends with.
        /// </summary>
        ContainerEntry GetNearestNamingContext(string dn);

        IEnumerable<ContainerEntry> GetAllNamingContexts();
    }

    /// <summary>
    /// A plain list of naming contexts; DNs and ids compare case-insensitively.
    /// </summary>
    public class NamingContexts : INamingContexts
    {
        private readonly List<ContainerEntry> items = new List<ContainerEntry>();

        public void Add(ContainerEntry namingContext)
        {
            if (namingContext != null)
            {
                this.items.Add(namingContext);
            }
        }

        public bool Remove(ContainerEntry namingContext)
        {
            return this.items.Remove(namingContext);
        }

        public void Clear()
        {
            this.items.Clear();
        }

        public int Count
        {
            get { return this.items.Count; }
        }

        public ContainerEntry GetByDn(string dn)
        {
            return this.items.FirstOrDefault(nc => string.Equals(nc.Path, dn, StringComparison.OrdinalIgnoreCase));
        }

        public ContainerEntry GetById(string id)
        {
            return this.items.FirstOrDefault(nc => string.Equals(nc.Id, id, StringComparison.OrdinalIgnoreCase));
        }

        public ContainerEntry GetNearestNamingContext(string dn)
        {
            if (dn == null)
            {
                return null;
            }

            ContainerEntry nearest = null;

            foreach (ContainerEntry nc in this.items)
            {
                // The naming context is the DN itself or one of its ancestors (whole RDNs only)
                bool holds = string.Equals(dn, nc.Path, StringComparison.OrdinalIgnoreCase) ||
                    (dn.Length > nc.Path.Length &&
                     dn.EndsWith("," + nc.Path, StringComparison.OrdinalIgnoreCase));

                if (holds && (nearest == null || nc.Path.Length > nearest.Path.Length))
                {
                    nearest = nc;
                }
            }

            return nearest;
        }

        public IEnumerable<ContainerEntry> GetAllNamingContexts()
        {
            return this.items.ToArray();
        }
    }
}
