using System;

namespace DalnoVik.GroupPolicy
{
    /// <summary>
    /// Exception raised by client-side Group Policy extensions.
    /// </summary>
    public class GroupPolicyClientSideExtensionException : ApplicationException
    {
        public GroupPolicyClientSideExtensionException()
        {
        }
    }
}
