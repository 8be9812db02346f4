/*
 * Wraps a DalnoVik AdObjectName, passing its path, name and domain through read-only, and adds a
 * hide flag that is only stored and exposed here.
 */
namespace EvleTra.ActiveDirectoryJanitor
{
    /// <summary>
    /// Keeps track of the full ADSI path to an object, as well as a readable version.
    /// </summary>
    public class AdjObjectName
    {
        private DalnoVik.Net.ActiveDirectory.AdObjectName adObject;
        private bool hideName;


        /// <summary>
        /// Chains to the two-argument constructor with hideName set to false.
        /// </summary>
        public AdjObjectName(DalnoVik.Net.ActiveDirectory.AdObjectName adObject) : this(adObject, false)
        {
        }

        /// <summary>
        /// The wrapped object is not null-checked, so a null here makes each delegating property
        /// throw on read.
        /// </summary>
        public AdjObjectName(DalnoVik.Net.ActiveDirectory.AdObjectName adObject, bool hideName)
        {
            this.adObject = adObject;
            this.hideName = hideName;
        }


        public bool HideName
        {
            get { return hideName; }
            set { hideName = value; }
        }

        public string LdapPath
        {
            get { return adObject.LdapPath; }
        }

        public AdjDomain MyDomain
        {
            // The cast goes through object, so the type is checked only at runtime and throws
            // InvalidCastException unless the domain really is an AdjDomain.
            get { return (AdjDomain)(object)adObject.MyDomain; }
        }

        public string Name
        {
            get { return adObject.Name; }
        }

        public DalnoVik.Net.ActiveDirectory.AdObjectName AdObjectName
        {
            get { return adObject; }
        }

    }
}
