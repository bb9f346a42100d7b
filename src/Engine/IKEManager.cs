namespace Engine
{
    using System;
    using VPNPolicyTool.Policy;

    /// <summary>
    /// This class handles IKE Section definitions.
    /// </summary>
    internal class IKEManager
    {
        /// <summary>
        /// Sets IKE parameter value with checking
        /// </summary>
        /// <param name="policy">Policy item to work with</param>
        /// <param name="name">Parameter name</param>
        /// <param name="value">Parameter value</param>
        internal static void SetIKEParameterWithValue(VPNPolicy policy, string name, string value)
        {
            // An empty value removes the parameter instead of storing an empty string, so the
            // policy never keeps a blank entry for it.
            if (value.Length == 0)
            {
                policy.IKESection.RemoveIKEParameter(name);
            }
            else
            {
                SetIKEParameter(policy, name, value);
            }
        }

        /// <summary>
        /// Sets specific IKE parameter value.
        /// </summary>
        /// <param name="policy">VPN policy.</param>
        /// <param name="name">Name of IKE parameter.</param>
        /// <param name="value">Value of IKE parameter</param>
        internal static void SetIKEParameter(VPNPolicy policy, string name, string value)
        {
            // ID type values are translated before storing, so a UI label is saved as its policy
            // value. Because the mapping works both ways, a value that is already a policy value
            // is turned into its UI label.
            if (name == CommonDefinition.IKE_ID_TYPE ||
                name == CommonDefinition.IKE_REMOTE_ID_TYPE)
            {
                MapIKEIDTypeValue(ref value);
            }

            // The value is stored before the follow-up rules run, so the checks below see the new
            // value in the section.
            policy.IKESection.SetIKEParameter(name, value);

            // Changing the gateway address also updates the selectors, which carry that address in
            // their gateway field.
            if (name == CommonDefinition.IKE_ADDR) 
            {
                IPsecManager.SetSelectorSGWAddress(policy);
            }

            // Under IKEv1, internal address and mode config can't both be true: turning one on
            // clears the other. The version is read from the section, so this depends on the
            // version being set before these parameters.
            if (name == CommonDefinition.IKE_USE_INTERNAL_ADDR && 
                value == CommonDefinition.IKE_TRUE &&
                policy.IKESection.GetIKEParameter(CommonDefinition.IKE_VERSION) == CommonDefinition.IKE_IKEV1)
            {
                policy.IKESection.SetIKEParameter(
                    CommonDefinition.IKE_USE_MODE_CFG, 
                    CommonDefinition.IKE_FALSE);
            }

            // This mirrors the rule above. Whichever of the two parameters was set last stays
            // true.
            if (name == CommonDefinition.IKE_USE_MODE_CFG &&
                value == CommonDefinition.IKE_TRUE &&
                policy.IKESection.GetIKEParameter(CommonDefinition.IKE_VERSION) == CommonDefinition.IKE_IKEV1)
            {
                policy.IKESection.SetIKEParameter(
                    CommonDefinition.IKE_USE_INTERNAL_ADDR, 
                    CommonDefinition.IKE_FALSE);
            }

            // If the use of internal Virtual IP address parameter is changed from false to true
            // remove remote Traffic Selectors from the policy according to specification.
            if (name == CommonDefinition.IKE_USE_INTERNAL_ADDR &&
                value == CommonDefinition.IKE_TRUE &&
                policy.IKESection.GetIKEParameter(CommonDefinition.IKE_VERSION) == CommonDefinition.IKE_IKEV2)
            {
                // Under IKEv2 the virtual address replaces remote traffic selectors, so they are
                // cleared. This also runs when the value was already true, so any remote selectors
                // added since then are cleared again.
                IPsecManager.ClearRemoteSelectors(ref policy);
            }
        }

        /// <summary>
        /// Method to get the parameter from the policy
        /// </summary>
        /// <param name="paramName">Name of the parameter</param>
        /// <returns>parameter value</returns>
        internal static string GetParameter(
            VPNPolicy policy,
            string paramName)
        {
            // This returns null when the parameter is absent. The mapping below leaves null
            // unchanged because it matches no branch.
            string value = policy.IKESection.GetIKEParameter(paramName);

            if (paramName == CommonDefinition.IKE_ID_TYPE ||
                paramName == CommonDefinition.IKE_REMOTE_ID_TYPE)
            {
                // The same two-way mapping as on save, so a stored policy value comes back as its
                // UI label.
                MapIKEIDTypeValue(ref value);
            }

            return value;
        }

        /// <summary>
        /// Maps registry value to UI value
        /// </summary>
        /// <param name="value">IKE ID Type value</param>
        private static void MapIKEIDTypeValue(ref string value)
        {
            // The mapping is symmetric. Forward and reverse branches share one chain, so each
            // value is swapped for its counterpart, and a value that matches nothing passes
            // through unchanged. If a GUI constant ever equalled an IKE constant, the forward
            // branch would always win.
            if (value == CommonDefinition.GUI_IKE_IPV4)
            {
                value = CommonDefinition.IKE_ID_IPV4;
            }
            else if ( value == CommonDefinition.GUI_IKE_RFC822)
            {
                value = CommonDefinition.IKE_ID_RFC822;
            }
            else if (value == CommonDefinition.GUI_IKE_IPV6)
            {
                value = CommonDefinition.IKE_ID_IPV6;
            }
            else if (value == CommonDefinition.GUI_IKE_FQDN)
            {
                value = CommonDefinition.IKE_ID_FQDN;
            }
            else if (value == CommonDefinition.GUI_IKE_CERT_OWNER)
            {
                value = CommonDefinition.IKE_ID_CERT_OWNER;
            }
            else if (value == CommonDefinition.GUI_IKE_VENDOR_SPE)
            {
                value = CommonDefinition.IKE_ID_VENDOR_SPE;
            }
            else if (value == CommonDefinition.GUI_IKE_NOKIA_CRACK)
            {
                value = CommonDefinition.IKE_ID_NOKIA_CRACK;
            }

            // Reverse mapping
            else if (value == CommonDefinition.IKE_ID_IPV4)
            {
                value = CommonDefinition.GUI_IKE_IPV4;
            }
            else if (value == CommonDefinition.IKE_ID_RFC822)
            {
                value = CommonDefinition.GUI_IKE_RFC822;
            }
            else if (value == CommonDefinition.IKE_ID_IPV6)
            {
                value = CommonDefinition.GUI_IKE_IPV6;
            }
            else if (value == CommonDefinition.IKE_ID_FQDN)
            {
                value = CommonDefinition.GUI_IKE_FQDN;
            }
            else if (value == CommonDefinition.IKE_ID_CERT_OWNER)
            {
                value = CommonDefinition.GUI_IKE_CERT_OWNER;
            }
            else if (value == CommonDefinition.IKE_ID_VENDOR_SPE)
            {
                value = CommonDefinition.GUI_IKE_VENDOR_SPE;
            }
            else if (value == CommonDefinition.IKE_ID_NOKIA_CRACK)
            {
                value = CommonDefinition.GUI_IKE_NOKIA_CRACK;
            }
        }

        /// <summary>
        /// Returns IKE mode values.
        /// </summary>
        /// <param name="policy">VPN policy.</param>
        /// <returns>Array of strings containing IKE modes.</returns>
        internal static string[] GetIKEModes(VPNPolicy policy)
        {
            string[] IKEModes;

            // Once an EAP protocol is set, only IKEv2 main mode is offered, because EAP exists
            // only for IKEv2 here.
            string eapProtocol = policy.IKESection.GetIKEParameter(CommonDefinition.IKE_EAP_PROTOCOL);
            
            if (eapProtocol == null)
            {
                IKEModes = new string[] { 
                                      CommonDefinition.GUI_IKEV1_MAIN,
                                      CommonDefinition.GUI_IKEV1_AGGR,
                                      CommonDefinition.GUI_IKEV2_MAIN 
                                  };
            }
            else
            {
                IKEModes = new string[] { CommonDefinition.GUI_IKEV2_MAIN };
            }

            return IKEModes;
        }

        /// <summary>
        /// Returns valid authentication methods.
        /// </summary>
        /// <param name="policy">VPN policy.</param>
        /// <returns>Array of strings containing authentication methods.</returns>
        internal static string[] GetAuthMethods(VPNPolicy policy)
        {
            string ikeversion = policy.IKESection.GetIKEParameter(CommonDefinition.IKE_VERSION);

            // With no version set yet, every method is offered, the EAP ones included. They are
            // narrowed once a version is chosen.
            if (ikeversion == null)
            {
                return new string[] { CommonDefinition.IKE_CRACK,
                                      CommonDefinition.IKE_PRE_SHARED,
                                      CommonDefinition.IKE_RSA_SIGNATURES, 
                                      CommonDefinition.IKE_DSS_SIGNATURES,
                                      CommonDefinition.GUI_EAP_AKA,
                                      CommonDefinition.GUI_EAP_SIM };
            }
            else if (ikeversion == CommonDefinition.IKE_IKEV2)
            {
                return new string[] {CommonDefinition.IKE_RSA_SIGNATURES,
                                     CommonDefinition.IKE_DSS_SIGNATURES,
                                     CommonDefinition.IKE_PRE_SHARED,
                                     CommonDefinition.GUI_EAP_AKA,
                                     CommonDefinition.GUI_EAP_SIM };
            }
            else
            {
                // Any version other than IKEv2 is treated as IKEv1, which gets no EAP methods.
                return new string[] { CommonDefinition.IKE_CRACK,
                                      CommonDefinition.IKE_PRE_SHARED,
                                      CommonDefinition.IKE_RSA_SIGNATURES, 
                                      CommonDefinition.IKE_DSS_SIGNATURES };
            }
        }

        /// <summary>
        /// Returns valid hash algorithms.
        /// </summary>
        /// <returns>Array of strings containing hash algorithms.</returns>
        internal static string[] GetHashAlgorithms()
        {
            return new string[] { CommonDefinition.IKE_SHA1, CommonDefinition.IKE_MD5 };
        }

        /// <summary>
        /// Returns valid diffie-hellman groups.
        /// </summary>
        /// <returns>Array of strings containing diffie-hellman groups.</returns>
        internal static string[] GetDHGroups()
        {
            return new string[] { 
                CommonDefinition.IKE_MODP_2048,
                CommonDefinition.IKE_MODP_1536,
                CommonDefinition.IKE_MODP_1024,
                CommonDefinition.IKE_MODP_768 };
        }

        /// <summary>
        /// Returns valid encryption algorithms.
        /// </summary>
        /// <returns>Array of strings containing encryption algorithms.</returns>
        internal static string[] GetEncAlgorithms()
        {
            return new string[] {
                                    CommonDefinition.IKE_AES256, 
                                    CommonDefinition.IKE_AES192,
                                    CommonDefinition.IKE_AES128, 
                                    CommonDefinition.IKE_DES3, 
                                    CommonDefinition.IKE_DES};
        }

        /// <summary>
        /// Returns valid no,choice values
        /// </summary>
        /// <returns>Strings containing no,choice algorithms</returns>
        internal static string[] GetIKEChoises()
        {
            return new string[] {
                                    CommonDefinition.IKE_TRUE, 
                                    CommonDefinition.IKE_FALSE, 
                                    CommonDefinition.IKE_EMPTY};
        }

        /// <summary>
        /// Returns supported remote ID types.
        /// </summary>
        /// <returns>Array of strings containing remote ID types.</returns>
        internal static string[] GetRemoteIDTypes()
        {
            return new string[] {
                                    CommonDefinition.GUI_IKE_IPV4, 
                                    CommonDefinition.GUI_IKE_FQDN, 
                                    CommonDefinition.GUI_IKE_RFC822, 
                                    CommonDefinition.GUI_IKE_IPV6, 
                                    CommonDefinition.IKE_EMPTY};
        }

        
        /// <summary>
        /// Returns preshared secret formats.
        /// </summary>
        /// <returns>Array of strings containing preshared secret formats.</returns>
        internal static string[] GetPresharedFormats()
        {
            return new string[] { CommonDefinition.IKE_PRESHARED_STRING_FORMAT, CommonDefinition.IKE_PRESHARED_HEX_FORMAT };
        }

        /// <summary>
        /// Takes the required actions when IKE mode is changed.
        /// </summary>
        /// <param name="policy">VPN policy.</param>
        /// <param name="ikeMode">New IKE mode.</param>
        internal static void IKEModeChanged(VPNPolicy policy, string ikeMode)
        {
            string ikeVersion;

            // Only the exact IKEv2 label selects IKEv2. Any other label falls into the IKEv1
            // branch, and any label except aggressive becomes main mode.
            if (ikeMode.Equals(CommonDefinition.GUI_IKEV2_MAIN))
            {
                ikeVersion = CommonDefinition.IKE_IKEV2;
                ikeMode = CommonDefinition.IKE_MAIN_MODE;
                // IKEv1-only parameters are dropped so an IKEv2 policy is not written with them.
                RemoveIKEv1Parameters(policy);
            }
            else
            {
                ikeVersion = CommonDefinition.IKE_IKEV1;

                if (ikeMode.Equals(CommonDefinition.GUI_IKEV1_AGGR))
                {
                    ikeMode = CommonDefinition.IKE_AGGR_MODE;
                }
                else
                {
                    ikeMode = CommonDefinition.IKE_MAIN_MODE;
                }
                // IKEv2-only parameters, EAP and remote ID, are dropped when moving to IKEv1.
                ClearIKEv2Parameters(policy);
            }

            // The version and mode are written after the cleanup, in policy form rather than as UI
            // labels.
            policy.IKESection.SetIKEParameter(CommonDefinition.IKE_VERSION, ikeVersion);
            policy.IKESection.SetIKEParameter(CommonDefinition.IKE_MODE, ikeMode);
        }

        /// <summary>
        /// Clears specific IKEv2 parameters (EAP, multiple authentication...)
        /// </summary>
        /// <param name="policy">Policy item to work with</param>
        private static void ClearIKEv2Parameters(VPNPolicy policy)
        {
            policy.IKESection.RemoveIKEParameter(CommonDefinition.IKE_EAP_PROTOCOL);
            policy.IKESection.RemoveIKEParameter(CommonDefinition.IKE_EAP_REALM_PREFIX);
            policy.IKESection.RemoveIKEParameter(CommonDefinition.IKE_EAP_MANUAL_REALM);
            policy.IKESection.RemoveIKEParameter(CommonDefinition.IKE_EAP_MANUAL_USERNAME);
            policy.IKESection.RemoveIKEParameter(CommonDefinition.IKE_REMOTE_ID_TYPE);
            policy.IKESection.RemoveIKEParameter(CommonDefinition.IKE_REMOTE_ID);
        }

        /// <summary>
        /// Removes specific IKEv1 parameters (autosend cert, initial contact..)
        /// </summary>
        /// <param name="policy">Policy item to work with</param>
        private static void RemoveIKEv1Parameters(VPNPolicy policy)
        {
            policy.IKESection.RemoveIKEParameter(CommonDefinition.IKE_RESPONDER_LIFETIME);
            policy.IKESection.RemoveIKEParameter(CommonDefinition.IKE_SEND_CERT);

            policy.IKESection.RemoveIKEParameter(CommonDefinition.IKE_IPSEC_EXPIRE);
            policy.IKESection.RemoveIKEParameter(CommonDefinition.IKE_REPLAY_STATUS);
            policy.IKESection.RemoveIKEParameter(CommonDefinition.IKE_USE_MODE_CFG);
            policy.IKESection.RemoveIKEParameter(CommonDefinition.IKE_USE_XAUTH);
            policy.IKESection.RemoveIKEParameter(CommonDefinition.IKE_USE_CACHE);
            policy.IKESection.RemoveIKEParameter(CommonDefinition.IKE_TOKENTYPE);
            policy.IKESection.RemoveIKEParameter(CommonDefinition.IKE_USE_COMMIT);
            policy.IKESection.RemoveIKEParameter(CommonDefinition.IKE_USE_NAT_PROBE);
        }

        /// <summary>
        /// Takes the required actions when authentication method of a specific IKE proposal is changed.
        /// </summary>
        /// <param name="policy">VPN policy.</param>
        /// <param name="index">Index of changed IKE proposal.</param>
        /// <param name="authMethod">New authentication method for the IKE proposal.</param>
        internal static void AuthMethodChanged(
            VPNPolicy policy, 
            int index,
            string authMethod)
        {
            // index is not used: the method is applied to every proposal, not only the one at
            // index.
            CheckAuthenticationMethod(policy, ref authMethod);
        }

        /// <summary>
        /// Updates the proper proposal.
        /// </summary>
        /// <param name="policy">VPN policy.</param>
        /// <param name="index">Index of changed IKE proposal.</param>
        internal static void HandleIKEProposalAction(
            VPNPolicy policy,
            int index,
            params string [] parameters)
        {
            // An index inside the list edits that proposal in place. Any other index appends a new
            // default proposal and ignores the parameters.
            if (index < policy.IKESection.IKEProposals.Count)
            {
                // The expected order is hash, encryption, DH group, lifetime in kbytes, lifetime
                // in seconds, PRF. A null or wrong-length array leaves the proposal unchanged.
                if (parameters == null ||
                    parameters.Length != 6)
                {
                    return;
                }

                IKEProposal existingProposal = (IKEProposal)policy.IKESection.IKEProposals[index];

                existingProposal.SetParameter(CommonDefinition.IKE_HASH_ALG, parameters[0]);
                existingProposal.SetParameter(CommonDefinition.IKE_ENC_ALG, parameters[1]);
                existingProposal.SetParameter(CommonDefinition.IKE_GROUP_DESCRIPTION, parameters[2]);
                existingProposal.SetParameter(CommonDefinition.IKE_LIFETIME_KBYTES, parameters[3]);
                existingProposal.SetParameter(CommonDefinition.IKE_LIFETIME_SECONDS, parameters[4]);

                // This turns the UI PRF label into its policy value, and it writes the mapped
                // value back into the caller's array.
                MapIKEPRFValue(ref parameters[5]);

                existingProposal.SetParameter(CommonDefinition.IKE_PRF, parameters[5]);
                return;
            }

            // A new proposal takes the auth method of proposal 0 so all proposals share one
            // method. With no proposal left, it has none.
            IKEProposal proposal = new IKEProposal();
            if (policy.IKESection.IKEProposals.Count > 0)
            {
                string authMethod = 
                    ((IKEProposal)policy.IKESection.IKEProposals[0]).GetParameter(CommonDefinition.IKE_AUTH_METHOD);
                proposal.SetParameter(CommonDefinition.IKE_AUTH_METHOD, authMethod);
            }
            policy.IKESection.IKEProposals.Add(proposal);
        }

        /// <summary>
        /// Returns IKE parameter's value.
        /// </summary>
        /// <param name="policy">VPN policy.</param>
        /// <param name="paramName">Name of the parameter that the value is requested.</param>
        /// <param name="index">Index of the IKE proposal.</param>
        /// <returns>Value of the requested IKE parameter.</returns>
        internal static string GetIKEProposalParameter(
            VPNPolicy policy,
            string paramName,
            int index)
        {
            // An out-of-range index gives an empty string, not an exception, so the UI can ask
            // about empty rows.
            if (index >= policy.IKESection.IKEProposals.Count)
            {
                return "";
            }

            IKEProposal specific = (IKEProposal)policy.IKESection.IKEProposals[index];
            string value = specific.GetParameter(paramName);

            // The two-way PRF mapping is applied to every parameter read here, not only the PRF.
            // It only changes values equal to one of the two PRF constants.
            MapIKEPRFValue(ref value);

            return value;
        }

        /// <summary>
        /// Maps UI value to registry value
        /// </summary>
        /// <param name="value">IKE PRF Value</param>
        private static void MapIKEPRFValue(ref string value)
        {
            if (value == CommonDefinition.IKE_NONE)
            {
                value = CommonDefinition.IKE_PRF_NONE;
            }

            // Reverse mapping
            else if (value == CommonDefinition.IKE_PRF_NONE)
            {
                value = CommonDefinition.IKE_NONE;
            }
        }

        /// <summary>
        /// Removes parameters of an old IKE section from the policy file.
        /// </summary>
        /// <param name="policy">VPN policy.</param>
        internal static void RemoveIKEParameters(VPNPolicy policy)
        {
            // AllKeys returns a snapshot array, so removing entries while looping over it is
            // allowed.
            foreach (string parameter in policy.IKESection.GetIKEParameters().AllKeys)
            {
                policy.IKESection.RemoveIKEParameter(parameter);
            }

            // After clearing, a minimal IKEv1 main-mode section with an empty address is restored.
            policy.IKESection.SetIKEParameter(CommonDefinition.IKE_ADDR, "");
            policy.IKESection.SetIKEParameter(CommonDefinition.IKE_VERSION, CommonDefinition.IKE_IKEV1);
            policy.IKESection.SetIKEParameter(CommonDefinition.IKE_MODE, CommonDefinition.IKE_MAIN_MODE);
        }

        /// <summary>
        /// Removes IKE proposal with given index from IKE section.
        /// </summary>
        /// <param name="policy">VPN policy to work with.</param>
        /// <param name="index">Index of IKE Proposal to remove.</param>
        public static void RemoveIKEProposal(VPNPolicy policy, int index)
        {
            policy.IKESection.IKEProposals.RemoveAt(index);
        }

        /// <summary>
        /// Checks the authentication method parameters and clears
        /// uneccessty parameters.
        /// </summary>
        /// <param name="policy">The policy file this manager is controlling</param>
        /// <param name="authMethod">The selected authentication method</param>
        private static void CheckAuthenticationMethod(VPNPolicy policy, ref string authMethod)
        {
            // An empty method means no selection, so nothing is cleared or changed.
            if (authMethod == "")
            {
                return;
            }

            // EAP SIM and AKA are stored as a section-level protocol, not as a proposal auth
            // method. After this block authMethod is empty, so every later check takes its
            // clearing branch and the proposals lose their auth method.
            if (authMethod == CommonDefinition.GUI_EAP_AKA || authMethod == CommonDefinition.GUI_EAP_SIM)
            {
                if (authMethod == CommonDefinition.GUI_EAP_AKA)
                {
                    policy.IKESection.SetIKEParameter(
                        CommonDefinition.IKE_EAP_PROTOCOL,
                        CommonDefinition.IKE_EAP_AKA);
                }
                else
                {
                    policy.IKESection.SetIKEParameter(
                        CommonDefinition.IKE_EAP_PROTOCOL, 
                        CommonDefinition.IKE_EAP_SIM);
                }

                // We don't send eap keyword to the cm if we want to use sim or aka, because
                // that means that we want to use eap and cm doesn't support all eap methods
                // yet.
                authMethod = "";
                CertManager.RemoveAllCerts(policy);
            }
            else
            {
                // Picking a method that is not EAP drops any earlier EAP protocol, which also
                // makes GetIKEModes offer every mode again.
                policy.IKESection.GetIKEParameters().Remove(CommonDefinition.IKE_EAP_PROTOCOL);
            }

            // Each block below keeps the parameters of the chosen method and removes those of the
            // others, so a switch leaves no stale credentials.
            if (authMethod == CommonDefinition.IKE_CRACK)
            {
                policy.IKESection.SetIKEParameter(
                    CommonDefinition.IKE_CRACK_LAM_TYPE,
                    CommonDefinition.IKE_CRACK_PW);

                CertManager.RemoveAllUserCerts(policy);
            }
            else
            {
                policy.IKESection.RemoveIKEParameter(CommonDefinition.IKE_CRACK_LAM_TYPE);
                policy.IKESection.RemoveIKEParameter(CommonDefinition.IKE_CRACK_LAM_USERNAME);
                policy.IKESection.RemoveIKEParameter(CommonDefinition.IKE_CRACK_LAM_PASSWORD);
            }

            if (authMethod == CommonDefinition.IKE_PRE_SHARED)
            {
                CertManager.RemoveAllCerts(policy);
            }
            else
            {
                policy.IKESection.RemoveIKEParameter(CommonDefinition.IKE_PRESHARED_KEYS);
                policy.IKESection.RemoveIKEParameter(CommonDefinition.IKE_PRESHARED_FORMAT);
                policy.IKESection.RemoveIKEParameter(CommonDefinition.IKE_PRESHARED_KEY);
            }

            if (authMethod == CommonDefinition.IKE_RSA_SIGNATURES || 
                authMethod == CommonDefinition.IKE_DSS_SIGNATURES )
            {
                // The own certificate store defaults to the user store only when unset or empty,
                // so an existing choice is kept.
                if( policy.IKESection.GetIKEParameter(CommonDefinition.IKE_OWN_CERT_TYPE) == null ||
                    policy.IKESection.GetIKEParameter(CommonDefinition.IKE_OWN_CERT_TYPE) == "" )
                {                        
                    policy.IKESection.SetIKEParameter(CommonDefinition.IKE_OWN_CERT_TYPE, CommonDefinition.IKE_OWN_CERT_USER);
                }
            }
            else
            {
                policy.IKESection.RemoveIKEParameter(CommonDefinition.IKE_OWN_CERT_TYPE);
            }

            // Every proposal gets the same method. An empty method, as after EAP, removes the key
            // so it is not written.
            foreach (IKEProposal proposal in policy.IKESection.IKEProposals)
            {
                if (authMethod != "")
                {
                    proposal.SetParameter(CommonDefinition.IKE_AUTH_METHOD, authMethod);
                }
                else
                {
                    proposal.RemoveParameter(CommonDefinition.IKE_AUTH_METHOD);
                }
            }
        }

        /// <summary>
        /// Returns IKE PRFs values
        /// </summary>
        /// <returns>The IKE PRF values</returns>
        internal static string[] GetIKEPRFs()
        {
            return new string[] {
                                    CommonDefinition.IKE_PRF_NONE, 
                                    CommonDefinition.IKE_DES3_CBC_MAC};
        }

        /// <summary>
        /// Returns certstores
        /// </summary>
        /// <returns>Returns certstore values</returns>
        internal static string[] GetCertStores()
        {
            return new string[] {
                                    CommonDefinition.IKE_OWN_CERT_USER, 
                                    CommonDefinition.IKE_OWN_CERT_DEVICE};
        }

        /// <summary>
        /// Returns IKE ID Types
        /// </summary>
        /// <returns>Returns IKEID valud</returns>
        internal static string[] GetIKEIDTypes()
        {
            return new string[] {
                                    CommonDefinition.GUI_IKE_IPV4, 
                                    CommonDefinition.GUI_IKE_FQDN, 
                                    CommonDefinition.GUI_IKE_RFC822, 
                                    CommonDefinition.GUI_IKE_IPV6, 
                                    CommonDefinition.GUI_IKE_CERT_OWNER,
                                    CommonDefinition.GUI_IKE_VENDOR_SPE,
                                    CommonDefinition.GUI_IKE_NOKIA_CRACK,
                                    CommonDefinition.IKE_EMPTY};
        }
        
        /// <summary>
        /// This method returns the IKE mode.
        /// </summary>
        /// <param name="policy">The policy file this manager is controlling</param>
        /// <returns>The IKE mode. E.g. Aggressive mode.</returns>
        internal static string GetIKEMode(VPNPolicy policy)
        {
            // Any version other than IKEv2, null included, is reported as IKEv1. It is aggressive
            // only when the mode matches exactly, and main otherwise.
            string version = policy.IKESection.GetIKEParameter(CommonDefinition.IKE_VERSION);

            // This must be in IKEv2
            if (version == CommonDefinition.IKE_IKEV2)
            {
                return CommonDefinition.GUI_IKEV2_MAIN;
            }

            // Now it is IKEv1. Check Main or Aggressive mode.
            string mode = policy.IKESection.GetIKEParameter(CommonDefinition.IKE_MODE);
            if (mode == CommonDefinition.IKE_AGGR_MODE)
            {
                return CommonDefinition.GUI_IKEV1_AGGR;
            }

            return CommonDefinition.GUI_IKEV1_MAIN;
        }

        /// <summary>
        /// This method returns the authentication method.
        /// </summary>
        /// <param name="policy">The policy file this manager is controlling</param>
        /// <returns>One of the authentication methods: 
        /// CommonDefinition.IKE_CRACK,
        /// CommonDefinition.IKE_PRE_SHARED,
        /// CommonDefinition.IKE_RSA_SIGNATURES,
        /// CommonDefinition.IKE_DSS_SIGNATURES,
        /// CommonDefinition.GUI_EAP_AKA, or
        /// CommonDefinition.GUI_EAP_SIM</returns>
        internal static string GetIKEAuthMethod(VPNPolicy policy)
        {
            // The values must be in proposals.
            if (policy.IKESection.IKEProposals.Count == 0) return "";

            // EAP SIM and AKA values are treated a little bit different
            // since they are inside global IKE section Not in the proposals.
            string eapProtocol = 
                policy.IKESection.GetIKEParameter(CommonDefinition.IKE_EAP_PROTOCOL);
            // A section-level EAP protocol takes priority over the proposal method. Any value
            // other than SIM is reported as AKA.
            if (eapProtocol != null)
            {
                if (eapProtocol == CommonDefinition.IKE_EAP_SIM)   
                    return CommonDefinition.GUI_EAP_SIM;
                else
                    return CommonDefinition.GUI_EAP_AKA;
            }

            return ((IKEProposal)policy.IKESection.IKEProposals[0]).GetParameter(CommonDefinition.IKE_AUTH_METHOD);
        }

        /// <summary>
        /// Sets default values for IKE parameters.
        /// </summary>
        /// <param name="policy">VPN policy to work with.</param>
        internal static void SetDefaultIKEParameters(VPNPolicy policy)
        {
            // These IKEv1-only defaults are set only when the version is already IKEv1, so the
            // version must be set first.
            if (policy.IKESection.GetIKEParameter(CommonDefinition.IKE_VERSION) == CommonDefinition.IKE_IKEV1)
            {
                SetIKEParameterWithValue(policy, CommonDefinition.IKE_REPLAY_STATUS, CommonDefinition.IKE_FALSE);
                SetIKEParameterWithValue(policy, CommonDefinition.IKE_USE_MODE_CFG, CommonDefinition.IKE_FALSE);
                SetIKEParameterWithValue(policy, CommonDefinition.IKE_IPSEC_EXPIRE, CommonDefinition.IKE_TRUE);
                SetIKEParameterWithValue(policy, CommonDefinition.IKE_USE_XAUTH, CommonDefinition.IKE_FALSE);
                SetIKEParameterWithValue(policy, CommonDefinition.IKE_USE_CACHE , CommonDefinition.IKE_FALSE);
                SetIKEParameterWithValue(policy, CommonDefinition.IKE_TOKENTYPE , "HARD");
                SetIKEParameterWithValue(policy, CommonDefinition.IKE_USE_COMMIT , CommonDefinition.IKE_FALSE);
            }
            SetIKEParameterWithValue(policy, CommonDefinition.IKE_ESP_UDP_PORT, CommonDefinition.IKE_ZERO_PORT);
            SetIKEParameterWithValue(policy, CommonDefinition.IKE_SEND_NOTIFICATION, CommonDefinition.IKE_TRUE);
            SetIKEParameterWithValue(policy, CommonDefinition.IKE_INITIAL_CONTACT, CommonDefinition.IKE_TRUE);
            // Because this goes through SetIKEParameter, under IKEv1 it forces mode config false,
            // and under IKEv2 it clears remote selectors.
            SetIKEParameterWithValue(policy, CommonDefinition.IKE_USE_INTERNAL_ADDR, CommonDefinition.IKE_TRUE);
            SetIKEParameterWithValue(policy, CommonDefinition.IKE_DPD_HEARTBEAT, CommonDefinition.IKE_DEFAULT_DPD_HEARTBEAT);
            SetIKEParameterWithValue(policy, CommonDefinition.IKE_NAT_KEEPALIVE, CommonDefinition.IKE_DEFAULT_NAT_KEEPALIVE);
            SetIKEParameterWithValue(policy, CommonDefinition.IKE_REKEY_THRESHOLD, CommonDefinition.IKE_DEFAULT_REKEY_THRESHOLD);
            SetIKEParameterWithValue(policy, CommonDefinition.IKE_USE_INTERNAL_ADDR, CommonDefinition.IKE_TRUE);
        }

        /// <summary>
        /// Moves specified IKE proposal up by one position in UI.
        /// </summary>
        /// <param name="policy">VPN policy to work with.</param>
        /// <param name="selectedNode">Index of current proposal (selected in UI)</param>
        internal static void MoveIKEProposalUp(ref VPNPolicy policy, int selectedNode)
        {
            // Callers must pass an index of at least 1. Index 0 would insert at -1 and throw.
            IKEProposal temp = (IKEProposal)policy.IKESection.IKEProposals[selectedNode];

            policy.IKESection.IKEProposals.RemoveAt(selectedNode);
            policy.IKESection.IKEProposals.Insert(selectedNode - 1, temp);
        }
    } // Class
} // Namespace
