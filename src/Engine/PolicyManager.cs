/*
 * Holds the one current VPNPolicy and passes each GUI request to a per-area manager, chosen by the
 * ParameterType. Reads go through GetParameter, GetParameters and GetParameterCount. Edits go
 * through ParameterModified and the two ParameterRemoved overloads. Types a switch does not handle
 * give "", an empty array, 0 or no action. CreateNewPolicy replaces the policy and re-arms
 * SetDefaultParameters, which fills in IPsec and then IKE defaults once per policy.
 * GenerateVPNPolicy has DataHandler write temporary files, compresses them together with the
 * certificate, PKCS#12 and VPC files, and then deletes the temporary files.
 */
using System;
using System.Collections;
using VPNPolicyTool.Policy;

namespace Engine
{
	internal class PolicyManager
	{
		/// <summary>
		/// This one handler is shared by GenerateVPNPolicy and loadVPNPolicy. Its temporary-file
		/// paths are read back after CreateTempFiles.
		/// </summary>
		private DataHandler myDataHandler;
		/// <summary>
		/// Every request acts on this field. CreateNewPolicy and loadVPNPolicy replace it with a
		/// new object.
		/// </summary>
		private VPNPolicy myVPNPolicy;
		/// <summary>
		/// Guards SetDefaultParameters. It is reset only by CreateNewPolicy, not by loading a
		/// policy.
		/// </summary>
		private bool myDefaultParametersSet;

		internal PolicyManager()
		{
			myDataHandler = new DataHandler();
			myVPNPolicy = new VPNPolicy();
			myDefaultParametersSet = false;
		}

		/// <summary>
		/// paramName and index are passed on only where the target needs them. For example,
		/// IKE_MODE ignores both and POLICY_NAME reads the policy directly.
		/// </summary>
		internal string GetParameter(CommonDefinition.ParameterType parameterType, 
									 String paramName, 
									 int index)
		{
			switch (parameterType)
			{
				case CommonDefinition.ParameterType.IPSEC_SA:
					return IPsecManager.GetIPsecSAParameter(myVPNPolicy, paramName, index);

				case CommonDefinition.ParameterType.IPSEC_SEL:					
					return IPsecManager.GetIPsecSelectorParameter(myVPNPolicy, paramName, index);

				case CommonDefinition.ParameterType.IKE:
					return IKEManager.GetParameter(myVPNPolicy, paramName);

				case CommonDefinition.ParameterType.IKE_MODE:
					return IKEManager.GetIKEMode(myVPNPolicy);

				case CommonDefinition.ParameterType.IKE_AUTH_METH:
					return IKEManager.GetIKEAuthMethod(myVPNPolicy);

				case CommonDefinition.ParameterType.IKE_PROPOSAL:
					return IKEManager.GetIKEProposalParameter(myVPNPolicy, paramName, index);

				case CommonDefinition.ParameterType.INFO:
					return myVPNPolicy.PolicyInfo.GetInfoParameter(paramName);

				case CommonDefinition.ParameterType.CA_CERT:
					return CertManager.GetCACertInfoParameter(myVPNPolicy, paramName, index);

				case CommonDefinition.ParameterType.IM_CA_CERT:
					// No policy is passed here, so intermediate CA certificates are not read from
					// myVPNPolicy.
					return CertManager.GetIMCACertPath(index);

				case CommonDefinition.ParameterType.USER_CERT:
					return CertManager.GetUserCertInfoParameter(myVPNPolicy, paramName, index);

				case CommonDefinition.ParameterType.POLICY_NAME:
					return myVPNPolicy.PolicyName;

				case CommonDefinition.ParameterType.POLICY_INFO:
					return InfoManager.GetParameter(myVPNPolicy, paramName);

				case CommonDefinition.ParameterType.PKCS:
					return myVPNPolicy.PKCS12FilePath;

                case CommonDefinition.ParameterType.VPC:
                    return myVPNPolicy.VPCFilePath;
				
				case CommonDefinition.ParameterType.HTTP_PROXY:
					return GeneralProxyManager.GetParameter(myVPNPolicy, paramName);
				default:
					return "";
			}			
		}

		/// <summary>
		/// Returns the choices for a GUI list. IKE_MODE, IKE_AUTH_METH and IPSEC_SA_NAMES depend on
		/// the current policy; the other lists have no policy argument.
		/// </summary>
		internal string[] GetParameters(CommonDefinition.ParameterType paramType)
		{
			switch (paramType)
			{
				case CommonDefinition.ParameterType.IKE_MODE:
					return IKEManager.GetIKEModes(myVPNPolicy);

				case CommonDefinition.ParameterType.IKE_AUTH_METH:
					return IKEManager.GetAuthMethods(myVPNPolicy);

				case CommonDefinition.ParameterType.IKE_CHOISES:
					return IKEManager.GetIKEChoises();
		
				case CommonDefinition.ParameterType.IKE_REM_ID_TYPES:
					return IKEManager.GetRemoteIDTypes();

				case CommonDefinition.ParameterType.IKE_HASH_ALG:
					return IKEManager.GetHashAlgorithms();

				case CommonDefinition.ParameterType.IKE_ENC_ALG:
					return IKEManager.GetEncAlgorithms();

				case CommonDefinition.ParameterType.IKE_DH_GROUP:
					return IKEManager.GetDHGroups();
		
				case CommonDefinition.ParameterType.IKE_ID_TYPES:
					return IKEManager.GetIKEIDTypes();

				case CommonDefinition.ParameterType.IKE_PRF:
					return IKEManager.GetIKEPRFs();

				case CommonDefinition.ParameterType.IPSEC_ENC_ALG:
					return IPsecManager.GetEncAlgorithms();

				case CommonDefinition.ParameterType.IPSEC_AUTH_ALG:
					return IPsecManager.GetAuthAlgorithms();

				case CommonDefinition.ParameterType.IKE_PRESHARED_FORMAT:
					return IKEManager.GetPresharedFormats();
                
				case CommonDefinition.ParameterType.CA_CERT:
					return CertManager.GetCACertFormats();

				case CommonDefinition.ParameterType.IPSEC_SEL_TYPES:
					return IPsecManager.GetIPsecSelectorTypes();
		
				case CommonDefinition.ParameterType.IPSEC_SA_NAMES:
					return IPsecManager.GetIPsecSANames(myVPNPolicy);

				case CommonDefinition.ParameterType.PRIVATE_KEY_LENGTH:
					return CertManager.GetPrivateKeyLengths();

                case CommonDefinition.ParameterType.IKE_CERT_STORES:
                    return IKEManager.GetCertStores();

				default:
					return new string[0];
			}		
		}

		/// <summary>
		/// Most cases read only values[0], so a non-null but empty array would throw
		/// IndexOutOfRangeException. CA_CERT needs two values. The IPsec SA, selector and IKE
		/// proposal handlers receive the whole array.
		/// </summary>
		internal void ParameterModified(CommonDefinition.ParameterType paramType, 
										String name,
										int index,
										params String[] values)
		{
			if (values == null)
			{
				return;
			}				
			switch (paramType)
			{
				case CommonDefinition.ParameterType.IKE_MODE:
					IKEManager.IKEModeChanged(myVPNPolicy, values[0]);
					break;
				
				case CommonDefinition.ParameterType.IKE_AUTH_METH:
					IKEManager.AuthMethodChanged(myVPNPolicy, index, values[0]);
					break;

				case CommonDefinition.ParameterType.POLICY_INFO:
					InfoManager.SetParameter(myVPNPolicy, name, values[0]);
					break;
				
				case CommonDefinition.ParameterType.POLICY_NAME:
					// Existing SAs keep their names. Only SAs created later through CreateIPsecSA
					// take a name built from this value.
					myVPNPolicy.PolicyName = values[0];
					break;

				case CommonDefinition.ParameterType.IKE:
					IKEManager.SetIKEParameterWithValue(myVPNPolicy, name, values[0]);
					break;

				case CommonDefinition.ParameterType.CA_CERT:
					CertManager.ModifyCACertInfo(myVPNPolicy, index, values[0], values[1]);
					break;

				case CommonDefinition.ParameterType.IM_CA_CERT:
					CertManager.ModifyICACert(index, values[0]);
					break;

				case CommonDefinition.ParameterType.INFO:
					InfoManager.SetParameter(myVPNPolicy, name, values[0]);
					break;

				case CommonDefinition.ParameterType.IPSEC_SA:
					IPsecManager.HandleIPsecSAAction(myVPNPolicy, index, values);
					break;

				case CommonDefinition.ParameterType.IPSEC_SEL:
					IPsecManager.HandleIPsecSelectorAction(myVPNPolicy, index, values);
					break;

				case CommonDefinition.ParameterType.USER_CERT:
					CertManager.ModifyUserCertInfo(myVPNPolicy, name, index, values[0]);
					break;

				case CommonDefinition.ParameterType.IKE_PROPOSAL:
					IKEManager.HandleIKEProposalAction(myVPNPolicy, index, values);
					break;	
			
				case CommonDefinition.ParameterType.PKCS:
					// The stored path is whatever ModifyPKCS12Info returns, not the raw value.
					myVPNPolicy.PKCS12FilePath = CertManager.ModifyPKCS12Info(values[0]);
					break;

				case CommonDefinition.ParameterType.VPC:
					myVPNPolicy.VPCFilePath = values[0];
					break;

				case CommonDefinition.ParameterType.HTTP_PROXY:
					GeneralProxyManager.SetParameter(myVPNPolicy, name, values[0]);
					break;

				// These types are list sources for the GUI and have nothing to modify.
				case CommonDefinition.ParameterType.IKE_PRF:
				case CommonDefinition.ParameterType.IKE_AUTH_ALG:
				case CommonDefinition.ParameterType.IPSEC_SA_NAMES:
				case CommonDefinition.ParameterType.IPSEC_SEL_TYPES:
				case CommonDefinition.ParameterType.PRIVATE_KEY_LENGTH:
				case CommonDefinition.ParameterType.IPSEC_AUTH_ALG:
				case CommonDefinition.ParameterType.IPSEC_ENC_ALG:
				default:
					break;
			}			
		}

		/// <summary>
		/// IKE ignores index: it clears all IKE parameters and then restores the defaults, in that
		/// order.
		/// </summary>
		internal void ParameterRemoved(CommonDefinition.ParameterType parameterType, 
									   int index)
		{
			switch (parameterType)
			{
				case CommonDefinition.ParameterType.IPSEC_SA:
					IPsecManager.RemoveIPsecSA(myVPNPolicy, index);
					break;

				case CommonDefinition.ParameterType.IPSEC_SEL:
					IPsecManager.RemoveIPsecSelector(myVPNPolicy, index);
					break;
		
				case CommonDefinition.ParameterType.IKE_PROPOSAL:
					IKEManager.RemoveIKEProposal(myVPNPolicy, index);
					break;	

				case CommonDefinition.ParameterType.CA_CERT:
					CertManager.RemoveCACert(myVPNPolicy, index);
					break;

				case CommonDefinition.ParameterType.IM_CA_CERT:
					CertManager.RemoveIMCACert(index);
					break;

				case CommonDefinition.ParameterType.USER_CERT:
					CertManager.RemoveUserCert(myVPNPolicy, index);
					break;

				case CommonDefinition.ParameterType.IKE:
					IKEManager.RemoveIKEParameters(myVPNPolicy);
					IKEManager.SetDefaultIKEParameters(myVPNPolicy);
					break;

				case CommonDefinition.ParameterType.IPSEC_SA_NAMES:
				case CommonDefinition.ParameterType.IPSEC_SEL_TYPES:
				case CommonDefinition.ParameterType.INFO:
				default:
					break;
			}
		}

		/// <summary>
		/// CreateTempFiles takes the policy by ref, so it can reassign the field. An empty target
		/// path means nothing is compressed. The files are added in this order: PIN, policy, CA,
		/// user, intermediate CA, PKCS#12, VPC.
		/// </summary>
		internal void GenerateVPNPolicy(string fileName)
		{
			string myTargetPath = myDataHandler.CreateTempFiles(ref myVPNPolicy, fileName);
			if (myTargetPath.Length == 0)
			{
				return;
			}

			ArrayList filesToCompress = new ArrayList();
			filesToCompress.Add(myDataHandler.pinFilePath);
			filesToCompress.Add(myDataHandler.polFilePath);
			CertManager.GetCACertPaths(myVPNPolicy, ref filesToCompress);
			CertManager.GetUserCertPaths(myVPNPolicy, ref filesToCompress);
			CertManager.GetICACertPaths(ref filesToCompress);
			filesToCompress.Add(myVPNPolicy.PKCS12FilePath);
			filesToCompress.Add(myVPNPolicy.VPCFilePath);

			myDataHandler.CompressFile(filesToCompress, myTargetPath);
			// Temporary files are deleted only after compression has used them.
			myDataHandler.DeleteTempFiles();
		}

		/// <summary>
		/// The file is read into a new policy. The current policy is replaced only on success, so a
		/// failed load leaves it untouched.
		/// </summary>
		internal bool loadVPNPolicy(String fileName)
		{
			VPNPolicy policy = new VPNPolicy();

			if (myDataHandler.ReadPolicyFromFile(ref policy, fileName))
			{
				myVPNPolicy = policy;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Gives the number of entries for the list types. Any other type gives 0.
		/// </summary>
		internal int GetParameterCount(CommonDefinition.ParameterType paramType)
		{
			switch (paramType)
			{
				case CommonDefinition.ParameterType.IPSEC_SA:
					return myVPNPolicy.IPsecSection.IPsecSAs.Count;

				case CommonDefinition.ParameterType.IPSEC_SEL:
					return myVPNPolicy.IPsecSection.IPsecSelectors.Count;

				case CommonDefinition.ParameterType.IKE_PROPOSAL:
					return myVPNPolicy.IKESection.IKEProposals.Count;

				case CommonDefinition.ParameterType.CA_CERT:
					return myVPNPolicy.CACerts.Count;

				case CommonDefinition.ParameterType.IM_CA_CERT:
					return CertManager.GetICACertCount();

				case CommonDefinition.ParameterType.USER_CERT:
					return myVPNPolicy.UserCerts.Count;

				default:
					return 0;
			}			
		}

		/// <summary>
		/// IPsec defaults come first. The default remote selector copies the IKE address as it
		/// stands before IKE defaults are applied.
		/// </summary>
		internal void SetDefaultParameters()
		{
			if (myDefaultParametersSet)
			{
				return;
			}

			IPsecManager.SetDefaultParameters(myVPNPolicy);
			IKEManager.SetDefaultIKEParameters(myVPNPolicy);
			myDefaultParametersSet = true;
		}

		internal void CreateNewPolicy()
		{
			myVPNPolicy = new VPNPolicy();
			myDefaultParametersSet = false;
		}

		/// <summary>
		/// Removes by name, and only for IKE parameters. Other types are ignored.
		/// </summary>
		internal void ParameterRemoved(CommonDefinition.ParameterType parameterType, 
									   String paramName)
		{
			switch (parameterType)
			{
				case CommonDefinition.ParameterType.IKE:
					myVPNPolicy.IKESection.RemoveIKEParameter(paramName);
					break;
				default:
					break;
			}			   
		}

		/// <summary>
		/// For IKE, the parameter exists when the IKE section returns a non-null value for
		/// paramName.
		/// </summary>
		internal bool ParameterExists(CommonDefinition.ParameterType parameterType, 
									  String paramName,
									  int index)
		{
			String myParamValue = "";
			switch (parameterType)
			{
				case CommonDefinition.ParameterType.IKE:
					myParamValue = myVPNPolicy.IKESection.GetIKEParameter(paramName);
					break;
			}

			if (myParamValue != null)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Delegates to IKEManager. The index must have an entry before it.
		/// </summary>
		internal void MoveIKEProposalUp(int mySelectedNodeIndex)
		{
			IKEManager.MoveIKEProposalUp(ref myVPNPolicy, mySelectedNodeIndex);
		}

		/// <summary>
		/// The index must be between 1 and Count-1, because MoveSAUp inserts at index-1 without
		/// checking.
		/// </summary>
		internal void MoveIPsecSAUp(int mySelectedNodeIndex)
		{
			IPsecManager.MoveSAUp(ref myVPNPolicy, mySelectedNodeIndex);
		}

		internal void ClearRemoteSelectors()
		{
			IPsecManager.ClearRemoteSelectors(ref myVPNPolicy);
		}
	}
}
