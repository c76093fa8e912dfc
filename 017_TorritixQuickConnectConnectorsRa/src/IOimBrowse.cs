using System.Collections.Generic;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.RalveLia {
    /// <summary>
    /// String constants naming the supported database types, so callers compare against one
    /// spelling instead of repeating literals.
    /// </summary>
    public static class DbTypes {
        public const string MsSql = "MSSQL";
        public const string Oracle = "Oracle";
    }

    /// <summary>
    /// Browsing contract over the container tree. Search must reread the current state on every
    /// call rather than serve a cached snapshot.
    /// </summary>
    public interface IOimBrowse {
        /// <summary>
        /// Looks up the container by the container id. The container id can be retrieved from
        /// the SystemEntry's Container property.
        /// </summary>
        /// <param name="containerId"></param>
        /// <returns></returns>
        ContainerEntry LookupContainerById(string containerId);

        /// <summary>
        /// Lookups a container by path and returns a ContainerEntry instance on success. Otherwise, returns null.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        ContainerEntry LookupContainerByPath(string path);

        /// <summary>
        /// Determines if the parentContainer is a parent of the possibleChildContainer. A return value
        /// of true indicates that the container is the parent or one of the grand-parents of the
        /// possibleChildContainer.
        /// </summary>
        /// <param name="parentContainer"></param>
        /// <param name="possibleChildContainer"></param>
        /// <returns></returns>
        bool IsParent(ContainerEntry parentContainer, ContainerEntry possibleChildContainer);

        /// <summary>
        /// Determines if the parentContainer is a parent of the possibleChild. A return value
        /// of true indicates that the container is the parent or one of the grand-parents of the
        /// possibleChild.
        /// </summary>
        /// <param name="parentContainer"></param>
        /// <param name="possibleChild"></param>
        /// <returns></returns>
        bool IsParent(ContainerEntry parentContainer, SystemEntry possibleChild);

        /// <summary>
        /// Starting from the rootPath parameter recursively lists the containers and values contained in
        /// those containers that are of interest for the synchronization. Every time the method is called it must
        /// pickup the current state of the directory.
        /// </summary>
        /// <param name="rootPath"></param>
        /// <returns></returns>
        IEnumerable<ContainerEntry> Search(string rootPath);
    }
}
