/*
 * Builds and serves an in-memory tree of the UNS hierarchy: namespaces under an empty root key,
 * then their domains, then each domain's top-level containers. On first use, OneLevelBrowse or
 * GetParents loads everything through Load and Reload. Reload runs LoadNamespaces, LoadDomains and
 * LoadRoots in that order, each feeding its result to the next, and then inverts the child map
 * with BuildParentByChild. All three maps compare keys without regard to case. Children absent
 * from the cache are fetched live on each request and not stored, and GetParents walks the
 * inverted map to list every parent chain of an object.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;


using Torritix.QuickConnect.Connectors.RalveLia.oimConfiguration;
using Torritix.QuickConnect.Connectors.RalveLia.oimImpl.oimNativeOperations;

using NLog;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl
{
  public class UnsTreeBrowser : ITreeBrowser, IParents
  {
    private readonly OimOperations _op;
    private readonly OimSchema _schema;
    /// <summary>
    /// Holds every cached object by XObjectKey; on a duplicate key the first object wins, see
    /// AddToDictionary.
    /// </summary>
    private Dictionary<string, OimSimpleObject> _rawObjects;
    /// <summary>
    /// Maps a parent key to its child keys; the empty-string key holds the namespaces.
    /// </summary>
    private Dictionary<string, List<string>> _childrenByParent;
    /// <summary>
    /// Maps a child key to its direct parents. It is built from _childrenByParent only after all
    /// loading, so it stays empty while the load runs.
    /// </summary>
    private Dictionary<string, List<string>> _parentsByChild;
    private readonly List<string> _ignoredObjects;
    /// <summary>
    /// Set only after loading completes, so a failed load is retried on the next call.
    /// </summary>
    private bool _loaded;

    public UnsTreeBrowser(OimOperations operations, OimSchema schema, List<string> ignoredObjects)
    {
      _op = operations;
      _schema = schema;
      // Copied, so later changes to the caller's list have no effect; a null list means nothing is
      // ignored.
      _ignoredObjects = new List<string>();

      if (ignoredObjects != null)
      {
        _ignoredObjects.AddRange(ignoredObjects);
      }
    }



    private readonly Logger log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// As an iterator, this loads the cache on the first enumeration rather than when called, so a
    /// load failure surfaces there. A null or empty root maps to the empty key, which returns the
    /// namespaces.
    /// </summary>
    public IEnumerable<OimSimpleObject> OneLevelBrowse(OimObjectId root)
    {
      Load();

      var strRoot = string.Empty;

      if (!OimObjectId.IsNullOrEmpty(root))
      {
        strRoot = root.XObjectKey;
      }

      List<string> childrenNodes;

      // Child keys whose objects are missing from _rawObjects are skipped silently.
      if (this._childrenByParent.TryGetValue(strRoot, out childrenNodes))
      {
        foreach (var childId in childrenNodes)
        {
          OimSimpleObject childObject;

          if (_rawObjects.TryGetValue(childId, out childObject))
          {
            yield return childObject;
          }
        }
      }
      else
      {
        /* if parent is not found among loaded nodes, then we trying to load direct chidren */

        OimObjectId xRoot = DomainXObjectKey.GetRealXObjectKey(OimObjectId.Create(strRoot));

        // Keys with no branch entry fall through to a live query on the key returned by
        // GetRealXObjectKey. These include a domain without top-level containers and any nested
        // container. Those results are not cached.
        foreach (var child in LiveTreeBrowse(xRoot))
        {
          yield return child;
        }

        yield break;
      }
    }


    /// <summary>
    /// This browser serves only browsing and GetParents; this member and GetParentsForce throw.
    /// </summary>
    public OimSimpleObject Lookup(OimObjectId id)
    {
      throw new NotSupportedException();
    }



    public List<OimParentNodeCollection> GetParents(OimObjectId objId, ChildRelation priorityRelation)
    {
      Load();

      var res = new List<OimParentNodeCollection>();

      if (OimObjectId.IsNullOrEmpty(objId))
      {
        return res;
      }

      // Starts with an empty chain; FindParents copies it at every branch, so each result list is
      // independent.
      FindParents(objId, new OimParentNodeCollection((string)null), res);
      return res;
    }

    public List<OimParentNodeCollection> GetParentsForce(OimSimpleObject obj, ChildRelation priorityRelation)
    {
      throw new NotSupportedException();
    }

    private void Load()
    {
      if(!_loaded)
      {
        Reload();
      }
    }

    private void Reload()
    {
      // New dictionaries are created before loading, so a retry after a failure starts from empty
      // rather than from partial data.
      _rawObjects = new Dictionary<string, OimSimpleObject>(StringComparer.OrdinalIgnoreCase);
      _childrenByParent = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
      _parentsByChild = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

      try
      {
        // The order matters. Domains are searched per loaded namespace and root containers per
        // loaded domain, and the parent map can only be built once all three levels are in
        // _childrenByParent.
        LoadRoots(LoadDomains(LoadNamespaces()));
        BuildParentByChild();
        _loaded = true;
      }
      catch (Exception e)
      {
        // Any failure is logged and passed on to the caller; the cache stays unloaded.
        log.DebugException("UnsTreeBrowser.Reload", e);
        throw;
      }
    }

    /* load namespaces */
    private List<OimSimpleObject> LoadNamespaces()
    {
      LogUtils.DebugLog(log, "UnsTreeBrowser.LoadNamespaces: Begin...");

      var rawNamespaces = new List<OimSimpleObject>();

      var ctx = new SearchObjectContext("UNSRoot", _op.DefaultFullSync);

      // LoadDomains later reads the namespace id from __unsObjectId__, requested here.
      ctx.RequestedAttributes.Add("__unsObjectId__");

      ctx.Handlers.Add(new CopyAttributeAttributeHandler("DisplayName", "__oimDisplayName__"));
      ctx.Handlers.Add(new CopyAttributeAttributeHandler("Ident_UNSRoot", "__unsObjectId__"));

      ctx.Condition = OimSearchCondition.CreateComparison("Ident_UNSRoot", OimSearchOperator.NotEqual, null,
        OimValType.String);

      foreach (var obj in _op.Search(ctx))
      {
        if (IsIgnoredObject(obj.Id))
        {
          continue;
        }

        rawNamespaces.Add(obj);

        LogUtils.DebugLog(log, "UnsTreeBrowser.LoadNamespaces: Found namespace:");
        LogUtils.DebugDumpOimObject(log, obj);


        AddToDictionary(this._rawObjects, obj.Id.XObjectKey, obj);
      }

      LogUtils.DebugLog(log, "UnsTreeBrowser.LoadNamespaces: ...End");

      // Registers all namespaces as children of the empty root key; AddBranch drops duplicate
      // keys.
      AddBranch(this._childrenByParent, string.Empty, rawNamespaces.Select(r => r.Id.XObjectKey).ToList());

      return rawNamespaces;
    }

    /* load domains */
    private List<OimSimpleObject> LoadDomains(List<OimSimpleObject> namespaces)
    {
      LogUtils.DebugLog(log, "UnsTreeBrowser.LoadDomains: Begin...");

      var rawDomains = new List<OimSimpleObject>();

      /* load domains by namespace, to find which domain is root */
      foreach (var ns in namespaces)
      {
        LogUtils.DebugLog(log, "UnsTreeBrowser.LoadDomains: Namespace:");
        LogUtils.DebugDumpOimObject(log, ns);

        var nsId = ns["__unsObjectId__"] as string;

        LogUtils.DebugLog(log, "UnsTreeBrowser.LoadDomains: NamespaceId: '{0}'", nsId);

        // Namespaces without this id are skipped, so they get no domains.
        if (string.IsNullOrEmpty(nsId))
        {
          LogUtils.DebugLog(log, "UnsTreeBrowser.LoadDomains: Skip namespace...");
          continue;
        }

        var ctx = new SearchObjectContext("vi_v_UNSDomain", _op.DefaultFullSync);

        ctx.RequestedAttributes.Add("__unsObjectId__");
        ctx.Handlers.Add(OimSimpleDisplayNameAttributeHandler.Instance);
        ctx.Handlers.Add(new CopyAttributeAttributeHandler("Ident_Domain", "__unsObjectId__"));

        /* get domains by namespace */
        ctx.Condition = OimSearchCondition.CreateComposite(OimSearchOperator.And,
          OimSearchCondition.CreateComparison("XProxyContext", OimSearchOperator.Equal, nsId, OimValType.String),
          OimSearchCondition.CreateComparison("Ident_Domain", OimSearchOperator.NotEqual, null, OimValType.String));

        // Domains of the namespace are matched through XProxyContext equal to its id, and they
        // come sorted by Ident_Domain.
        ctx.OrderBy = "Ident_Domain";

        var childrenNodes = new List<string>();

        /* find parent-child relations */
        var childRelations = new Dictionary<AeRelation, List<string>>();

        foreach (var domain in _op.Search(ctx))
        {
          if (IsIgnoredObject(domain.Id))
          {
            continue;
          }

          var domainObject = domain;


          // A row from the UNSRoot table gets a new key built by DomainXObjectKey.MakeXObjectKey
          // from its id and domain id, with all its attributes copied over. Later queries pass
          // keys through DomainXObjectKey.GetRealXObjectKey.
          if (string.Equals(domainObject.Id.TableName, "UNSRoot", StringComparison.OrdinalIgnoreCase)) /* Is fake domain (root-domain-container based on NS) */
          {

            domainObject = new OimSimpleObject(DomainXObjectKey.MakeXObjectKey(domain.Id, domain["__unsObjectId__"] as string));

            foreach (var attribute in domain.Attributes)
            {
              domainObject[attribute.Key] = attribute.Value;
            }
          }

          // The relation is looked up by the table name of the row as returned, not by that of the
          // object built above.
          var relation = _schema.GetParentChildRelation(domain.Id.TableName);

          // Without a relation, the domain is a direct child of the namespace. With one, only its
          // PK is collected per relation, so the hierarchy can be resolved below.
          if (relation == null)
          {
            LogUtils.DebugLog(log, "UnsTreeBrowser.LoadDomains: Found domain w/o parent-child relation:");
            LogUtils.DebugDumpOimObject(log, domainObject);

            if (AddToDictionary(this._rawObjects, domainObject.Id.XObjectKey, domainObject))
            {
              childrenNodes.Add(domainObject.Id.XObjectKey);
              rawDomains.Add(domainObject);
            }
          }
          else
          {
            LogUtils.DebugLog(log, "UnsTreeBrowser.LoadDomains: Found domain w parent-child relation: '{0}'", domainObject.Id);

            List<string> values;

            if (!childRelations.TryGetValue(relation, out values))
            {
              childRelations.Add(relation, values = new List<string>());
            }

            values.Add(domainObject.Id.PK);
          }
        }

        // AddBranch copies the keys into the dictionary's own list, which is why the same list can
        // be cleared and reused for the relation-based domains.
        AddBranch(this._childrenByParent, ns.Id.XObjectKey, childrenNodes);

        childrenNodes.Clear();

        /* Find root-level domains */
        foreach (var kv in childRelations)
        {
          // Creates one DomainBrowser per relation over the collected PKs. Browsing from null
          // yields the root-level domains, and FillDomainSubtree then adds their descendants
          // depth-first.
          var browser = new DomainBrowser(_op, kv.Key, kv.Value);

          foreach (var rootDomain in browser.OneLevelBrowse(null))
          {
            LogUtils.DebugLog(log, "UnsTreeBrowser.LoadDomains: Found root-level domain (using parent-child relation):");
            LogUtils.DebugDumpOimObject(log, rootDomain);

            // A domain that is already cached, for example one reached through another namespace,
            // is neither listed again nor descended into.
            if (AddToDictionary(_rawObjects, rootDomain.Id.XObjectKey, rootDomain))
            {
              childrenNodes.Add(rootDomain.Id.XObjectKey);
              rawDomains.Add(rootDomain);

              FillDomainSubtree(rootDomain, browser, rawDomains);
            }
          }
        }

        AddBranch(this._childrenByParent, ns.Id.XObjectKey, childrenNodes);
      }

      LogUtils.DebugLog(log, "UnsTreeBrowser.LoadDomains: ...End");

      // The result holds domains of every level, so LoadRoots searches containers for subdomains
      // too.
      return rawDomains;
    }

    private void LoadRoots(List<OimSimpleObject> domains)
    {
      LogUtils.DebugLog(log, "UnsTreeBrowser.LoadRoots: Begin...");

      foreach (var domain in domains)
      {
        LogUtils.DebugLog(log, "UnsTreeBrowser.LoadRoots: Process domain:");
        LogUtils.DebugDumpOimObject(log, domain);

        var domainId = domain["__unsObjectId__"] as string;

        var ctx = new SearchObjectContext("vi_v_UNSDomainAndContainer", _op.DefaultFullSync);

        ctx.Handlers.Add(OimSimpleDisplayNameAttributeHandler.Instance);

        // Matches only containers with no parent container in this domain; deeper containers are
        // left to LiveTreeBrowse.
        ctx.Condition = OimSearchCondition.CreateComposite(OimSearchOperator.And,
          OimSearchCondition.CreateComparison("Ident_Domain", OimSearchOperator.Equal, domainId, OimValType.String),
          OimSearchCondition.CreateComparison("ObjectKeyDomain", OimSearchOperator.Equal, DomainXObjectKey.GetRealXObjectKey(domain.Id.XObjectKey), OimValType.String),
          OimSearchCondition.CreateComparison("UID_ParentContainer", OimSearchOperator.Equal, null, OimValType.String));


        var childrenNodes = new List<string>();

        foreach (var node in _op.Search(ctx))
        {
          if (IsIgnoredObject(node.Id))
          {
            continue;
          }

          LogUtils.DebugLog(log, "UnsTreeBrowser.LoadRoots: Found root:");
          LogUtils.DebugDumpOimObject(log, node);

          // Duplicates are logged and skipped, so a container is listed under the first domain
          // that found it.
          if(AddToDictionary(this._rawObjects, node.Id.XObjectKey, node))
          {
            childrenNodes.Add(node.Id.XObjectKey);
          }
        }

        AddBranch(this._childrenByParent, domain.Id.XObjectKey, childrenNodes);
      }

      LogUtils.DebugLog(log, "UnsTreeBrowser.LoadRoots: ...End");
    }

    private List<OimSimpleObject> LiveTreeBrowse(OimObjectId rootXKey)
    {
      var live = new List<OimSimpleObject>();

      // An id without a PK yields an empty list instead of a query.
      if (string.IsNullOrEmpty(rootXKey.PK))
      {
        return live;
      }

      var ctx = new SearchObjectContext("vi_v_UNSDomainAndContainer", _op.DefaultFullSync);

      ctx.Handlers.Add(OimSimpleDisplayNameAttributeHandler.Instance);

      // Finds direct children by matching UID_ParentContainer against the PK. Ignored objects are
      // filtered out and nothing is written to the cache, so each call queries again.
      ctx.Condition = OimSearchCondition.CreateComparison("UID_ParentContainer", OimSearchOperator.Equal, rootXKey.PK,
        OimValType.String);

      foreach (var node in _op.Search(ctx))
      {
        if (IsIgnoredObject(node.Id))
        {
          continue;
        }

        live.Add(node);
      }

      return live;
    }

    private void AddBranch(Dictionary<string, List<string>> tree, string key, List<string> values)
    {
      // An empty value list creates no entry, so a key gets a branch here only when it has at
      // least one child.
      if (values.Count == 0)
      {
        return;
      }

      List<string> existingBranch;

      if (!tree.TryGetValue(key, out existingBranch))
      {
        tree.Add(key, existingBranch = new List<string>());
      }

      foreach (var value in values)
      {
        // Skips keys already under this parent and self-references, so an object is never its own
        // child. List.Contains compares case-sensitively here, unlike the dictionaries.
        if (existingBranch.Contains(value) || key == value)
        {
          continue;
        }
        
        existingBranch.Add(value);
      }
    }

    /// <summary>
    /// Recursion is depth-first. The AddToDictionary check stops it at any domain already cached,
    /// which also ends a loop if the relation data points back to an ancestor.
    /// </summary>
    private void FillDomainSubtree(OimSimpleObject parentDomain, DomainBrowser browser, List<OimSimpleObject> rawDomains)
    {
      foreach (var childDomain in browser.OneLevelBrowse(parentDomain.Id.XObjectKey))
      {
        LogUtils.DebugLog(log, "UnsTreeBrowser.FillDomainSubtree: Found sub-level domain:");
        LogUtils.DebugDumpOimObject(log, childDomain);
        LogUtils.DebugLog(log, "UnsTreeBrowser.FillDomainSubtree: Parent:");
        LogUtils.DebugDumpOimObject(log, parentDomain);

        if(!AddToDictionary(this._rawObjects, childDomain.Id.XObjectKey, childDomain))
        {
          continue;
        }

        rawDomains.Add(childDomain);

        List<string> children;

        if (!_childrenByParent.TryGetValue(parentDomain.Id.XObjectKey, out children))
        {
          _childrenByParent.Add(parentDomain.Id.XObjectKey, children = new List<string>());
        }

        // A domain reported as its own child is cached but not linked, which avoids a self-edge.
        if(parentDomain.Id != childDomain.Id)
        {
          children.Add(childDomain.Id.XObjectKey);
        }

        FillDomainSubtree(childDomain, browser, rawDomains);
      }
    }

    /// <summary>
    /// Detects duplicates through the exception thrown by Dictionary.Add, which leaves the existing
    /// entry in place. A null key, or any other failure, also ends in the catch and returns false.
    /// </summary>
    private bool AddToDictionary(Dictionary<string, OimSimpleObject> dic, string key, OimSimpleObject value)
    {
      try
      {
        dic.Add(key, value);
        return true;
      }
      catch (Exception e)
      {

        LogUtils.DebugException(log, "Such object is already in dictionary", e);
        LogUtils.DebugDumpOimObject(log, value);
      }

      return false;
    }

    /// <summary>
    /// Walks _parentsByChild depth-first, extending the chain by one parent per level. Example:
    /// container C under domain D under namespace N has parents [D], D has [N] and N has none, so
    /// the chain [D, N] is added. An object without parents adds nothing, because an empty chain is
    /// discarded.
    /// </summary>
    private void FindParents(OimObjectId id, OimParentNodeCollection parentsChain, List<OimParentNodeCollection> result)
    {
      if (OimObjectId.IsNullOrEmpty(id))
      {
        return;
      }

      List<string> parentNodes;

      this._parentsByChild.TryGetValue(id.XObjectKey, out parentNodes);

      // A chain ends when there are no parents or when the first parent is the empty root key.
      if (parentNodes == null || parentNodes.Count == 0 || parentNodes[0] == string.Empty)
      {
        if (parentsChain.Count > 0)
        {
          result.Add(parentsChain);
        }

        return;
      }

      var parents = new List<OimObjectId>();

      foreach (var parentId in parentNodes)
      {
        OimSimpleObject obj;

        // Parent keys with no cached object are dropped.
        if (_rawObjects.TryGetValue(parentId, out obj))
        {
          parents.Add(obj.Id);
        }
      }
      
      foreach (var parent in parents)
      {
        // Each parent gets its own copy of the chain, so two parents yield two separate results.
        var list = new OimParentNodeCollection(parentsChain);

        list.Add(parent);
        FindParents(parent, list, result);
      }
    }

    /// <summary>
    /// Scans every branch, so building the whole parent map costs time proportional to objects
    /// times links. Keys compare case-insensitively, and a parent key without a cached object is
    /// skipped.
    /// </summary>
    private List<OimSimpleObject> FindOneLevelParents(string xObjectKey)
    {
      var parents = new List<OimSimpleObject>();

      foreach (var child in _childrenByParent)
      {
        foreach (var xk in child.Value)
        {
          if (!string.Equals(xk, xObjectKey, StringComparison.OrdinalIgnoreCase))
          {
            continue;
          }
          
          OimSimpleObject obj;

          if (_rawObjects.TryGetValue(child.Key, out obj))
          {
            parents.Add(obj);
          }
        }
      }

      return parents;
    }

    private void BuildParentByChild()
    {
      foreach (var rawObject in _rawObjects)
      {
        /* get parents */

        var parents = FindOneLevelParents(rawObject.Key);

        List<string> parentNodes;

        // Every cached object gets an entry, possibly empty, so FindParents sees an empty list for
        // top nodes such as namespaces.
        if (!this._parentsByChild.TryGetValue(rawObject.Key, out parentNodes))
        {
          this._parentsByChild.Add(rawObject.Key, parentNodes = new List<string>());
        }

        foreach (var parent in parents)
        {
          // Duplicates and self-links are skipped using case-insensitive comparison.
          if (parentNodes.Contains(parent.Id.XObjectKey, StringComparer.OrdinalIgnoreCase))
          {
            continue;
          }

          if (string.Equals(rawObject.Key, parent.Id.XObjectKey, StringComparison.OrdinalIgnoreCase))
          {
            continue;
          }

          parentNodes.Add(parent.Id.XObjectKey);
        }
      }
    }

    private bool IsIgnoredObject(OimObjectId id)
    {
      // A null or empty id counts as ignored, so such search results never enter the cache.
      if (OimObjectId.IsNullOrEmpty(id))
      {
        return true;
      }

      // Matches XObjectKey against the ignore list case-insensitively.
      if (!string.IsNullOrEmpty(this._ignoredObjects.Find(s => string.Equals(s, id.XObjectKey, StringComparison.OrdinalIgnoreCase))))
      {
        return true;
      }

      return false;
    }
  }
}
