using System;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using Engine;


namespace VPNPolicyTool.Policy
{
    /// <summary>
    /// Class IKE section
    /// </summary>
    public class IKESection
    {
        // Holds policy IKE parameters 
        private NameValueCollection myIKEParameters;
        // Holds policy list of IKE proposals 
        private ArrayList myIKEProposals;

        /// <summary>
        /// IKESection constructor
        /// </summary>
		public IKESection()
		{
			// Create IKE proposal list and add first proposal
            myIKEProposals = new ArrayList();
            // A new section always starts with one default proposal; RemoveAllProposals can bring
            // the count down to zero.
            myIKEProposals.Add(new IKEProposal());
            // Creates IKE parameter list              
            myIKEParameters = new NameValueCollection();

            // IKE parameter list is filled with empty values
            SetIKEParameter(
                CommonDefinition.IKE_ADDR,      "");
            // These keys are set first, so a NameValueCollection keeps them at the front and
            // ToString writes them before any keys added later.
            SetIKEParameter(
                CommonDefinition.IKE_VERSION,   "");
            SetIKEParameter(
                CommonDefinition.IKE_MODE,      "");
		}

        /// <summary>
        /// Returns IKE parameter
        /// </summary>
        /// <param name="name">Parameter name</param>
        /// <returns>Parameter value</returns>
        public string GetIKEParameter(string name)
        {
            // Returns null when the name was never set or has been removed.
            return myIKEParameters.Get(name);
        }

        /// <summary>
        /// Sets IKE parameters
        /// </summary>
        /// <param name="name">Parameter name</param>
        /// <param name="value">Parameter value</param>
        public void SetIKEParameter(string name, string value)
        {            
            // Rekeying threshold below 70 % (other than 0) is raised to 70 %
            if (name == CommonDefinition.IKE_REKEY_THRESHOLD &&
                int.Parse(value) < 70 && 
                int.Parse(value) != 0)
            {                
                // Example: 50 becomes 70, while 0 and 85 are kept. A threshold value that is not a
                // whole number makes int.Parse throw before anything is stored.
                value = "70"; 
            }

            // Set replaces any earlier value for the name and does not add a second entry.
            myIKEParameters.Set(name, value);
        }

        /// <summary>
        /// Adds new IKE proposal
        /// </summary>
        /// <param name="parameters">Proposal parameters</param>
        public void AddNewProposal(params String[] parameters)
        {
            // Added at the end of the list, so it is written after the proposals already there.
            myIKEProposals.Add(new IKEProposal(parameters));
        }

        /// <summary>
        /// Returns IKE parameter list
        /// </summary>
        /// <returns>IKE parameter list</returns>
        public NameValueCollection GetIKEParameters()
        {
            return myIKEParameters;
        }

        /// <summary>
        /// Returns IKE proposal list
        /// </summary>
        public ArrayList IKEProposals
        {
            get
            {
                return myIKEProposals;
            }
        }

        /// <summary>
        /// Removes all IKE proposals
        /// </summary>
		public void RemoveAllProposals()
		{
			myIKEProposals.Clear();
		}
        #region Internal methods

        /// <summary>
        /// Returns IKE proposal parameter
        /// </summary>
        /// <param name="paramName">Parameter name</param>
        /// <param name="index">Proposal index</param>
        /// <returns>Parameter value</returns>
        internal string GetIKEProposalParameter(string paramName, int index)
        {
            string value = "";

            // An index past the end gives an empty string, not an exception. A negative index is
            // not checked here, and the list indexer throws on it.
            if (index >= myIKEProposals.Count)
            {
                return value;
            }

            IKEProposal prop = (IKEProposal)myIKEProposals[index];
            value = prop.GetParameter(paramName);

            return value;
        }

        /// <summary>
        /// Removes IKE parameter
        /// </summary>
        /// <param name="paramName">Parameter Name</param>
        internal void RemoveIKEParameter(string paramName)
        {
            myIKEParameters.Remove(paramName);
        }
        #endregion

        /// <summary>
        /// Marshals IKE section as a string
        /// </summary>
        /// <returns>IKE section as a string</returns>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            // Remove Proposals parameter and add corrent value
            RemoveIKEParameter(CommonDefinition.IKE_PROPOSALS);
            // The count is taken when the text is written, so it always matches the proposals that
            // follow. Removing the key first moves it to the end of the key order.
            SetIKEParameter(CommonDefinition.IKE_PROPOSALS,
                            myIKEProposals.Count.ToString());

            // Adds IKE section header
            result.AppendLine(Environment.NewLine + CommonDefinition.IKE_HEADER);

            string value = "";
            // Keys are written in the order they were first added, each as key and value joined
            // with no separator.
            foreach (string key in myIKEParameters.AllKeys)
            {
                value = myIKEParameters[key];

                if (key == CommonDefinition.IKE_ADDR)
                {
                    value = myIKEParameters[key] + " " + CommonDefinition.IKE_ADDR_MASK;
                }
                else if (key == CommonDefinition.IKE_PRESHARED_KEY)
                {
                    // The key is written after its character count. Example: "abc" is written as
                    // "KEY: 3 abc".
                    value = myIKEParameters[key].Length + " " + myIKEParameters[key];
                }

                result.AppendLine(key + value);
            }

            // Add proposals after the IKE section
            foreach (IKEProposal prop in myIKEProposals)
            {
                // Proposal text is written after all IKE lines, in list order.
                result.Append(prop.ToString());
            }            

            return result.ToString();
        }    
    }
}
