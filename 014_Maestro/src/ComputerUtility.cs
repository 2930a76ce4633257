using System;

namespace Maestro
{
    /// <summary>
    /// The name this computer is reached by. In a Windows failover cluster, cluster-aware programs
    /// run with _CLUSTER_NETWORK_NAME_ set to the cluster's virtual name, which is used then.
    /// </summary>
    public static class ComputerUtility
    {
        private const string ClusterNetworkNameVariable = "_CLUSTER_NETWORK_NAME_";

        public static bool IsClustered()
        {
            return !String.IsNullOrEmpty(Environment.GetEnvironmentVariable(ClusterNetworkNameVariable));
        }

        public static string ComputerName
        {
            get
            {
                string clusterName = Environment.GetEnvironmentVariable(ClusterNetworkNameVariable);
                return String.IsNullOrEmpty(clusterName) ? Environment.MachineName : clusterName;
            }
        }
    }
}
