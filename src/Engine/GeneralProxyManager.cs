using VPNPolicyTool.Policy;

namespace Engine
{
    class GeneralProxyManager
    {
        /// <summary>
        /// Sets General proxy parameters
        /// </summary>
        /// <param name="policy">Policy</param>
        /// <param name="paramName">Parameter name</param>
        /// <param name="paramValue">Parameter value</param>
        internal static void SetParameter(VPNPolicy policy, string paramName,
                                          string paramValue)
        {
            // Stores the value in the policy's general proxy parameters under the given name, so a
            // later GetParameter with the same name reads it back.
            policy.GeneralProxyParams.SetInfoParameter(paramName,
            paramValue);

            return;
        }

        /// <summary>
        ///  Gets General proxy parameters
        /// </summary>
        /// <param name="policy">Policy</param>
        /// <param name="paramName">Parameter name</param>
        /// <returns>Parameter value</returns>
        internal static string GetParameter(VPNPolicy policy, string paramName)
        {
            // Reads the value back by name from the same general proxy parameter store that
            // SetParameter writes to.
            return policy.GeneralProxyParams.GetInfoParameter(paramName);
        }
    }
}
