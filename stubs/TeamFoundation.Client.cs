// Stand-in for Microsoft.TeamFoundation.Client, the Team Foundation Server client: a server's
// project collection with its work item store (in memory, see WorkItemTracking.Client.cs). Signing
// in is not rebuilt: Authenticate accepts, and the identity carries no attributes. It holds only
// the members that this project calls.
using System;
using System.Collections.Generic;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation.Client
{
    public class UICredentialsProvider
    {
    }

    public class TeamFoundationIdentity
    {
        public string GetAttribute(string name, string defaultValue)
        {
            return defaultValue;
        }
    }

    public class TfsTeamProjectCollection
    {
        private readonly WorkItemStore _workItemStore = new WorkItemStore();

        internal TfsTeamProjectCollection(string uri)
        {
            Name = uri;
        }

        public string Name { get; }
        public bool HasAuthenticated { get; private set; }
        public TeamFoundationIdentity AuthorizedIdentity { get; } = new TeamFoundationIdentity();

        public void Authenticate()
        {
            HasAuthenticated = true;
        }

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(WorkItemStore) ? _workItemStore : null;
        }
    }

    public class TeamFoundationServer
    {
        internal TeamFoundationServer(string uri)
        {
            TfsTeamProjectCollection = new TfsTeamProjectCollection(uri);
        }

        public TfsTeamProjectCollection TfsTeamProjectCollection { get; }
    }

    public static class TeamFoundationServerFactory
    {
        private static readonly Dictionary<string, TeamFoundationServer> Servers = new Dictionary<string, TeamFoundationServer>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The one server object for the URI, so its work items outlast each query.
        /// </summary>
        public static TeamFoundationServer GetServer(string uri, UICredentialsProvider credentialsProvider)
        {
            TeamFoundationServer server;
            if (!Servers.TryGetValue(uri, out server))
                Servers[uri] = server = new TeamFoundationServer(uri);
            return server;
        }
    }
}
