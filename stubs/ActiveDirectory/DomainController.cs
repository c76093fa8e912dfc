// Stand-in for the domain-controller locator of System.DirectoryServices.ActiveDirectory
// (DirectoryContext, DomainController), which Mono does not implement (even DirectoryContext's
// constructor throws NotImplementedException). Only the members part 012 calls. A domain controller
// is found over LDAP with System.DirectoryServices, which Mono implements: the server that the
// context names (for a domain context, the domain's name as a host) must answer its RootDSE with a
// default naming context; its name is the RootDSE's dnsHostName, else the name it was reached by.
using System;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;

namespace ActiveDirectoryStandIn
{
    public class DirectoryContext
    {
        public DirectoryContext(DirectoryContextType contextType, string name) : this(contextType, name, null, null) { }

        public DirectoryContext(DirectoryContextType contextType, string name, string username, string password)
        {
            ContextType = contextType;
            Name = name;
            UserName = username;
            Password = password;
        }

        public DirectoryContextType ContextType { get; private set; }
        public string Name { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }
    }

    public class DomainController
    {
        private DomainController(string name) { Name = name; }

        public string Name { get; private set; }

        /// <summary>The domain controller that a DirectoryServer context names.</summary>
        public static DomainController GetDomainController(DirectoryContext context)
        {
            if (context.ContextType != DirectoryContextType.DirectoryServer)
                throw new ArgumentException("The context must name a directory server.", "context");
            return Locate(context);
        }

        /// <summary>A domain controller of the domain that a Domain context names.</summary>
        public static DomainController FindOne(DirectoryContext context)
        {
            if (context.ContextType != DirectoryContextType.Domain)
                throw new ArgumentException("The context must name a domain.", "context");
            return Locate(context);
        }

        private static DomainController Locate(DirectoryContext context)
        {
            try
            {
                using (var rootDse = new DirectoryEntry("LDAP://" + context.Name + "/", context.UserName, context.Password))
                {
                    if (rootDse.Properties["defaultNamingContext"].Value == null)
                        throw new InvalidOperationException("'" + context.Name + "' serves no domain.");
                    return new DomainController(rootDse.Properties["dnsHostName"].Value as string ?? context.Name);
                }
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("No domain controller found for '" + context.Name + "': " + e.Message, e);
            }
        }
    }
}
