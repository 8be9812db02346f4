/*
 * Describes one computer-account property the scanner can collect: the member name to call on a
 * provider object, the column's caption and width, a tooltip, its result type and a cost tier. The
 * settings page sorts these objects into lists by Cost, shows them through ToString, and writes
 * the user's checks back into Enabled. At scan time InvokeProperty calls the named member on a
 * provider by reflection. When a replacement text is set and the license check fails, it returns
 * that text instead.
 */
using System;
using System.Reflection;
using System.DirectoryServices;
using DalnoVik;
using DalnoVik.Diagnostics;
using DalnoVik.Net.ActiveDirectory;

namespace EvleTra.ActiveDirectoryJanitor
{
    /// <summary>
    /// Holds a description of a property that can be scanned.
    /// </summary>
    internal class ScanProperty
    {
        // Holds the name of the property
        private string name;
        private string displayName;
        private int columnWidth;
        /// <summary>
        /// Whether the property is collected; the settings page sets it from the check state of its
        /// list item.
        /// </summary>
        private bool enabled;

        // You can optionally decide to replace values that contains a certain value.
        private string replaceText = "";

        // The type that provides the service
        private Type providerType;

        // How expensive is this property (memory / time wise)
        private PropertyCost cost;

        // Optional properties are completely removed when disabled in the UI
        private bool optional;

        // Holds the data type returned from this property.
        private Type dataType;

        // Holds a description of the property
        private string tip;

        // Specifies if this column should be viewed as a weight graph or a normal graph
        private bool useWeightGraph;

        /// <summary>
        /// Instantiates a new ScanValue object. This constructor is generally
        /// used by properties that requires a server call.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="displayName"></param>
        /// <param name="columnWidth"></param>
        /// <param name="tip"></param>
        /// <param name="dataType"></param>
        public ScanProperty(string name, string displayName, int columnWidth, string tip, Type dataType)
        {
            // This form leaves providerType null, cost at the enum's default value, replaceText
            // empty and useWeightGraph false; only enabled starts true.
            this.name = name;
            this.displayName = displayName;
            this.columnWidth = columnWidth;
            this.enabled = true;
            this.optional = false;
            this.dataType = dataType;
            this.tip = tip;
        }

        /// <summary>
        /// Instantiates a new ScanValue object. This constructor is generally
        /// used for internal properties, properties that are derived from the
        /// DirectoryEntry object in the Janitor.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="providerType"></param>
        /// <param name="displayName"></param>
        /// <param name="columnWidth"></param>
        /// <param name="enabled"></param>
        /// <param name="cost"></param>
        /// <param name="tip"></param>
        /// <param name="optional"></param>
        /// <param name="dataType"></param>
        /// <param name="replaceText"></param>
        public ScanProperty(string name, Type providerType, string displayName, int columnWidth,
            bool enabled, PropertyCost cost, string tip, bool optional, Type dataType, string replaceText,
            bool useWeightGraph)
        {
            this.name = name;
            this.displayName = displayName;
            this.columnWidth = columnWidth;
            this.enabled = enabled;
            this.providerType = providerType;
            this.cost = cost;
            this.optional = optional;
            this.dataType = dataType;
            this.replaceText = replaceText;
            this.tip = tip;
            this.useWeightGraph = useWeightGraph;
        }

        /// <summary>
        /// Shorthand for the full constructor with no replacement text and a normal graph.
        /// </summary>
        public ScanProperty(string name, Type providerType, string displayName, int columnWidth,
            bool enabled, PropertyCost cost, string tip, bool optional, Type dataType) :
            this (name, providerType, displayName, columnWidth, enabled, cost, tip, optional, dataType, "", false)
        {
        }

        /// <summary>
        /// Returns the value of the display name property. This is needed to display
        /// the property correctly under .NET 1.1 since the Xceed smart UI does not
        /// support custom formatting.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // CheckedListBox draws its items through ToString, so this is the text shown in the
            // settings page lists.
            return this.DisplayName;
        }

        public bool UseWeightGraph
        {
            get{ return this.useWeightGraph; }
        }

        /// <summary>
        /// Every time this property gets invoked it threads through this function.
        /// You can then customize and decide what should happen when the invoke fails
        /// and also optionally replace the result with something else.
        /// </summary>
        /// <param name="provider"></param>
        /// <returns></returns>
        public virtual object InvokeProperty(object provider)
        {
            // The real member is called whenever the license check passes or no replacement is
            // configured. Replacement happens only when both fail: with replaceText "x" and a
            // failing license check, the method returns "x" without touching provider.
            if ((Licensing.LicenseIsOk) || (this.replaceText == ""))
            {
                object ret;

                try
                {
                    // Calls the method or reads the property named by name on provider, with no
                    // arguments. Binding goes through providerType, which only the longer
                    // constructors set.
                    ret = this.providerType.InvokeMember(this.name, BindingFlags.InvokeMethod |
                        BindingFlags.GetProperty, null, provider, null);
                }
                catch (Exception ex)
                {
                    // Reflection wraps an exception thrown inside the invoked member in a
                    // TargetInvocationException, so the inner exception is rethrown to give
                    // callers the member's own error.
                    if (ex.InnerException != null)
                    {
                        ex = ex.InnerException;
                    }
                    throw ex;
                }

                return ret;
            }
            else
            {
                return this.replaceText;
            }
        }

        public string Name
		{
			get{ return name; }
		}

        public string DisplayName
        {
            get{ return displayName; }
        }

        public string Tip
        {
            get{ return tip; }
        }

        public bool Optional
        {
            get{ return optional; }
        }

        public bool Enabled
        {
            get{ return enabled; }
            set{ enabled = value; }
        }

        public int ColumnWidth
        {
            get{ return columnWidth; }
            set{ columnWidth = value; }
        }

        /// <summary>
        /// Decides which of the four lists on the settings page shows this property; a value
        /// outside those four tiers is never listed there.
        /// </summary>
        public PropertyCost Cost
        {
            get{ return cost; }
        }

        public Type DataType
        {
            get{ return dataType; }
        }
    }
}
