using System.Management;

using System.Xml;
using DalnoVik.Diagnostics;

namespace DalnoVik.GroupPolicy.Targets
{
    /// <summary>
    /// Models the criterion for matching the processor architecture.
    /// </summary>
    /// <seealso cref="TargetCriterionBase"/>
    public class ProcessorTargetCriterion : TargetCriterionBase
    {

        /// <summary>
        /// Initializes a new instance of the ProcessorTargetCriterion class, initializing it from an 
        /// XmlElement describing the metadata for the criterion
        /// </summary>
        /// <param name="xmlTargetCriterionRoot">XML element describing the metadata for this criterion.</param>
        public ProcessorTargetCriterion(XmlElement xmlTargetCriterionRoot)
            : base(xmlTargetCriterionRoot)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ProcessorTargetCriterion class.
        /// </summary>
        /// <param name="type">The target criterion type of the new ProcessorTargetCriterion (see 
        /// TargetCriterionBase.BuiltInCriterionTypes for a list of valid values).</param>
        public ProcessorTargetCriterion(string type)
            : base(type)
        {
        }

        public override int MetaDataVersion
        {
            get
            {
                return 1;
            }
        }

        protected override TargetCriterionItemBase GetNewTargetCriterionItem()
        {
            return new ProcessorTargetCriterionItem();
        }

    }

}
