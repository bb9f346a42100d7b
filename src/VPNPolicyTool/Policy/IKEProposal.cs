namespace VPNPolicyTool.Policy
{
    using System;
    using System.Collections.Specialized;
    using System.Text;
    using Engine;

    /// <summary>
    /// Object presentation of IKE proposal section from policy file.
    /// </summary>
    public class IKEProposal
    {
        /// <summary>
        /// Name-value pair holding the parameter name as name and parameter value
        /// as value.
        /// </summary>
        private NameValueCollection myProposalAttributes;

        /// <summary>
        /// Default constructor for IKE Proposal.
        /// </summary>
        public IKEProposal()
        {
            myProposalAttributes = new NameValueCollection();
            // No auth method is set by default. A caller such as HandleIKEProposalAction adds it.
            myProposalAttributes.Add(CommonDefinition.IKE_ENC_ALG, CommonDefinition.IKE_AES128);
            myProposalAttributes.Add(CommonDefinition.IKE_HASH_ALG, CommonDefinition.IKE_SHA1);
            myProposalAttributes.Add(CommonDefinition.IKE_GROUP_DESCRIPTION, CommonDefinition.IKE_MODP_1024);
            myProposalAttributes.Add(CommonDefinition.IKE_GROUP_TYPE, CommonDefinition.IKE_DEFAULT_GROUP_TYPE);
            myProposalAttributes.Add(CommonDefinition.IKE_LIFETIME_KBYTES, CommonDefinition.IKE_DEFAULT_LIFETIME_KBYTES);
            myProposalAttributes.Add(CommonDefinition.IKE_LIFETIME_SECONDS, CommonDefinition.IKE_DEFAULT_LIFETIME_SECONDS);
            myProposalAttributes.Add(CommonDefinition.IKE_PRF, CommonDefinition.IKE_NONE);
        }

        /// <summary>
        /// Constructor for IKE Proposal.
        /// </summary>
        /// <param name="values">An array of strings containing authentication method, hash algorithm, encryption algorithm, and description of diffie-hellman group</param>
        public IKEProposal(params string[] values)
        {
            // When the array is null or not four long, the collection stays null, and any later
            // call on the proposal will throw.
            if (values == null || values.Length != 4)
            {
                return;
            }

            myProposalAttributes = new NameValueCollection();
            // The input order is auth, hash, encryption, group. Encryption is added first because
            // the attributes are kept in insertion order.
            myProposalAttributes.Add(CommonDefinition.IKE_ENC_ALG, values[2]);
            myProposalAttributes.Add(CommonDefinition.IKE_AUTH_METHOD, values[0]);
            myProposalAttributes.Add(CommonDefinition.IKE_HASH_ALG, values[1]);
            myProposalAttributes.Add(CommonDefinition.IKE_GROUP_DESCRIPTION, values[3]);
            myProposalAttributes.Add(CommonDefinition.IKE_GROUP_TYPE, CommonDefinition.IKE_DEFAULT_GROUP_TYPE);
            myProposalAttributes.Add(CommonDefinition.IKE_LIFETIME_KBYTES, CommonDefinition.IKE_DEFAULT_LIFETIME_KBYTES);
            myProposalAttributes.Add(CommonDefinition.IKE_LIFETIME_SECONDS, CommonDefinition.IKE_DEFAULT_LIFETIME_SECONDS);
            myProposalAttributes.Add(CommonDefinition.IKE_PRF, CommonDefinition.IKE_NONE);
        }

        /// <summary>
        /// Gets the requested parameter's value. If parameter does not exist null is
        /// returned.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <returns>The value of the parameter, or null if not found.</returns>
        public string GetParameter(string name)
        {
            return myProposalAttributes.Get(name);
        }

        /// <summary>
        /// Sets the requested parameter's value. If parameter is not found in proposal
        /// the parameter is added with new value, else value is replaced with new one.
        /// </summary>
        /// <param name="name">Name of the requested parameter.</param>
        /// <param name="value">The new value for the requested parameter.</param>
        public void SetParameter(string name, string value)
        {
            // Set replaces every value under the name. Add would append a second value to it.
            myProposalAttributes.Set(name, value);
        }

        /// <summary>
        /// Removes Parameter with given name from IKE Proposal.
        /// </summary>
        /// <param name="parameter">The name of the parameter that will be deleted.</param>
        internal void RemoveParameter(string parameter)
        {
            myProposalAttributes.Remove(parameter);
        }

        /// <summary>
        /// Returns string presentation of IKE proposal object.
        /// </summary>
        /// <returns>String presentation of IKE proposal object</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // Encryption is always written first, then the auth method if present, then the rest
            // in insertion order. The names are written with the value appended directly, so each
            // name constant must carry its own separator.
            sb.AppendLine(CommonDefinition.IKE_ENC_ALG + myProposalAttributes[CommonDefinition.IKE_ENC_ALG]);

            if (myProposalAttributes.Get(CommonDefinition.IKE_AUTH_METHOD) != null)
            {
                sb.AppendLine(CommonDefinition.IKE_AUTH_METHOD + myProposalAttributes[CommonDefinition.IKE_AUTH_METHOD]);
            }
            
            foreach (string KEY in myProposalAttributes.AllKeys)
            {
                // Both keys are skipped here so they are not written twice.
                if (KEY != CommonDefinition.IKE_ENC_ALG && 
                    KEY != CommonDefinition.IKE_AUTH_METHOD)
                {
                    sb.AppendLine(KEY + myProposalAttributes[KEY]);
                }
            }

            return sb.ToString();
        }
    }
}
