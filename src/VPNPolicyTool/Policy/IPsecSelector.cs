namespace VPNPolicyTool.Policy
{
    using System;
    using System.Collections.Specialized;
    using System.Text;
    using Engine;

    /// <summary>
    /// Object presentation of IPsec SA section from policy file.
    /// </summary>
    internal class IPsecSelector
    {
        /// <summary>
        /// Name-value pair holding the parameter name as name and parameter value
        /// as value.
        /// </summary>
        private NameValueCollection myParameters;

        /// <summary>
        /// Constructor for IPsec selector.
        /// </summary>
        /// <param name="type">Type of the IPsec selector.</param>
        internal IPsecSelector(string type)
        {
            myParameters = new NameValueCollection();
            // The type is stored as an ordinary parameter, and ToString picks the output layout
            // from it.
            myParameters[CommonDefinition.IPSEC_SEL_TYPE] = type;
        }

        /// <summary>Returns the requested parameter.</summary>
        /// <param name="paramName">Name of the IPsec selector item.</param>
        /// <returns>Requested parameter value if parameter name is found, or null if not found.</returns>
        internal string GetParameter(string paramName)
        {
            return myParameters[paramName];
        }

        /// <summary>Sets the specified parameter value.</summary>
        /// <param name="paramName">The name of the parameter to be set.</param>
        /// <param name="paramValue">The new value of the parameter</param>
        internal void SetParameter(string paramName, string paramValue)
        {
            myParameters[paramName] = paramValue;
        }

        /// <summary>
        /// Returns the string presentation of IPsec selector object.
        /// </summary>
        /// <returns>String presentation of IPsec selector object.</returns>
        public override string ToString()
        {
            string sel_type = myParameters[CommonDefinition.IPSEC_SEL_TYPE];

            StringBuilder sb = new StringBuilder();
            
            // Address selectors are written as "type addr mask = { sa(gw) }". Values that are not
            // set append as empty text.
            if (sel_type == CommonDefinition.IPSEC_SEL_REM ||
                sel_type == CommonDefinition.IPSEC_SEL_LOC)
            {
                sb.Append(myParameters[CommonDefinition.IPSEC_SEL_TYPE] + " ");
                sb.Append(myParameters[CommonDefinition.IPSEC_SEL_ADDR] + " ");
                sb.Append(myParameters[CommonDefinition.IPSEC_SEL_MASK] + " = { ");
                sb.Append(myParameters[CommonDefinition.IPSEC_SEL_SA] + "(");
                sb.Append(myParameters[CommonDefinition.IPSEC_SEL_GW] + ") }");
                sb.Append(System.Environment.NewLine);
            }
            else if (sel_type == CommonDefinition.IPSEC_SEL_MAN)
            {
                // A manual selector is written out as its raw content.
                sb.Append(myParameters[CommonDefinition.IPSEC_SEL_CONTENT]);
                sb.Append(System.Environment.NewLine);
            }
            else if (sel_type == CommonDefinition.IPSEC_SEL_PRO_17 ||
                sel_type == CommonDefinition.IPSEC_SEL_PRO_6 ||
                sel_type == CommonDefinition.IPSEC_SEL_REM_PORT_80 ||
                sel_type == CommonDefinition.IPSEC_SEL_LOC_PORT_80 ||
                sel_type == CommonDefinition.IPSEC_SEL_REM_PORT)
            {
                // Protocol and port selectors have no address or mask, only the SA and gateway
                // reference; a remote port selector read from a file has its port after the type.
                sb.Append((sel_type + " " + myParameters[CommonDefinition.IPSEC_SEL_PORT]).Trim() + " = { ");
                sb.Append(myParameters[CommonDefinition.IPSEC_SEL_SA] + "(");
                sb.Append(myParameters[CommonDefinition.IPSEC_SEL_GW] + ") }");
                sb.Append(System.Environment.NewLine);
            }
            else if (sel_type == CommonDefinition.IPSEC_SEL_INB || sel_type == CommonDefinition.IPSEC_SEL_OUTB)
            {
                sb.Append(myParameters[CommonDefinition.IPSEC_SEL_TYPE] + " = { }");
                sb.Append(System.Environment.NewLine);
            }

            return sb.ToString();
        }
    }
}
