///! \file VPNmanagedclass.cs
///! \brief Generates VPN policy files, given the contents of an XmlDocument of a policy
using System;

namespace VPNmanaged
{
	///! \class VPNmanagedClass VPNmanagedclass.cs "VPNmanagedclass.cs"
	///! \brief Generating VPN policy and reading XML to configurations,
	public class VPNmanagedClass
    {
		/// <summary>
		/// Static, so one status path is shared by every instance in the process. The constructor
		/// and GenerateVPNPolicyfrmXml set it, and informError truncates and rewrites whatever path
		/// it holds last. GenerateVPNPolicyfrmXml also uses it as the input settings path, so a
		/// generation run ends by replacing its own input file with the status document.
		/// </summary>
		static private string m_xmlFileName ;
        /// <summary>
        /// Per-instance policy state. OpenVPNPolicyfrmVPN fills it from a .vpn file and reads it
        /// back with GetParameter. GenerateVPNPolicyfrmXml fills it through ParameterModified calls
        /// and then writes it out with GenerateVPNPolicy. Parameters are addressed by a
        /// ParameterType, a key string (often "") and an index, such as 0, 1 or 2 for the IPsec
        /// selectors.
        /// </summary>
        private Engine.PolicyManager myPolicyManager ;
		// for backward compatabilities
		static bool	fbIsAdvancedViewSelected;

		static VPNmanagedClass()
		{
		}

		public VPNmanagedClass(string filenames, bool isGenerateVpnPol)
		{
			myPolicyManager = new Engine.PolicyManager();

			// The XML path is stored before the policy path is cut out, so informError can already
			// reach it. Without any '@', IndexOf returns -1, this line yields the whole string,
			// and Substring(0, -1) on the next line throws ArgumentOutOfRangeException out of the
			// constructor.
			m_xmlFileName =	filenames.Substring(filenames.IndexOf('@') +1);
			string vpnFilename = filenames.Substring(0,filenames.IndexOf('@'));

			// true turns settings XML into a policy file; false dumps an existing policy into the
			// XML the GUI reads. In both directions the XML path is the one informError writes to.
			if (isGenerateVpnPol)
				GenerateVPNPolicyfrmXml(vpnFilename , m_xmlFileName);
			else
				OpenVPNPolicyfrmVPN(m_xmlFileName, vpnFilename);
		}

		/// <summary>
		/// Loads the .vpn file into the policy manager and writes each value as a child of a root
		/// VPN element, one GetParameter call per element. The element names are the ones
		/// GenerateVPNPolicyfrmXml and the Store methods read back, so renaming one here breaks the
		/// round trip. Some values go out twice, under a wizard name and an advanced name. Errors
		/// are caught and turned into a status document, and 0 is returned in every case, so
		/// callers must read the XML file to learn the outcome.
		/// </summary>
		public int OpenVPNPolicyfrmVPN(string xmlFilename, string vpnFilename)
		{
			// Declared outside the try and set to null so the catch can tell whether the file was
			// opened before the failure.
			System.Xml.XmlTextWriter myXmlWriter = null;
			try 
			{
				// Create an instance of the XmlTextWriter class.
				myXmlWriter = new System.Xml.XmlTextWriter(xmlFilename,null);

				// Start the output document and specify the indentation.
				myXmlWriter.WriteStartDocument();
				// Formatting is set after WriteStartDocument but before any element is written, so
				// every element below comes out indented.
				myXmlWriter.Formatting = System.Xml.Formatting.Indented;

				// Print elements
				myXmlWriter.WriteStartElement ("VPN");

				//load vpn policy
				myPolicyManager.loadVPNPolicy(vpnFilename);
				/*****************************************
				 * POLICY_NAME
				 *****************************************/
				string temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.POLICY_NAME, "", 0);
				// The policy file is loaded only after the output file was created and the root
				// element started. A failing load therefore leaves a partial file, which the catch
				// replaces with an error document. GetParameter takes a type, a key (empty for
				// single-value types such as POLICY_NAME and IKE_MODE) and an index, and temp is
				// reused for each value that follows.
				myXmlWriter.WriteElementString ("POLICY_NAME", temp);

				/*****************************************
				 * IKE Definition
				 *****************************************/

				//IKE_ADDR
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.IKE, Engine.CommonDefinition.IKE_ADDR, 0);
				// IKE_ADDR is written here for the wizard view and again later as advIKEAddressTB.
				// GenerateVPNPolicyfrmXml reads IKE_ADDR in its wizard part and advIKEAddressTB in
				// its advanced part.
				myXmlWriter.WriteElementString ("IKE_ADDR", temp);
			
				//IKE_MODE
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.IKE_MODE, "", 0);
				myXmlWriter.WriteElementString ("IKE_MODE", temp);
			
				//IKE_AUTH_METH
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.IKE_AUTH_METH, "", 0);
				myXmlWriter.WriteElementString ("IKE_AUTH_METH", temp);
			
				//IKE_ID_TYPE
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_ID_TYPE, 0);
				myXmlWriter.WriteElementString ("IKE_ID_TYPE", temp);
			
				//IKE_FQDN
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.IKE, Engine.CommonDefinition.IKE_FQDN, 0);
				myXmlWriter.WriteElementString ("IKE_FQDN", temp);

				//IKE_REMOTE_ID_TYPE
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_REMOTE_ID_TYPE, 0);
				myXmlWriter.WriteElementString ("IKE_REMOTE_ID_TYPE", temp);

				//IKE_REMOTE_ID
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_REMOTE_ID, 0);
				myXmlWriter.WriteElementString ("IKE_REMOTE_ID", temp);

				//IKE_EAP_MANUAL_REALM
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_EAP_REALM_PREFIX, 0);
				// The IKE_EAP_REALM_PREFIX key is written under the IKE_EAP_MANUAL_REALM name.
				// GenerateVPNPolicyfrmXml stores this element back into IKE_EAP_REALM_PREFIX when
				// wizIKEEAPRealmTB is "1", so the pair lines up on the way back.
				myXmlWriter.WriteElementString ("IKE_EAP_MANUAL_REALM", temp);

				//IKE_PRESHARED_FORMAT
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_PRESHARED_FORMAT, 0);
				myXmlWriter.WriteElementString ("IKE_PRESHARED_FORMAT", temp);
			
				//IKE_PRESHARED_KEY
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_PRESHARED_KEY, 0);
				myXmlWriter.WriteElementString ("IKE_PRESHARED_KEY", temp);
				
				//IKE_CRACK_LAM_USERNAME
				temp = myPolicyManager.GetParameter( 
					Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_CRACK_LAM_USERNAME, 0);
				myXmlWriter.WriteElementString ("IKE_CRACK_LAM_USERNAME", temp);
			
				//IKE_CRACK_LAM_PASSWORD
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.IKE , 
					Engine.CommonDefinition.IKE_CRACK_LAM_PASSWORD, 0);
				myXmlWriter.WriteElementString ("IKE_CRACK_LAM_PASSWORD", temp);
				
				//CA_FORMAT
				temp = myPolicyManager.GetParameter( 
					Engine.CommonDefinition.ParameterType.CA_CERT , 
					Engine.CommonDefinition.CA_FORMAT, 0);
				// The CA format and data go out under the wizard control names wizCAFormatCB and
				// wizCADataTB. GenerateVPNPolicyfrmXml combines these into a two-element CA_CERT
				// value when wizCAGB is "1".
				myXmlWriter.WriteElementString ("wizCAFormatCB", temp);
			
				//CA_CERT_PATH
				temp = myPolicyManager.GetParameter( 
					Engine.CommonDefinition.ParameterType.CA_CERT, 
					Engine.CommonDefinition.CA_CERT_PATH, 0);
				myXmlWriter.WriteElementString ("wizCADataTB", temp);

				//USER_CERT_PATH
				temp = myPolicyManager.GetParameter( 
					Engine.CommonDefinition.ParameterType.USER_CERT, 
					Engine.CommonDefinition.USER_CERT_PATH, 0);
				// The same certificate path is written twice. USER_CERT_DATA is read by the wizard
				// branch of GenerateVPNPolicyfrmXml, and advUserCertTB by StoreUserCertData in the
				// advanced branch. The paired writes below follow the same pattern, so a rename
				// must be made on both sides.
				myXmlWriter.WriteElementString ("USER_CERT_DATA", temp);
				myXmlWriter.WriteElementString ("advUserCertTB", temp);
			
				//USER_CERT_RFC822NAME
				temp = myPolicyManager.GetParameter( 
					Engine.CommonDefinition.ParameterType.USER_CERT, 
					Engine.CommonDefinition.USER_CERT_RFC822NAME, 0);
				myXmlWriter.WriteElementString ("USER_CERT_RFC822NAME", temp);
				myXmlWriter.WriteElementString ("advUserCertRFC822TB", temp);
			
				//USER_CERT_SUBJ_DN
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.USER_CERT, 
					Engine.CommonDefinition.USER_CERT_SUBJ_DN, 0);
				myXmlWriter.WriteElementString ("USER_CERT_SUBJ_DN", temp);
				myXmlWriter.WriteElementString ("advUserCertDNTB", temp);
			
				//PRIVATE_KEY_PATH
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.USER_CERT, 
					Engine.CommonDefinition.PRIVATE_KEY_PATH, 0);
				myXmlWriter.WriteElementString ("PRIVATE_KEY_DATA", temp);
				// PRIVATE_KEY_DATA feeds the wizard branch and advUserCertPrivKeyTB feeds
				// StoreUserCertData; both carry the same PRIVATE_KEY_PATH value.
				myXmlWriter.WriteElementString ("advUserCertPrivKeyTB", temp);
			
				//private key length
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.USER_CERT,
					Engine.CommonDefinition.PRIVATE_KEY_LENGTH, 0);
				myXmlWriter.WriteElementString ("PRIVATE_KEY_LENGTH", temp);
				// advUserCertKeyLCB is the element StoreUserCertData turns back into
				// PRIVATE_KEY_LENGTH.
				myXmlWriter.WriteElementString ("advUserCertKeyLCB",temp );

				//PKCS_FILE_PATH
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.PKCS, 
					Engine.CommonDefinition.PKCS_FILE_PATH, 0);
				// PKCS_FILE_PATH and the VPC path below are read back only when wizPKCS12GB is
				// "1".
				myXmlWriter.WriteElementString ("PKCS_FILE_PATH", temp);
				
				//VPC_FILE_PATH
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.VPC, 
					Engine.CommonDefinition.VPC_FILE_PATH, 0);
				myXmlWriter.WriteElementString ("VPC_FILE_PATH", temp);

				//PROXY_ADDRESS
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.HTTP_PROXY, 
					Engine.CommonDefinition.PROXY_ADDRESS, 0);
				myXmlWriter.WriteElementString ("PROXY_ADDRESS", temp);
			
				//PROXY_PORT
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.HTTP_PROXY, 
					Engine.CommonDefinition.PORT, 0);
				// PROXY_ADDRESS and PROXY_PORT are the names GenerateVPNPolicyfrmXml reads. The
				// port is dumped here whether or not an address exists.
				myXmlWriter.WriteElementString ("PROXY_PORT", temp);

				/*********************************************
				 * Advanced Most general settings
				 *********************************************/
				//policyversion
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.INFO, 
					Engine.CommonDefinition.INFO_POLICYVERSION, 0);
				// The four INFO values are read back only by StoreInfoData, which runs only when
				// advViewSelect is "1".
				myXmlWriter.WriteElementString ("POLICYVERSION", temp);
			
				//policy description
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.INFO, 
					Engine.CommonDefinition.INFO_POLICYDESCRIPTION, 0);
				myXmlWriter.WriteElementString ("POLICYDESCRIPTION", temp);
			
				//policy issuer
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.INFO, 
					Engine.CommonDefinition.INFO_POLICYISSUER, 0);
				myXmlWriter.WriteElementString ("POLICYISSUER", temp);
			
				//policy contact
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.INFO, 
					Engine.CommonDefinition.INFO_POLICYCONTACT, 0);
				myXmlWriter.WriteElementString ("POLICYCONTACT", temp);


				/*********************************************
				 * Advanced General IKE/IPsec Settings
				 *********************************************/
				// IPsec policy settings
				//IPSEC_ENC_ALG
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.IPSEC_SA, 
					Engine.CommonDefinition.IPSEC_ENC_ALG, 0);
				// From here on, element names are advanced-view control names.
				// GenerateVPNPolicyfrmXml reads them only in its advanced branch:
				// StoreIPsecSAData, the selector calls, StoreIKEData and the proposal call.
				myXmlWriter.WriteElementString ("advIPsecSAEncAlgCB", temp);
			
				//IPSEC_AUTH_ALG
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.IPSEC_SA, 
					Engine.CommonDefinition.IPSEC_AUTH_ALG, 0);
				myXmlWriter.WriteElementString ("advIPsecSAAuthAlgCB", temp);
			
				//IPSEC_HARD_LT_ADD
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.IPSEC_SA, 
					Engine.CommonDefinition.IPSEC_HARD_LT_ADD, 0);
				myXmlWriter.WriteElementString ("advIPsecHLAddNUD", temp);
			
				//IPSEC_HARD_LT_USE
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.IPSEC_SA, 
					Engine.CommonDefinition.IPSEC_HARD_LT_USE, 0);
				myXmlWriter.WriteElementString ("advIPsecHLUseNUD", temp);
			
				//IPSEC_SOFT_LT_ADD
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.IPSEC_SA, 
					Engine.CommonDefinition.IPSEC_SOFT_LT_ADD, 0);
				myXmlWriter.WriteElementString ("advIPsecSLAddNUD", temp);
			
				//IPSEC_SOFT_LT_USE
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.IPSEC_SA, 
					Engine.CommonDefinition.IPSEC_SOFT_LT_USE, 0);
				myXmlWriter.WriteElementString ("advIPsecSLUseNUD", temp);

				//IPSEC_PFS
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.IPSEC_SA, 
					Engine.CommonDefinition.IPSEC_PFS, 0);
				// Only whether GetParameter returned null matters here: any stored PFS value
				// becomes "1", and a missing one becomes "0". StoreIPsecSAData maps "1" back to
				// "ON" and anything else to "", so only presence survives the round trip, not the
				// original text.
				if(temp != null)
					myXmlWriter.WriteElementString ("advIPsecPFSTrueRB", "1");
				else
					myXmlWriter.WriteElementString ("advIPsecPFSTrueRB", "0");

				//IPSEC_REPLAY_WIN_LEN
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.IPSEC_SA, 
					Engine.CommonDefinition.IPSEC_REPLAY_WIN_LEN, 0);
				myXmlWriter.WriteElementString ("advIPsecRepWinNUD", temp);
			
				//IPSEC_LOCAL_PORT_SPEC
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.IPSEC_SA, 
					Engine.CommonDefinition.IPSEC_LOCAL_PORT_SPEC, 0);
				// Same presence-to-flag rule as PFS. StoreIPsecSAData reads it back as "ON" or "".
				if(temp != null)
					myXmlWriter.WriteElementString ("advIPsecLocPortCB", "1");
				else
					myXmlWriter.WriteElementString ("advIPsecLocPortCB", "0");
			
				//IPSEC_REMOTE_PORT_SPEC
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.IPSEC_SA, 
					Engine.CommonDefinition.IPSEC_REMOTE_PORT_SPEC, 0);
				if(temp != null)
					myXmlWriter.WriteElementString ("advIPsecRemPortCB", "1");
				else
					myXmlWriter.WriteElementString ("advIPsecRemPortCB", "0");
			
				//IPSEC_PROTOCOL_SPEC
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.IPSEC_SA, 
					Engine.CommonDefinition.IPSEC_PROTOCOL_SPEC, 0);
				if(temp != null)
					myXmlWriter.WriteElementString ("advIPsecProtocolCB", "1");
				else
					myXmlWriter.WriteElementString ("advIPsecProtocolCB", "0");
			
				//IPSEC_SRC_SPEC
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.IPSEC_SA, 
					Engine.CommonDefinition.IPSEC_SRC_SPEC, 0);
				if(temp != null)
					myXmlWriter.WriteElementString ("advIPsecSrcAddrCB", "1");
				else
					myXmlWriter.WriteElementString ("advIPsecSrcAddrCB", "0");

				//Set IPSEC_SEL_TYPE
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IPSEC_SEL, 
					Engine.CommonDefinition.IPSEC_SEL_TYPE, 0);
				// Selectors are written for indices 0, 1 and 2 only, each as five elements whose
				// "-N" suffix equals the GetParameter index; a selector at any higher index is not
				// dumped. GenerateVPNPolicyfrmXml reads the same fifteen elements back into
				// IPSEC_SEL indices 0 to 2.
				myXmlWriter.WriteElementString ("advIPsecSelTypeCB-0", temp);

				//Set IPSEC_SEL_ADDR
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IPSEC_SEL, 
					Engine.CommonDefinition.IPSEC_SEL_ADDR, 0);
				myXmlWriter.WriteElementString ("advIPsecSelAddrTB-0", temp);

				//Set IPSEC_SEL_MASK
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IPSEC_SEL, 
					Engine.CommonDefinition.IPSEC_SEL_MASK, 0);
				myXmlWriter.WriteElementString ("advIPsecSelNetmaskTB-0", temp);

				//Set IPSEC_SEL_SA
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IPSEC_SEL, 
					Engine.CommonDefinition.IPSEC_SEL_SA, 0);
				myXmlWriter.WriteElementString ("advIPsecSelSACB-0", temp);
						
				//Set IPSEC_SEL_CONTENT
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IPSEC_SEL, 
					Engine.CommonDefinition.IPSEC_SEL_CONTENT, 0);
				myXmlWriter.WriteElementString ("advIPsecSelTB-0", temp);

				//------------------ 1

				//Set IPSEC_SEL_TYPE
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IPSEC_SEL, 
					Engine.CommonDefinition.IPSEC_SEL_TYPE, 1);
				// Index 1 of the same five fields. The element suffix must match the index passed
				// to GetParameter.
				myXmlWriter.WriteElementString ("advIPsecSelTypeCB-1", temp);
				
				//Set IPSEC_SEL_ADDR
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IPSEC_SEL, 
					Engine.CommonDefinition.IPSEC_SEL_ADDR, 1);
				myXmlWriter.WriteElementString ("advIPsecSelAddrTB-1", temp);
				
				//Set IPSEC_SEL_MASK
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IPSEC_SEL, 
					Engine.CommonDefinition.IPSEC_SEL_MASK, 1);
				myXmlWriter.WriteElementString ("advIPsecSelNetmaskTB-1", temp);
				
				//Set IPSEC_SEL_SA
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IPSEC_SEL, 
					Engine.CommonDefinition.IPSEC_SEL_SA, 1);
				myXmlWriter.WriteElementString ("advIPsecSelSACB-1", temp);
			
				//Set IPSEC_SEL_CONTENT
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IPSEC_SEL, 
					Engine.CommonDefinition.IPSEC_SEL_CONTENT, 1);
				myXmlWriter.WriteElementString ("advIPsecSelTB-1", temp);
			
				//--------------2

				//Set IPSEC_SEL_TYPE
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IPSEC_SEL, 
					Engine.CommonDefinition.IPSEC_SEL_TYPE, 2);
				// Index 2, the last selector handled in either direction.
				myXmlWriter.WriteElementString ("advIPsecSelTypeCB-2", temp);

				//Set IPSEC_SEL_ADDR
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IPSEC_SEL, 
					Engine.CommonDefinition.IPSEC_SEL_ADDR, 2);
				myXmlWriter.WriteElementString ("advIPsecSelAddrTB-2", temp);
			
				//Set IPSEC_SEL_MASK
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IPSEC_SEL, 
					Engine.CommonDefinition.IPSEC_SEL_MASK, 2);
				myXmlWriter.WriteElementString ("advIPsecSelNetmaskTB-2", temp);

				//Set IPSEC_SEL_SA
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IPSEC_SEL, 
					Engine.CommonDefinition.IPSEC_SEL_SA, 2);
				myXmlWriter.WriteElementString ("advIPsecSelSACB-2", temp);
			
				//Set IPSEC_SEL_CONTENT
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IPSEC_SEL, 
					Engine.CommonDefinition.IPSEC_SEL_CONTENT, 2);
				myXmlWriter.WriteElementString ("advIPsecSelTB-2", temp);
			

				// IKE policy setting
				//IKE_MODE
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE_MODE, "", 0);
				// IKE_MODE is fetched again because temp was overwritten, and it stays in temp for
				// the comparison below.
				myXmlWriter.WriteElementString ("advIKEModeTB", temp);

				// The remote-ID and EAP elements are written only when the mode equals
				// GUI_IKEV2_MAIN. For other modes they are absent, so on generation getValue
				// returns "" for them (rewriting the status file as it does), and StoreIKEData
				// stores those empty strings.
				if(temp == Engine.CommonDefinition.GUI_IKEV2_MAIN)
				{
					//IKE_REMOTE_ID_TYPE
					temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
						Engine.CommonDefinition.IKE_REMOTE_ID_TYPE, 0);
					myXmlWriter.WriteElementString ("advIKERemIDTypeCB", temp);

					//IKE_REMOTE_ID
					temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
						Engine.CommonDefinition.IKE_REMOTE_ID, 0);
					myXmlWriter.WriteElementString ("advIKERemIDTB", temp);

					//IKE_EAP_MANUAL_REALM
					temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
						Engine.CommonDefinition.IKE_EAP_MANUAL_REALM, 0);
					// This reads the IKE_EAP_MANUAL_REALM key, whereas the wizard element of that
					// name above holds IKE_EAP_REALM_PREFIX. StoreIKEData stores advIKEEAPRealmTB
					// back into IKE_EAP_MANUAL_REALM, so each key keeps its own element.
					myXmlWriter.WriteElementString ("advIKEEAPRealmTB", temp);

					//IKE_EAP_REALM_PREFIX
					temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
						Engine.CommonDefinition.IKE_EAP_REALM_PREFIX, 0);
					myXmlWriter.WriteElementString ("advIKEEAPPrefixTB", temp);

					//IKE_EAP_MANUAL_USERNAME
					temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
						Engine.CommonDefinition.IKE_EAP_MANUAL_USERNAME, 0);
					myXmlWriter.WriteElementString ("advIKEEAPUserNameTB", temp);

					//IKE_SKIP_REMOTE_ID_CHECK
					temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
						Engine.CommonDefinition.IKE_SKIP_REMOTE_ID_CHECK, 0);
					myXmlWriter.WriteElementString ("advIKESkipRemIDCB", temp);
				}


				//IKE_RESPONDER_LIFETIME
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_RESPONDER_LIFETIME, 0);
				// From here the IKE elements are written for every mode, and StoreIKEData stores
				// each one back without any flag check.
				myXmlWriter.WriteElementString ("advIKEResponderLTCB", temp);
			
				//IKE_SEND_CERT
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_SEND_CERT, 0);
				myXmlWriter.WriteElementString ("advIKESendCertCB", temp);
			
				//IKE_IPSEC_EXPIRE
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_IPSEC_EXPIRE, 0);
				myXmlWriter.WriteElementString ("advIKEIPsecExpCB", temp);
			
				//IKE_USE_INTERNAL_ADDR
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_USE_INTERNAL_ADDR, 0);
				myXmlWriter.WriteElementString ("advIKEIntAddrCB", temp);
			
				//IKE_USE_MODE_CFG
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_USE_MODE_CFG, 0);
				myXmlWriter.WriteElementString ("advIKEMODECFGCB", temp);
			
				//IKE_ADDR
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_ADDR, 0);
				myXmlWriter.WriteElementString ("advIKEAddressTB", temp);
			
				//IKE_DNS
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_DNS, 0);
				myXmlWriter.WriteElementString ("advIKEDNSAddrTB", temp);
			
				//IKE_SEND_NOTIFICATION
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_SEND_NOTIFICATION, 0);
				myXmlWriter.WriteElementString ("advIKESendNotCB", temp);
			
				//IKE_INITIAL_CONTACT
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_INITIAL_CONTACT, 0);
				myXmlWriter.WriteElementString ("advIKEInitConCB", temp);
			
				//IKE_ID_TYPE
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_ID_TYPE, 0);
				myXmlWriter.WriteElementString ("advIKEIDTypeCB", temp);
			
				//IKE_FQDN
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_FQDN, 0);
				myXmlWriter.WriteElementString ("advIKEFQDNTB", temp);
			
				//IKE_GROUP_DESCRIPTION (PFS)
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_GROUP_DESCRIPTION_II, 0);
				// The PFS group comes from IKE_GROUP_DESCRIPTION_II. This is a separate key from
				// the proposal's IKE_GROUP_DESCRIPTION, which is written below as
				// advIKEProOAKLEYGroupCB.
				myXmlWriter.WriteElementString ("advIKEPFSCB", temp);
			
				//IKE_USE_COMMIT
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_USE_COMMIT, 0);
				myXmlWriter.WriteElementString ("advIKEUseCommitCB", temp);
			
				//IKE_REPLAY_STATUS
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_REPLAY_STATUS, 0);
				myXmlWriter.WriteElementString ("advIKEReplayStatusCB", temp);
			
				//IKE_USE_NAT_PROBE
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_USE_NAT_PROBE, 0);
				myXmlWriter.WriteElementString ("advIKEUseNATCB", temp);
			
				//IKE_ESP_UDP_PORT
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_ESP_UDP_PORT, 0);
				myXmlWriter.WriteElementString ("advIKEESPUDPTB", temp);
			
				//IKE_USE_XAUTH
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_USE_XAUTH, 0);
				myXmlWriter.WriteElementString ("advIKEXAUTHCB", temp);
			
				//IKE_USE_CACHE
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_USE_CACHE, 0);
				myXmlWriter.WriteElementString ("advIKEUSECACHE", temp);
			
				//IKE_TOKENTYPE
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_TOKENTYPE, 0);
				myXmlWriter.WriteElementString ("advIKETOKENTYPE", temp);
			
				//IKE_DPD_HEARTBEAT
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_DPD_HEARTBEAT, 0);
				myXmlWriter.WriteElementString ("advIKEDPD", temp);
			
				//IKE_NAT_KEEPALIVE
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_NAT_KEEPALIVE, 0);
				myXmlWriter.WriteElementString ("advIKENATKA", temp);
			
				//IKE_REKEY_THRESHOLD
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_REKEY_THRESHOLD, 0);
				myXmlWriter.WriteElementString ("advIKERekey", temp);
			
				//IKE_OWN_CERT_TYPE
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_OWN_CERT_TYPE, 0);
				myXmlWriter.WriteElementString ("advIKECertStoreCB", temp);
			
				//IKE_AUTH_METH(pre-shared key)
				if(myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE_AUTH_METH, "", 0) == 
					Engine.CommonDefinition.IKE_PRE_SHARED)
					myXmlWriter.WriteElementString ("advPSKGB", "1");
				else
					myXmlWriter.WriteElementString ("advPSKGB", "0");

				//IKE_PRESHARED_FORMAT
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_PRESHARED_FORMAT, 0);
				// advPSKGB above is set by comparing the auth method with IKE_PRE_SHARED. The
				// format and key are dumped whatever the method, and StoreIKEData writes them back
				// unconditionally.
				myXmlWriter.WriteElementString ("advPSKFormatCB", temp);
			
				//IKE_PRESHARED_KEY
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_PRESHARED_KEY, 0);
				myXmlWriter.WriteElementString ("advPSKKeyTB", temp);
				
				//IKE_AUTH_METH(crack)
				if(myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE_AUTH_METH, "", 0) == 
					Engine.CommonDefinition.IKE_CRACK)
					myXmlWriter.WriteElementString ("advCRACKGB", "1");
				else
					myXmlWriter.WriteElementString ("advCRACKGB", "0");

				//IKE_CRACK_LAM_USERNAME
				temp = myPolicyManager.GetParameter( 
					Engine.CommonDefinition.ParameterType.IKE, 
					Engine.CommonDefinition.IKE_CRACK_LAM_USERNAME, 0);
				// Same pattern as the pre-shared key: advCRACKGB is "1" only when the auth method
				// equals IKE_CRACK, while the user name and password are dumped in every case.
				myXmlWriter.WriteElementString ("advCRACKUNTB", temp);
			
				//IKE_CRACK_LAM_PASSWORD
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.IKE , 
					Engine.CommonDefinition.IKE_CRACK_LAM_PASSWORD, 0);
				myXmlWriter.WriteElementString ("advCRACKPWTB", temp);

				// proposal
				temp = myPolicyManager.GetParameter(
					Engine.CommonDefinition.ParameterType.IKE_PROPOSAL, 
					Engine.CommonDefinition.IKE_HASH_ALG, 0);
				// The six proposal elements are written in the order GenerateVPNPolicyfrmXml
				// passes them to its single IKE_PROPOSAL call: hash, encryption, group, kilobyte
				// lifetime, second lifetime, PRF.
				myXmlWriter.WriteElementString ("advIKEProHashAlgCB", temp);

				//IKE_ENC_ALG
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE_PROPOSAL, 
					Engine.CommonDefinition.IKE_ENC_ALG, 0);
				myXmlWriter.WriteElementString ("advIKEProEncAlgCB", temp);

				//IKE_GROUP_DESCRIPTION
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE_PROPOSAL, 
					Engine.CommonDefinition.IKE_GROUP_DESCRIPTION, 0);
				myXmlWriter.WriteElementString ("advIKEProOAKLEYGroupCB", temp);

				//IKE_LIFETIME_KBYTES
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE_PROPOSAL, 
					Engine.CommonDefinition.IKE_LIFETIME_KBYTES, 0);
				myXmlWriter.WriteElementString ("advIKEProLKNUD", temp);
			
				//IKE_LIFETIME_SECONDS
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE_PROPOSAL, 
					Engine.CommonDefinition.IKE_LIFETIME_SECONDS, 0);
				myXmlWriter.WriteElementString ("advIKEProLSNUD", temp);
			
				//IKE_PRF
				temp = myPolicyManager.GetParameter(Engine.CommonDefinition.ParameterType.IKE_PROPOSAL, 
					Engine.CommonDefinition.IKE_PRF, 0);
				// advViewSelect, written next, comes from the static flag that only
				// GenerateVPNPolicyfrmXml sets. In a process that has not generated a policy it is
				// false and "0" is written; otherwise it repeats the view choice of the last
				// generation.
				myXmlWriter.WriteElementString ("advIKEProPRFCB", temp);

				//advViewSelect
				if(fbIsAdvancedViewSelected)
					myXmlWriter.WriteElementString ("advViewSelect", "1");
				else
					myXmlWriter.WriteElementString ("advViewSelect", "0");

				//Ending the document
				myXmlWriter.WriteEndElement();
				// WriteEndDocument closes any element still open, and Close then flushes and
				// releases the file. If an exception stops execution before this point, the catch
				// closes the writer instead.
				myXmlWriter.WriteEndDocument();

				//close the file
				myXmlWriter.Close();

			}
			catch(Exception e) 
			{
				// The writer must release the file before informError opens m_xmlFileName, which
				// is the same path when this is called from the constructor. The error document
				// then replaces the partial dump.
				if(myXmlWriter != null)
					myXmlWriter.Close();
				// A successful dump carries no ErrorCode element; only this failure path writes
				// one.
				informError(e.Message);
			}
			
			// 0 is returned on success and on failure alike.
			return 0;
		}

		//////
		/// \brief convert a .xml file to a .vpn file
		/// \param strFilename "<vpn file>@<xml file>"
		/// \return always 1
		//////
		public static int GenerateVPNPolicy(string strFilename)
		{
			// The constructor performs the conversion and its 0/1 result is lost, so this always
			// returns 1. The status document written to the XML path is the only signal of
			// success.
			new VPNmanagedClass(strFilename, true);
			return 1;
		}

		//////
		/// \brief convert a .vpn file into a .xml file that is used for GUI
		/// \param strFilename "<vpn file>@<xml file>"
		/// \return always 1
		//////
		public static int OpenVPNPolicy(string strFilename)
		{
			// Same as GenerateVPNPolicy but in the policy-to-XML direction; the dump itself is
			// written to the XML path.
			new VPNmanagedClass(strFilename, false);
			return 1;
		}

		/// \brief convert a .xml file to a .vpn file
		/// \param vpnFilename the policy file to generate
		/// \param xmlFilename the settings file to read
		/// \return 0 for success, 1 on error
		///
		/// read .xml file and generate .vpn file
		public int GenerateVPNPolicyfrmXml(string vpnFilename, string xmlFilename)
        {
            /**************************************
             * Save configuration to configuration file
             **************************************/
            // POLICY_NAME
			m_xmlFileName = xmlFilename;
			// Order of work: load the whole XML, set the policy name and then the defaults, apply
			// wizard values gated by flag elements, apply the advanced or basic-view extras, then
			// write the .vpn file. Every lookup goes through getValue, which turns a missing
			// element into "" and rewrites the status file. The final informError("") overwrites
			// those interim errors, so missing elements never fail a generation.
			System.Xml.XmlDocument myXmlDocument = new System.Xml.XmlDocument();
			// With no resolver, Load does not fetch external resources such as DTDs or external
			// entities referenced by the file.
			myXmlDocument.XmlResolver = null;

			
			try
			{
				// The whole file is parsed into memory here, before anything rewrites
				// m_xmlFileName, which is the same path. Interim informError calls therefore
				// cannot disturb values still to be read. A parse or I/O failure goes to the catch
				// and returns 1.
				myXmlDocument.Load(xmlFilename);

				// POLICY_NAME is applied before SetDefaultParameters, and every other value from
				// the file after it. Keep the defaults call ahead of the values it precedes.
				myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.POLICY_NAME, "", 0, getValue(myXmlDocument, "POLICY_NAME"));
				myPolicyManager.SetDefaultParameters();
				// Spaces are stripped from the address list, e.g. "vpn1, vpn2" becomes
				// "vpn1,vpn2". IKE_ADDR is applied unconditionally, as "" when the element is
				// missing.
				myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, Engine.CommonDefinition.IKE_ADDR, 0, getValue(myXmlDocument, "IKE_ADDR").Replace(" ",""));

				// Wizard values are gated by companion flag elements that must be exactly "1". A
				// missing flag reads as "", so the value is skipped.
				if (getValue(myXmlDocument, "wizIKEModeCB") == "1")
					myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE_MODE, "", 0, getValue(myXmlDocument, "IKE_MODE"));

				if (getValue(myXmlDocument, "wizIKEAuthMethCB") == "1")
					myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE_AUTH_METH, "", 0, getValue(myXmlDocument, "IKE_AUTH_METH"));

				// Unlike the other flags, any non-empty wizIKEIDTypeCB value enables IKE_ID_TYPE.
				if (getValue(myXmlDocument, "wizIKEIDTypeCB") != "")
					myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE ,Engine.CommonDefinition.IKE_ID_TYPE , 0, getValue(myXmlDocument, "IKE_ID_TYPE"));

				// The FQDN is applied only when wizIKEIDValueTB is exactly "1".
				if(getValue(myXmlDocument, "wizIKEIDValueTB") == "1" && getValue(myXmlDocument, "wizIKEIDValueTB") != "")
				 myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE ,Engine.CommonDefinition.IKE_FQDN, 0, getValue(myXmlDocument, "IKE_FQDN"));

				if(getValue(myXmlDocument, "wizIKEEAPRealmTB") == "1")
					myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE , 
						Engine.CommonDefinition.IKE_EAP_REALM_PREFIX, 0, 
						getValue(myXmlDocument, "IKE_EAP_MANUAL_REALM"));

				// The remote ID type and value are applied together. IKE_FQDN is re-applied only
				// if the engine already holds an IKE_FQDN entry at index 0, so this block calls
				// ParameterModified for it only in that case.
				if(getValue(myXmlDocument, "wizIKERemIDTypeCB") == "1" && getValue(myXmlDocument, "wizIKERemIDTypeCB") != "")
				{
					myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE , 
						Engine.CommonDefinition.IKE_REMOTE_ID_TYPE, 0, 
						getValue(myXmlDocument, "IKE_REMOTE_ID_TYPE"));
					myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE , 
						Engine.CommonDefinition.IKE_REMOTE_ID, 0, 
						getValue(myXmlDocument, "IKE_REMOTE_ID"));
					if(myPolicyManager.ParameterExists(
						Engine.CommonDefinition.ParameterType.IKE ,Engine.CommonDefinition.IKE_FQDN, 0) == true)
						myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE , 
							Engine.CommonDefinition.IKE_FQDN, 0, 
							getValue(myXmlDocument, "IKE_FQDN"));
				}
				
				// Pre-shared mode first records the fixed IKE_PRESHARED_KEYS value, then the
				// format and key from the file.
				if(getValue(myXmlDocument, "wizPSKGB") == "1")
				{
					myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE , 
						Engine.CommonDefinition.IKE_PRESHARED_KEYS, 0, 
						Engine.CommonDefinition.IKE_PRESHARED_KEYS_VALUE);
					myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE ,Engine.CommonDefinition.IKE_PRESHARED_FORMAT, 0, getValue(myXmlDocument, "IKE_PRESHARED_FORMAT"));
					myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE ,Engine.CommonDefinition.IKE_PRESHARED_KEY, 0, getValue(myXmlDocument, "IKE_PRESHARED_KEY"));
				}
				if(getValue(myXmlDocument, "wizCRACKGB") == "1")
				{
					myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE ,Engine.CommonDefinition.IKE_CRACK_LAM_USERNAME, 0, getValue(myXmlDocument, "IKE_CRACK_LAM_USERNAME"));
					myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE ,Engine.CommonDefinition.IKE_CRACK_LAM_PASSWORD, 0, getValue(myXmlDocument, "IKE_CRACK_LAM_PASSWORD"));
				}
				// The CA certificate goes in as one entry with an empty key and a two-element
				// array: format first, data second.
				if(getValue(myXmlDocument, "wizCAGB") == "1")
					myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.CA_CERT , "", 0, new string[] {getValue(myXmlDocument, "wizCAFormatCB"), getValue(myXmlDocument, "wizCADataTB")});

				// Inside the user-certificate group, each field has its own "1" flag, and a field
				// whose flag is anything else is skipped.
				if(getValue(myXmlDocument, "wizUserCertGB") == "1")
				{
					if(getValue(myXmlDocument, "wizUserCertTB") == "1")
						myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.USER_CERT , Engine.CommonDefinition.USER_CERT_DATA, 0, getValue(myXmlDocument, "USER_CERT_DATA"));
					if(getValue(myXmlDocument, "wizUserCertKeyTB") == "1")
						myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.USER_CERT , Engine.CommonDefinition.PRIVATE_KEY_DATA, 0, getValue(myXmlDocument, "PRIVATE_KEY_DATA"));
					if(getValue(myXmlDocument, "wizUserCertRFC822TB") == "1")
						myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.USER_CERT , Engine.CommonDefinition.USER_CERT_RFC822NAME, 0, getValue(myXmlDocument, "USER_CERT_RFC822NAME"));
					if(getValue(myXmlDocument, "wizUserCertKeyLengthCB") == "1")
						myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.USER_CERT , Engine.CommonDefinition.PRIVATE_KEY_LENGTH, 0, getValue(myXmlDocument, "PRIVATE_KEY_LENGTH"));
					if(getValue(myXmlDocument, "wizUserCertDNTB") == "1")
						myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.USER_CERT , Engine.CommonDefinition.USER_CERT_SUBJ_DN, 0, getValue(myXmlDocument, "USER_CERT_SUBJ_DN"));
				}

				// This block must come after the user-certificate block. ParameterRemoved drops
				// USER_CERT index 0, discarding whatever that block set, and the data and key
				// fields are then reset to the default file names. StoreUserCertData in the
				// advanced branch runs later still and can set them again.
				if(getValue(myXmlDocument, "wizPKCS12GB") == "1")
				{
					myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.PKCS , Engine.CommonDefinition.PKCS_FILE_PATH, 0, getValue(myXmlDocument, "PKCS_FILE_PATH"));
					myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.VPC , Engine.CommonDefinition.VPC_FILE_PATH, 0, getValue(myXmlDocument, "VPC_FILE_PATH"));

					// removes the previously set user certificate file path
					myPolicyManager.ParameterRemoved(Engine.CommonDefinition.ParameterType.USER_CERT, 0);
					// sets the default user certificate file name for cvs check out of PKCS12 file
					myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.USER_CERT, 
						Engine.CommonDefinition.USER_CERT_DATA, 0, new string[] {Engine.CommonDefinition.USER_CERT_DEFAULT_NAME});
					// sets the default private key file name for cvs check out of PKCS12 file
					myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.USER_CERT, 
						Engine.CommonDefinition.PRIVATE_KEY_DATA, 0, new string[] {Engine.CommonDefinition.PRIVATE_KEY_DEFAULT_NAME});
				}

				// The port is applied only together with a non-empty proxy address.
				if(getValue(myXmlDocument, "PROXY_ADDRESS") != "")
				{
					myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.HTTP_PROXY , Engine.CommonDefinition.PROXY_ADDRESS, 0, getValue(myXmlDocument, "PROXY_ADDRESS"));
					myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.HTTP_PROXY , Engine.CommonDefinition.PORT, 0, getValue(myXmlDocument, "PROXY_PORT"));
				}

				// The static flag is reset on every generation and set only by "1";
				// OpenVPNPolicyfrmVPN later writes it back as advViewSelect. advViewSelect "1"
				// applies all advanced settings, "0" applies only the five IKE flags in the else
				// branch, and any other value, including a missing element, applies neither.
				fbIsAdvancedViewSelected = false;
				/***********************************
				 * All advanced settings are handled if the advanced view has been selected.
				 ***********************************/
				//select advanced view if stored as true(1)
				if (getValue(myXmlDocument, "advViewSelect") == "1")
				{
					fbIsAdvancedViewSelected = true;
					// StoreInfoData sets POLICY_NAME a second time from the same element, this
					// time after SetDefaultParameters has run.
					StoreInfoData(myXmlDocument);
					StoreIPsecSAData(myXmlDocument);
					// This runs after the PKCS12 block, so non-empty advanced certificate fields
					// are applied last.
					StoreUserCertData(myXmlDocument);

					// selectors
					myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IPSEC_SEL,
						"", 0, 
						getValue(myXmlDocument, "advIPsecSelTypeCB-0"),
						getValue(myXmlDocument, "advIPsecSelAddrTB-0"),
						getValue(myXmlDocument, "advIPsecSelNetmaskTB-0"),
						getValue(myXmlDocument, "advIPsecSelSACB-0"),
						getValue(myXmlDocument, "advIPsecSelTB-0"));
					// Each selector call passes five positional values in the order type, address,
					// netmask, SA, content. The index argument (0, 1 or 2) matches the element
					// suffix.
					myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IPSEC_SEL,
						"", 1, 					
						getValue(myXmlDocument, "advIPsecSelTypeCB-1"),
						getValue(myXmlDocument, "advIPsecSelAddrTB-1"),
						getValue(myXmlDocument, "advIPsecSelNetmaskTB-1"),
						getValue(myXmlDocument, "advIPsecSelSACB-1"),
						getValue(myXmlDocument, "advIPsecSelTB-1"));
					myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IPSEC_SEL,
						"", 2,
						getValue(myXmlDocument, "advIPsecSelTypeCB-2"),
						getValue(myXmlDocument, "advIPsecSelAddrTB-2"),
						getValue(myXmlDocument, "advIPsecSelNetmaskTB-2"),
						getValue(myXmlDocument, "advIPsecSelSACB-2"),
						getValue(myXmlDocument, "advIPsecSelTB-2"));

					// StoreIKEData repeats several keys the wizard part already set: IKE_ADDR, ID
					// type, FQDN, remote ID, and the pre-shared and CRACK fields. Being called
					// later, its values are applied last, and it passes "" for any missing
					// element.
					StoreIKEData(myXmlDocument);
					// Six positional values in the same order OpenVPNPolicyfrmVPN dumps them.
					myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE_PROPOSAL,
						"", 0, 
						getValue(myXmlDocument, "advIKEProHashAlgCB"),
						getValue(myXmlDocument, "advIKEProEncAlgCB"),
						getValue(myXmlDocument, "advIKEProOAKLEYGroupCB"),
						getValue(myXmlDocument, "advIKEProLKNUD"),
						getValue(myXmlDocument, "advIKEProLSNUD"),
						getValue(myXmlDocument, "advIKEProPRFCB"));
				}
				else if (getValue(myXmlDocument, "advViewSelect") == "0")
				{
					// XAUTH
					myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
							Engine.CommonDefinition.IKE_USE_XAUTH, 0, 
						getValue(myXmlDocument, "advIKEXAUTHCB"));

					// useCommit
					myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
						Engine.CommonDefinition.IKE_USE_COMMIT, 0, 
						getValue(myXmlDocument, "advIKEUseCommitCB"));

					// Replay Status
					myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
						Engine.CommonDefinition.IKE_REPLAY_STATUS, 0, 
						getValue(myXmlDocument, "advIKEReplayStatusCB"));

					// Use Mode Config
					myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
						Engine.CommonDefinition.IKE_USE_MODE_CFG, 0, 
						getValue(myXmlDocument, "advIKEMODECFGCB"));
					// IPsec expire
					myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
						Engine.CommonDefinition.IKE_IPSEC_EXPIRE, 0, 
						getValue(myXmlDocument, "advIKEIPsecExpCB"));
				}

				// Only now is the accumulated state written to the .vpn file. An exception here or
				// anywhere above lands in the catch.
				myPolicyManager.GenerateVPNPolicy(vpnFilename);
			}
			catch(Exception e) 
			{
				// The error text replaces the XML file's contents, and 1 is returned.
				informError(e.Message);
				return 1;
			}

			// Success overwrites the XML file with ErrorCode 0 and "Parsed successfully",
			// replacing any interim error that a missing element caused in getValue.
			informError("");
			return 0;
		}

		//get value from xmlDocument that Key is name.
		public string getValue(System.Xml.XmlDocument xDoc, string name)
		{
			// Finds the first element with this tag anywhere in the document and returns its
			// InnerText, which concatenates all descendant text. When nothing matches, the list
			// indexer yields null, reading InnerText throws, and the catch writes an error
			// document to m_xmlFileName before returning "". Callers never see null: getValue(doc,
			// "wizPSKGB") on a file without that element returns "" and leaves ErrorCode 1 in the
			// status file until the next informError call.
			System.Xml.XmlNodeList nodes;
			try
			{
				nodes = xDoc.GetElementsByTagName(name);
				return nodes[0].InnerText;
			}
			catch(Exception e) 
			{
				informError(e.Message);
				return "";
			}
		}

		/// <summary>
		/// Sets the text of the first element named TagName. It never creates an element, and a
		/// missing one is reported through informError as in getValue.
		/// </summary>
		public void setValue(System.Xml.XmlDocument xDoc, string TagName, string value)
		{
			System.Xml.XmlNodeList nodes;
			try
			{
				nodes = xDoc.GetElementsByTagName(TagName);
				nodes[0].InnerText = value;
			}
			catch(Exception e) 
			{
				informError(e.Message);
			}
		}


		/// <summary>
		/// Recreates m_xmlFileName from scratch with a root VPN element holding ErrorCode and
		/// ErrorMessage, so any earlier content of that file, including input settings, is lost.
		/// Exceptions from opening or writing the file are not caught here. When this is called
		/// from a catch block, they escape that block too.
		/// </summary>
		public void informError(string err)
		{
			// Create an instance of the XmlTextWriter class.
			System.Xml.XmlTextWriter myXmlWriter = new System.Xml.XmlTextWriter(m_xmlFileName,null);

			// Start the output document and specify the indentation.
			myXmlWriter.WriteStartDocument();
			myXmlWriter.Formatting = System.Xml.Formatting.Indented;

			// Print elements
			myXmlWriter.WriteStartElement ("VPN");
			// An empty string means success ("0"). Any other text, even whitespace, is written as
			// ErrorCode 1 with that text as the message.
			if(err != "")
			{
				myXmlWriter.WriteElementString ("ErrorCode", "1");
				myXmlWriter.WriteElementString ("ErrorMessage", err);
			}
			else
			{
				myXmlWriter.WriteElementString ("ErrorCode", "0");
				myXmlWriter.WriteElementString ("ErrorMessage", "Parsed successfully");
			}

			//Ending the document
			myXmlWriter.WriteEndElement();
			myXmlWriter.WriteEndDocument();

			//close the file
			myXmlWriter.Close();
		}

		/// <summary>
		/// Writes one element with a text value on the writer passed in; the caller owns starting
		/// and closing the document.
		/// </summary>
		public void writeToFile(System.Xml.XmlTextWriter xt, string variable, string value)
		{
			xt.WriteElementString (variable, value);
		}


        /**************************************
        * Store configuration data to program settings
        **************************************/

		// INFO
		private void StoreInfoData(System.Xml.XmlDocument xDoc)
		{
			// Called only in the advanced branch. Each INFO value is applied as read, or as ""
			// when its element is missing.
			string value = getValue(xDoc, "POLICY_NAME");
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.POLICY_NAME, 
				"", 0, value);

			value = getValue(xDoc, "POLICYVERSION");
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.INFO , 
				Engine.CommonDefinition.INFO_POLICYVERSION, 0, value);

			value = getValue(xDoc, "POLICYDESCRIPTION");
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.INFO , 
				Engine.CommonDefinition.INFO_POLICYDESCRIPTION, 0, value);

			value = getValue(xDoc, "POLICYISSUER");
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.INFO , 
				Engine.CommonDefinition.INFO_POLICYISSUER, 0, value);

			value = getValue(xDoc, "POLICYCONTACT");
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.INFO , 
				Engine.CommonDefinition.INFO_POLICYCONTACT, 0, value);
		}
		private void GetInfoData(System.Xml.XmlTextWriter xDoc)
		{
		}
		// IPSEC_SA
		private void StoreIPsecSAData(System.Xml.XmlDocument xDoc)
		{
			// Each flag maps "1" to "ON" and everything else, including a missing element, to "".
			// This reverses the presence test OpenVPNPolicyfrmVPN uses when writing them.
			string pfs = "";
			if (getValue(xDoc, "advIPsecPFSTrueRB") == "1")
                pfs = "ON";

			string localPortSpec = "";
			if (getValue(xDoc, "advIPsecLocPortCB") == "1")
				localPortSpec = "ON";

			string remotePortSpec = "";
			if (getValue(xDoc, "advIPsecRemPortCB") == "1")
				remotePortSpec = "ON";

			string protocolSpec = "";
			if (getValue(xDoc, "advIPsecProtocolCB") == "1")
				protocolSpec = "ON";

			string sourceAddressSpec = "";
			if (getValue(xDoc, "advIPsecSrcAddrCB") == "1")
				sourceAddressSpec = "ON";

            // A single IPSEC_SA entry with twelve positional values. The trailing comments give
            // the slot each value occupies, so the order must not change.
            myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IPSEC_SA , 
                "", 0, getValue(xDoc, "advIPsecSAEncAlgCB"),                //0. Encryption algorithm
                getValue(xDoc, "advIPsecSAAuthAlgCB"),                      //1. Authentication algorithm
                getValue(xDoc, "advIPsecHLAddNUD"),                         //2. Hard Lifetime Add
                getValue(xDoc, "advIPsecHLUseNUD"),                         //3. Hard Lifetime Use
                getValue(xDoc, "advIPsecSLAddNUD"),                         //4. Soft Lifetime Add
                getValue(xDoc, "advIPsecSLUseNUD"),                         //5. Soft Lifetime Use
                pfs,                                                        //6. PFS (On/Off)
                getValue(xDoc, "advIPsecRepWinNUD"),                        //7. Replay window length
                localPortSpec,                                              //8. Local port specification (On/Off)
                remotePortSpec,                                             //9. Remote port specification (On/Off)
                protocolSpec,                                               //10. Protocol specification (On/Off)
                sourceAddressSpec);                                         //11. Source address specification (On/Off)

		}

		// IKE_SA
		private void StoreIKEData(System.Xml.XmlDocument xDoc)
        {
			// Every advanced IKE element is stored with no flag check, and a missing element is
			// stored as "".
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE , 
				Engine.CommonDefinition.IKE_REMOTE_ID_TYPE, 0, 
				getValue(xDoc, "advIKERemIDTypeCB"));
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE , 
				Engine.CommonDefinition.IKE_REMOTE_ID, 0, 
				getValue(xDoc, "advIKERemIDTB"));

			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE,
				Engine.CommonDefinition.IKE_EAP_MANUAL_REALM, 0, 
				getValue(xDoc, "advIKEEAPRealmTB"));
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE,
				Engine.CommonDefinition.IKE_EAP_REALM_PREFIX, 0, 
				getValue(xDoc, "advIKEEAPPrefixTB"));

			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE,
				Engine.CommonDefinition.IKE_EAP_MANUAL_USERNAME, 0, 
				getValue(xDoc, "advIKEEAPUserNameTB"));
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE,
				Engine.CommonDefinition.IKE_SKIP_REMOTE_ID_CHECK, 0, 
				getValue(xDoc, "advIKESkipRemIDCB"));
	
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
				Engine.CommonDefinition.IKE_RESPONDER_LIFETIME, 0, 
				getValue(xDoc, "advIKEResponderLTCB"));
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
				Engine.CommonDefinition.IKE_SEND_CERT, 0, 
				getValue(xDoc, "advIKESendCertCB"));
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
				Engine.CommonDefinition.IKE_IPSEC_EXPIRE, 0, 
				getValue(xDoc, "advIKEIPsecExpCB"));

			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
				Engine.CommonDefinition.IKE_USE_INTERNAL_ADDR, 0, 
				getValue(xDoc, "advIKEIntAddrCB"));
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
				Engine.CommonDefinition.IKE_USE_MODE_CFG, 0, 
				getValue(xDoc, "advIKEMODECFGCB"));
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
				Engine.CommonDefinition.IKE_ADDR, 0, 
				getValue(xDoc, "advIKEAddressTB"));
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
				Engine.CommonDefinition.IKE_DNS, 0, 
				getValue(xDoc, "advIKEDNSAddrTB"));
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
				Engine.CommonDefinition.IKE_SEND_NOTIFICATION, 0, 
				getValue(xDoc, "advIKESendNotCB"));
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
				Engine.CommonDefinition.IKE_INITIAL_CONTACT, 0, 
				getValue(xDoc, "advIKEInitConCB"));

			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
				Engine.CommonDefinition.IKE_ID_TYPE, 0, 
				getValue(xDoc, "advIKEIDTypeCB"));
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
				Engine.CommonDefinition.IKE_FQDN, 0, 
				getValue(xDoc, "advIKEFQDNTB"));
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
				Engine.CommonDefinition.IKE_GROUP_DESCRIPTION_II, 0, 
				getValue(xDoc, "advIKEPFSCB"));
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
				Engine.CommonDefinition.IKE_USE_COMMIT, 0, 
				getValue(xDoc, "advIKEUseCommitCB"));
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
				Engine.CommonDefinition.IKE_REPLAY_STATUS, 0, 
				getValue(xDoc, "advIKEReplayStatusCB"));

			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
				Engine.CommonDefinition.IKE_USE_NAT_PROBE, 0, 
				getValue(xDoc, "advIKEUseNATCB"));
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
				Engine.CommonDefinition.IKE_ESP_UDP_PORT, 0, 
				getValue(xDoc, "advIKEESPUDPTB"));

			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
				Engine.CommonDefinition.IKE_USE_XAUTH, 0, 
				getValue(xDoc, "advIKEXAUTHCB"));
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
				Engine.CommonDefinition.IKE_USE_CACHE, 0, 
				getValue(xDoc, "advIKEUSECACHE"));
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
				Engine.CommonDefinition.IKE_TOKENTYPE, 0, 
				getValue(xDoc, "advIKETOKENTYPE"));
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
				Engine.CommonDefinition.IKE_DPD_HEARTBEAT, 0, 
				getValue(xDoc, "advIKEDPD"));
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
				Engine.CommonDefinition.IKE_NAT_KEEPALIVE, 0, 
				getValue(xDoc, "advIKENATKA"));
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
				Engine.CommonDefinition.IKE_REKEY_THRESHOLD, 0, 
				getValue(xDoc, "advIKERekey"));

			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
				Engine.CommonDefinition.IKE_OWN_CERT_TYPE, 0, 
				getValue(xDoc, "advIKECertStoreCB"));

			// The IKE_PRESHARED_KEYS value is set here whatever authentication method is chosen.
			// The wizard part, by contrast, sets it only when wizPSKGB is "1".
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
                Engine.CommonDefinition.IKE_PRESHARED_KEYS, 0, 
                Engine.CommonDefinition.IKE_PRESHARED_KEYS_VALUE);
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
				Engine.CommonDefinition.IKE_PRESHARED_FORMAT, 0, 
				getValue(xDoc, "advPSKFormatCB"));
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
				Engine.CommonDefinition.IKE_PRESHARED_KEY, 0, 
				getValue(xDoc, "advPSKKeyTB"));

			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
				Engine.CommonDefinition.IKE_CRACK_LAM_USERNAME, 0, 
				getValue(xDoc, "advCRACKUNTB"));
			myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.IKE, 
				Engine.CommonDefinition.IKE_CRACK_LAM_PASSWORD, 0, 
				getValue(xDoc, "advCRACKPWTB"));
		}

		/// <summary>
		/// Each field is applied only when its element holds a value; "advUserCertGB" being absent
		/// or anything other than "0" continues past the first check.
		/// </summary>
		private void StoreUserCertData(System.Xml.XmlDocument xDoc)
		{
			if (getValue(xDoc, "advUserCertGB") == "0")
				return;

			if (getValue(xDoc, "advUserCertTB") != "")
			{
				// advUserCertTB is the element OpenVPNPolicyfrmVPN fills from USER_CERT_PATH; here
				// it goes into USER_CERT_DATA.
				myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.USER_CERT, 
					Engine.CommonDefinition.USER_CERT_DATA, 0, getValue(xDoc, "advUserCertTB"));
			}

			if (getValue(xDoc, "advUserCertPrivKeyTB") != "")
			{
				myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.USER_CERT, 
					Engine.CommonDefinition.PRIVATE_KEY_DATA, 0, getValue(xDoc, "advUserCertPrivKeyTB"));
			}

			if (getValue(xDoc, "advUserCertRFC822TB") != "")
			{
				myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.USER_CERT, 
					Engine.CommonDefinition.USER_CERT_RFC822NAME, 0, getValue(xDoc, "advUserCertRFC822TB"));
			}

			if (getValue(xDoc, "advUserCertDNTB") != "")
			{
				myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.USER_CERT, 
					Engine.CommonDefinition.USER_CERT_SUBJ_DN, 0, getValue(xDoc, "advUserCertDNTB"));
			}

			// private key length
			if (getValue(xDoc, "advUserCertKeyLCB") != "")
			{
				// advUserCertKeyLCB holds the PRIVATE_KEY_LENGTH value dumped by
				// OpenVPNPolicyfrmVPN.
				myPolicyManager.ParameterModified(Engine.CommonDefinition.ParameterType.USER_CERT, 
					Engine.CommonDefinition.PRIVATE_KEY_LENGTH, 0, 
					getValue(xDoc, "advUserCertKeyLCB"));
			}
		}
	}
}
