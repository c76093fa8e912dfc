namespace Torritix.QuickConnect.Connectors.ArsConnector
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Torritix.QuickConnect.Connectors.AdsiConnector;
    using Torritix.QuickConnect.UnifiedConnectorModel;

    /// <summary>
    /// Represents an ARS service account's knowledge of naming contexts one level beneath
    /// the rDSE.
    /// </summary>
    /// <remarks>
    /// Not threadsafe.
    /// </remarks>
    internal class ArsNamingContexts : INamingContexts
    {
        #region Private Members

        private readonly NamingContexts namingContexts = new NamingContexts();

        private readonly List<ContainerEntry> managedDomains = new List<ContainerEntry>();

        private readonly List<ContainerEntry> managedAdamPartitions = new List<ContainerEntry>();

        private ContainerEntry activeDirectoryNode;

        private ContainerEntry adamNode;
        #endregion

        #region INamingContexts Members

        /// <summary>
        /// Gets or sets the <see cref="ContainerEntry"/> referencing the Active Directory
        /// naming context object.
        /// </summary>
        /// <value>The <see cref="ContainerEntry"/> referencing the Active Directory naming context
        /// object or null, if not yet set.</value>
        public ContainerEntry ActiveDirectoryNode
        {
            get
            {
                return activeDirectoryNode;
            }

            set
            {
                // Takes the previous node out of the lookup before the new one is added, so
                // replacing a node leaves no stale entry.
                if (activeDirectoryNode != null)
                    namingContexts.Remove(activeDirectoryNode);

                activeDirectoryNode = value;
                // A null value is still passed to Add.
                namingContexts.Add(value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="ContainerEntry"/> referencing the ADAM LDS
        /// naming context object.
        /// </summary>
        /// <value> The <see cref="ContainerEntry"/> referencing the ADAM LDS naming context
        /// object or null if not yet set.</value>
        public ContainerEntry AdamNode
        {
            get
            {
                return adamNode;
            }

            set
            {
                if (adamNode != null)
                    namingContexts.Remove(adamNode);

                adamNode = value;
                namingContexts.Add(value);
            }
        }

        /// <summary>
        /// Gets or sets the collection of the <see cref="ContainerEntry"/> referencing
        /// the Active Directory domain naming context objects.
        /// This is the collection of managed domains in an ARS/DE project - those which
        /// the connector can interact with at this point in time.
        /// </summary>
        /// <value>The IEnumerable of <see cref="ContainerEntry"/> referencing the Active
        /// Directory domain naming context objects.</value>
        /// <remarks>
        /// The returned collection is completely managed by this instance.  Do not alter
        /// the collection.
        /// </remarks>
        public IEnumerable<ContainerEntry> ManagedDomains
        {
            get
            {
                return managedDomains;
            }

            // Entries of the old list are removed from the lookup before the list is cleared;
            // otherwise they would stay findable after being replaced.
            set
            {
                // Remove the old managed domains
                foreach (ContainerEntry child in managedDomains)
                {
                    namingContexts.Remove(child);
                }

                managedDomains.Clear();

                // Add the new managed domains
                foreach (ContainerEntry child in value)
                {
                    managedDomains.Add(child);
                    namingContexts.Add(child);
                }
            }
        }

        /// <summary>
        /// Gets or sets the collection of the <see cref="ContainerEntry"/> referencing the
        /// AD LDS application partition naming context objects.
        /// </summary>
        /// <value>The IEnumerable of <see cref="ContainerEntry"/> referencing the AD LDS
        /// application partition naming context objects.</value>
        public IEnumerable<ContainerEntry> ManagedAdamPartitions
        {
            get
            {
                return managedAdamPartitions;
            }

            set
            {
                // Remove the old managed ADAM application partitions
                foreach (ContainerEntry child in managedAdamPartitions)
                {
                    namingContexts.Remove(child);
                }

                managedAdamPartitions.Clear();

                // Add the new managed ADAM application partitions
                foreach (ContainerEntry child in value)
                {
                    managedAdamPartitions.Add(child);
                    namingContexts.Add(child);
                }
            }
        }

        /// <summary>
        /// An easier method to test if the supplied DN refers to the 'rDSE'
        /// equivalent naming context for the Active Directory service.
        /// </summary>
        /// <param name="dn">The DN of an object to test.</param>
        /// <returns>True if the supplied DN refers to the AD rDSE area.</returns>
        public bool IsActiveDirectoryNode(string dn)
        {
            // Throws NullReferenceException if called before ActiveDirectoryNode is set or after
            // Clear.
            return this.activeDirectoryNode.Path.Equals(dn, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// An easier method to test if the supplied DN refers to the 'rDSE'
        /// equivalent naming context for the ADAM service.
        /// </summary>
        /// <param name="dn">The DN of an object to test.</param>
        /// <returns>True if the supplied DN refers to the AM rDSE area.</returns>
        public bool IsAdamNode(string dn)
        {
            // Throws NullReferenceException if called before AdamNode is set or after Clear.
            return this.adamNode.Path.Equals(dn, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Tests to see if the supplied <see cref="ContainerEntry"/> is included
        /// in the collection of managed domains.
        /// </summary>
        /// <param name="entry">The <see cref="ContainerEntry"/> to test.</param>
        /// <returns>True if the <see cref="ContainerEntry"/> is included in the
        /// ManagedDomains collection.</returns>
        public bool IsManagedDomain(ContainerEntry entry)
        {
            foreach (ContainerEntry managedDomain in this.ManagedDomains)
            {
                // Matches on Id without regard to case rather than on object identity, so a
                // separate entry carrying the same ID counts as managed.
                if (managedDomain.Id.Equals(entry.Id, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Tests to see if the supplied <see cref="ContainerEntry"/> is included
        /// in the collection of managed AD LDS application partitions.
        /// </summary>
        /// <param name="entry">The <see cref="ContainerEntry"/> to test.</param>
        /// <returns>True if the <see cref="ContainerEntry"/> is included in the
        /// ManagedAdamPartitions collection.</returns>
        public bool IsManagedAdamPartition(ContainerEntry entry)
        {
            foreach (ContainerEntry managedDomain in this.ManagedAdamPartitions)
            {
                if (managedDomain.Id.Equals(entry.Id, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Removes all <see cref="ContainerEntry"/> items from this
        /// collection.
        /// </summary>
        public void Clear()
        {
            this.activeDirectoryNode = null;
            this.adamNode = null;
            this.managedDomains.Clear();
            this.managedAdamPartitions.Clear();
            // Resets every role field and list along with the lookup, so no stale node stays
            // reachable.
            this.namingContexts.Clear();
        }

        /// <summary>
        /// Gets the number of naming context items known.
        /// </summary>
        public int Count
        {
            get
            {
                // Counts the combined lookup, which includes both nodes and both managed lists.
                return this.namingContexts.Count;
            }
        }

        /// <summary>
        /// Gets a <see cref="ContainerEntry"/> object by its directory path.
        /// </summary>
        /// <param name="dn">The DN of the container to locate.</param>
        /// <returns>The requested <see cref="ContainerEntry"/> object.  If
        /// a suitable object is not found, null is reutnred.</returns>
        public ContainerEntry GetByDn(string dn)
        {
            return namingContexts.GetByDn(dn);
        }

        /// <summary>
        /// Gets a <see cref="ContainerEntry"/> object by its GUID
        /// formatted as a string.
        /// </summary>
        /// <param name="id">The string-formatted GUID of the container to
        /// locate.</param>
        /// <returns>The requested <see cref="ContainerEntry"/> object. If
        /// a suitable object is not found, null is returned.</returns>
        public ContainerEntry GetById(string id)
        {
            return namingContexts.GetById(id);
        }

        /// <summary>
        /// Gets the 'managed naming context' from the supplied DN for
        /// an object.
        /// </summary>
        /// <param name="dn">The distinguished name of an object for which the
        /// parent naming context should be returned.</param>
        /// <returns>The <see cref="ContainerEntry"/> of the naming context.</returns>
        public ContainerEntry GetNearestNamingContext(string dn)
        {
            return namingContexts.GetNearestNamingContext(dn);
        }

        /// <summary>
        /// Gets an IEnumerable of <see cref="ContainerEntry"/> object representing naming contexts
        /// a single level under the rDSE naming context that is known by this service account.
        /// </summary>
        /// <returns>An IEnumerable of <see cref="ContainerEntry"/> object known by this
        /// NamingContexts collection.</returns>
        public IEnumerable<ContainerEntry> GetAllNamingContexts()
        {
            return namingContexts.GetAllNamingContexts();
        }

        #endregion
    }
}
