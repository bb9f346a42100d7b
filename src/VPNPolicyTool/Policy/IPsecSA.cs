namespace VPNPolicyTool.Policy
{
    using System.Collections.Specialized;
    using System.Text;
    using Engine;

    /// <summary>
    /// Object presentation of one IPsec SA block ("sa name = { ... }") from policy file.
    /// </summary>
    internal class IPsecSA
    {
        /// <summary>
        /// Name of the SA, written after the SA header.
        /// </summary>
        private string myName;

        /// <summary>
        /// Name-value pair holding the parameter name as name and parameter value
        /// as value, in the order they are written.
        /// </summary>
        private NameValueCollection myParameters;

        /// <summary>
        /// Constructor for IPsec SA, filled with the default SA parameters.
        /// </summary>
        /// <param name="name">Name of the IPsec SA.</param>
        internal IPsecSA(string name)
        {
            myName = name;
            myParameters = new NameValueCollection();
            myParameters[CommonDefinition.IPSEC_ESP] = "";
            myParameters[CommonDefinition.IPSEC_ENC_ALG] = CommonDefinition.IPSEC_3DES;
            myParameters[CommonDefinition.IPSEC_AUTH_ALG] = CommonDefinition.IPSEC_SHA1;
            myParameters[CommonDefinition.IPSEC_HARD_LT_BY] = CommonDefinition.IPSEC_DEFAULT_LT_BYTES;
            myParameters[CommonDefinition.IPSEC_HARD_LT_ADD] = CommonDefinition.IPSEC_DEFAULT_H_TIME;
            myParameters[CommonDefinition.IPSEC_HARD_LT_USE] = CommonDefinition.IPSEC_DEFAULT_H_TIME;
            myParameters[CommonDefinition.IPSEC_SOFT_LT_BY] = CommonDefinition.IPSEC_DEFAULT_LT_BYTES;
            myParameters[CommonDefinition.IPSEC_SOFT_LT_ADD] = CommonDefinition.IPSEC_DEFAULT_S_TIME;
            myParameters[CommonDefinition.IPSEC_SOFT_LT_USE] = CommonDefinition.IPSEC_DEFAULT_S_TIME;
            myParameters[CommonDefinition.IPSEC_REPLAY_WIN_LEN] = CommonDefinition.IPSEC_DEFAULT_REPLAY_WIN_LEN;
            myParameters[CommonDefinition.IPSEC_REMOTE_ID] = CommonDefinition.IPSEC_NULL_ADDR;
        }

        /// <summary>Name of the IPsec SA.</summary>
        internal string Name
        {
            get { return myName; }
        }

        /// <summary>Returns the requested parameter.</summary>
        /// <param name="paramName">Name of the IPsec SA item.</param>
        /// <returns>Requested parameter value if parameter name is found, or null if not found.</returns>
        internal string GetParameter(string paramName)
        {
            return myParameters[paramName];
        }

        /// <summary>Sets the specified parameter value, adding the parameter if it is missing.</summary>
        /// <param name="paramName">The name of the parameter to be set.</param>
        /// <param name="paramValue">The new value of the parameter</param>
        internal void SetParameter(string paramName, string paramValue)
        {
            myParameters[paramName] = paramValue;
        }

        /// <summary>Removes the specified parameter.</summary>
        /// <param name="paramName">The name of the parameter to be removed.</param>
        internal void RemoveParameter(string paramName)
        {
            myParameters.Remove(paramName);
        }

        /// <summary>Removes every parameter, the defaults included.</summary>
        internal void RemoveParameters()
        {
            myParameters.Clear();
        }

        /// <summary>
        /// Returns the string presentation of IPsec SA object.
        /// </summary>
        /// <returns>String presentation of IPsec SA object.</returns>
        internal string ReturnStringFormat()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(CommonDefinition.IPSEC_SA_HEADER + myName + CommonDefinition.IPSEC_NAME_POST);

            // Names carry their own trailing space. The tail that the reader stores as a
            // parameter is skipped here and written once, last.
            foreach (string name in myParameters.AllKeys)
            {
                if (name != CommonDefinition.IPSEC_TAIL)
                {
                    sb.AppendLine(name + myParameters[name]);
                }
            }
            sb.AppendLine(CommonDefinition.IPSEC_TAIL);

            return sb.ToString();
        }
    }
}
