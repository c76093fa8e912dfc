/*
 * Keyed collection of ContainerNode objects whose key is each node's ContainerId; only this
 * assembly can construct one.
 */
using System;
using Converter=System.Converter<Torritix.QuickConnect.ServiceModel.ContainerNode,string>;

namespace Torritix.QuickConnect.ServiceModel
{
    public class ContainerNodeCollection : ConfigurationObjectsKeyedCollection<string, ContainerNode>
    {
        internal ContainerNodeCollection() : base(node => node.ContainerId)
        {
        }
    }
}
