using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.Server.Calculators
{
    /// <summary>
    /// The class that calculates whether an object fits into a specific scope.
    /// </summary>
    public class ScopeCalculator
    {
        #region Private members

        /// <summary>
        /// The configured containers are resolved once, in the constructor. An empty scope is kept
        /// as a shared empty array and means no restriction.
        /// </summary>
        private readonly ICollection<ContainerEntry> scope;
        private readonly IBrowse browser;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ScopeCalculator"/> class.
        /// </summary>
        /// <param name="scope">The specific scope of calculation.</param>
        /// <param name="browser">
        /// The object that allows browsing the connector.
        /// </param>
        /// <exception cref="ArgumentNullException">In case if any parameter is null.</exception>
        public ScopeCalculator(ContainerNodeCollection scope, IBrowse browser)
        {
            #region Initialization and Parameters Validation

            if (scope == null)
            {
                throw new ArgumentNullException("scope");
            }

            if (browser == null)
            {
                throw new ArgumentNullException("browser");
            }

            #endregion

            this.browser = browser;

            // Each container node is looked up by id through the browser, so scope checks compare
            // against browser entries rather than raw node ids.
            if (scope.Count != 0)
            {
                this.scope = new List<ContainerEntry>(scope.Count);
                foreach (var containerNode in scope)
                {
                    
                    this.scope.Add(browser.LookupContainerById(containerNode.ContainerId));

                }
            }
            else
            {
                this.scope = EmptyArray<ContainerEntry>.Instance;
            }

            
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Checks whether a specified object meets the scope.
        /// </summary>
        /// <returns>
        /// True if a specified object meets the scope, false - otherwise.
        /// </returns>
        public bool MeetScope(SystemEntry entry)
        {
            // A null entry is rejected even when the scope is empty and the object would otherwise
            // pass.
            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }

            // No configured containers means every object is in scope.
            if (scope.Count == 0)
            {
                return true;
            }

            // An object is in scope if any configured container is its parent, as judged by the
            // browser's IsParent. It is enough for one container to match.
            return scope.Any(container => browser.IsParent(container, entry));
        }
        #endregion
    }
}
