using VPNPolicyTool.Policy;


namespace Engine
{
    /// <summary>
    /// Sets and gets policy information values by name, the values written under the [INFO]
    /// section.
    /// </summary>
    class InfoManager
    {
        /// <summary>
        /// Sets info parameters
        /// </summary>
        /// <param name="policy">Policy</param>
        /// <param name="paramName">Parameter name</param>
        /// <param name="paramValue">Parameter value</param>
        internal static void SetParameter(VPNPolicy policy, string paramName,
                                          string paramValue)
        {
            // Stores the value in the policy's info parameters, so a later GetParameter with the
            // same name reads it back.
            policy.PolicyInfo.SetInfoParameter(paramName, 
            paramValue);

            return;
        }

        /// <summary>
        ///  Gets info parameters
        /// </summary>
        /// <param name="policy">Policy</param>
        /// <param name="paramName">Parameter name</param>
        /// <returns>Parameter value</returns>
        internal static string GetParameter(VPNPolicy policy, string paramName)
        {
            // Reads the value back by name from the same policy info store that SetParameter
            // writes to.
            return policy.PolicyInfo.GetInfoParameter(paramName);
        }        
    }
}
