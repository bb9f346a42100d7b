/*
 * Translates IPsec SA and selector settings between the labels the GUI shows and the values stored
 * in a VPNPolicy, and edits the policy's SA and selector lists. Reads go through
 * GetIPsecSAParameter and GetIPsecSelectorParameter, which turn stored algorithm codes into
 * display labels. Writes go through HandleIPsecSAAction and HandleIPsecSelectorAction, which turn
 * labels back into codes with ConvertToPolValue and GetMaxEncryptBits. AES is stored as a single
 * algorithm code plus a separate max-bits parameter, so both directions must change together.
 * Selectors refer to SAs by name: removing an SA clears those references, and saving a remote
 * selector writes a remote ID onto the SA it names.
 */
using System;
using System.Collections;
using VPNPolicyTool.Policy;

namespace Engine
{
	class IPsecManager
	{
		public IPsecManager()
		{			
		}

		/// <summary>
		/// Returns the value of one parameter of the SA at ipsecSAIndex, in the form the GUI shows.
		/// The SA name is read from the object itself. Encryption and authentication codes are
		/// mapped to labels. Every other parameter is returned as stored.
		/// </summary>
		internal static string GetIPsecSAParameter(VPNPolicy policy,
												   String paramName,
												   int ipsecSAIndex)
		{		
			// An index at or past the end returns an empty string instead of throwing, so a caller
			// can ask for the slot one past the last SA.
			if (ipsecSAIndex >= policy.IPsecSection.IPsecSAs.Count)
			{
				return "";
			}

			ArrayList ipsecSAs = policy.IPsecSection.IPsecSAs;			
			IPsecSA ipsecSA = (IPsecSA)ipsecSAs[ipsecSAIndex];

			// The name is a property of the SA, not a stored parameter, so it is answered before
			// GetParameter is called.
			if (paramName == CommonDefinition.IPSEC_SA_NAME)
			{
				return ipsecSA.Name;
			}			
			
			string myParamValue = ipsecSA.GetParameter(paramName);

			// Known encryption codes become GUI labels, and any other value passes through
			// unchanged.
			if (paramName == CommonDefinition.IPSEC_ENC_ALG)
			{					
				if (myParamValue == CommonDefinition.IPSEC_3DES)
				{
					myParamValue = CommonDefinition.GUI_IPSEC_3DES;
				}
				else if (myParamValue == CommonDefinition.IPSEC_DES)
				{
					myParamValue = CommonDefinition.GUI_IPSEC_DES;
				}
				else if (myParamValue == CommonDefinition.IPSEC_AES)
				{
					// The stored AES code carries no key size, so the label is chosen from the
					// max-bits parameter. Any value other than the 128 or 192 constants, including
					// an empty one, is shown as AES256.
					string maxEncryptBits = ipsecSA.GetParameter(CommonDefinition.IPSEC_MAX_ENC_BITS);

					if (maxEncryptBits == CommonDefinition.IPSEC_AES128)
					{
						myParamValue = CommonDefinition.GUI_IPSEC_AES128;
					}
					else if (maxEncryptBits == CommonDefinition.IPSEC_AES192)
					{
						myParamValue = CommonDefinition.GUI_IPSEC_AES192;
					}
					else
					{
						myParamValue = CommonDefinition.GUI_IPSEC_AES256;
					}
				}
				else if (myParamValue == CommonDefinition.IPSEC_NULL)
				{
					myParamValue = CommonDefinition.GUI_IPSEC_NULL;
				}
			}
			else if (paramName == CommonDefinition.IPSEC_AUTH_ALG)
			{					
				// The two checks are independent ifs. Any code that matches neither is returned
				// unchanged.
				if (myParamValue == CommonDefinition.IPSEC_MD5)
				{
					myParamValue = CommonDefinition.GUI_IPSEC_MD5;
				}

				if (myParamValue == CommonDefinition.IPSEC_SHA1)
				{
					myParamValue = CommonDefinition.GUI_IPSEC_SHA1;
				}
			}
			return myParamValue;
		}

		//calculate remoteID based on remote address and netmask
		static string CreateRemoteID(string address, string netmask)
		{
			int maskLen = 0;
			string[] masks = netmask.Split(new char[]{'.'});
			foreach (string mask in masks)
			{
				byte myByte = Byte.Parse(mask);
				string myStr = Convert.ToString(myByte,2);
				// Removing the zeros leaves only the 1 bits, so the length of what remains is the
				// bit count for that octet.
				string myTrimmedStr = myStr.Replace("0", "");
				maskLen += myTrimmedStr.Length;
			}

			string myRemoteID = address + "/" + maskLen;

			return myRemoteID;
		}

		internal static string GetIPsecSelectorParameter(VPNPolicy policy,
														 String paramName,
														 int selIndex)
		{			
			// Uses the same out-of-range rule as SAs: an empty string, not an exception.
			if (selIndex >= policy.IPsecSection.IPsecSelectors.Count)
			{
				return "";
			}

			IPsecSelector ipsecSel = (IPsecSelector)policy.IPsecSection.IPsecSelectors[selIndex];						
			return ipsecSel.GetParameter(paramName);			
		}

		/// <summary>
		/// Writes GUI values into the SA at index, reading the array at the CommonDefinition index
		/// constants. Arrays with fewer than 2 entries are ignored. The algorithm fields are always
		/// written, but the lifetime, replay and flag fields are written only when exactly 12
		/// values arrive.
		/// </summary>
		internal static void HandleIPsecSAAction(VPNPolicy policy,
												 int index,
												 string[] values)
		{			
			if ((values == null) || (values.Length < 2))
			{
				return;
			}
			
			IPsecSA ipsecSA;
			// Index equal to the count means "append". When the list is empty, any index creates a
			// new SA, whose name comes from the policy name and is then used to fetch it back.
			if (index == policy.IPsecSection.IPsecSAs.Count || 
				policy.IPsecSection.IPsecSAs.Count == 0)
			{
				string saName = policy.IPsecSection.CreateIPsecSA(policy.PolicyName);
				ipsecSA = policy.IPsecSection.GetIPsecSA(saName);			
			}
			else
			{
				ipsecSA = (IPsecSA)policy.IPsecSection.IPsecSAs[index];
			}


			// Every AES label is stored as the single AES code. The next call stores the key size
			// separately from the same label.
			ipsecSA.SetParameter(CommonDefinition.IPSEC_ENC_ALG, 
								 ConvertToPolValue(ref values[CommonDefinition.IPSEC_ENC_ALG_INDEX]));
			
			// For a non-AES label this stores an empty max-bits value rather than removing the
			// parameter.
			ipsecSA.SetParameter(CommonDefinition.IPSEC_MAX_ENC_BITS, 
								 GetMaxEncryptBits(ref values[CommonDefinition.IPSEC_ENC_ALG_INDEX]));

			ipsecSA.SetParameter(CommonDefinition.IPSEC_AUTH_ALG, 
								 ConvertToPolValue(ref values[CommonDefinition.IPSEC_AUTH_ALG_INDEX]));
			

			// A shorter array is treated as an algorithms-only update, which leaves every other SA
			// parameter as it was.
			if (values.Length != 12)
			{
				return;
			}
			
			ipsecSA.SetParameter(CommonDefinition.IPSEC_HARD_LT_USE,
								 values[CommonDefinition.IPSEC_HARD_LT_USE_INDEX]);

			ipsecSA.SetParameter(CommonDefinition.IPSEC_HARD_LT_ADD,
								 values[CommonDefinition.IPSEC_HARD_LT_ADD_INDEX]);
			
			ipsecSA.SetParameter(CommonDefinition.IPSEC_SOFT_LT_USE,
								 values[CommonDefinition.IPSEC_SOFT_LT_USE_INDEX]);

			ipsecSA.SetParameter(CommonDefinition.IPSEC_SOFT_LT_ADD,
								 values[CommonDefinition.IPSEC_SOFT_LT_ADD_INDEX]);			
			
			ipsecSA.SetParameter(CommonDefinition.IPSEC_REPLAY_WIN_LEN,
								 values[CommonDefinition.IPSEC_REPLAY_WIN_LEN_INDEX]);

			// These five settings are presence flags. "ON" stores the parameter with an empty
			// value, and any other value removes it.
			AddOrRemoveParameter(ref ipsecSA,
								 ref CommonDefinition.IPSEC_PFS,
								 ref values[CommonDefinition.IPSEC_PFS_INDEX]);

			AddOrRemoveParameter(ref ipsecSA,
								 ref CommonDefinition.IPSEC_LOCAL_PORT_SPEC,
                                 ref values[CommonDefinition.IPSEC_LOCAL_PORT_SPEC_INDEX]);

			AddOrRemoveParameter(ref ipsecSA,
								 ref CommonDefinition.IPSEC_REMOTE_PORT_SPEC,
                                 ref values[CommonDefinition.IPSEC_REMOTE_PORT_SPEC_INDEX]);
			
			AddOrRemoveParameter(ref ipsecSA,
								 ref CommonDefinition.IPSEC_PROTOCOL_SPEC,
                                 ref values[CommonDefinition.IPSEC_PROTOCOL_SPEC_INDEX]);

			AddOrRemoveParameter(ref ipsecSA, 
                                 ref CommonDefinition.IPSEC_SRC_SPEC, 
                                 ref values[CommonDefinition.IPSEC_SOURCE_ADDRESS_SPEC_INDEX]);
		}
		
		//create initial default selector types
		static void CreateDefaultSelectors(VPNPolicy policy, string saName)
		{
			// The default set is one remote selector, plus inbound and outbound selectors that
			// have only a type. The remote selector has the zero address and mask, the gateway
			// read from the IKE section at this moment, and a link to saName.
			string sgwAddress = policy.IKESection.GetIKEParameter(CommonDefinition.IKE_ADDR);

			IPsecSelector remSel = new IPsecSelector(CommonDefinition.IPSEC_SEL_REM);
			remSel.SetParameter(CommonDefinition.IPSEC_SEL_ADDR, CommonDefinition.IPSEC_SEL_ZERO_ADDR);
			remSel.SetParameter(CommonDefinition.IPSEC_SEL_MASK, CommonDefinition.IPSEC_SEL_ZERO_ADDR);
			remSel.SetParameter(CommonDefinition.IPSEC_SEL_GW, sgwAddress);
			remSel.SetParameter(CommonDefinition.IPSEC_SEL_SA, saName);
			policy.IPsecSection.IPsecSelectors.Add(remSel);			

			policy.IPsecSection.IPsecSelectors.Add(new IPsecSelector(CommonDefinition.IPSEC_SEL_INB));
			policy.IPsecSection.IPsecSelectors.Add(new IPsecSelector(CommonDefinition.IPSEC_SEL_OUTB));
		}

		/// <summary>
		/// The inverse of the AES branch in GetIPsecSAParameter: it maps an AES label to its
		/// bit-size code. Any non-AES label gives "".
		/// </summary>
		static string GetMaxEncryptBits(ref string encAlg)
		{
			if (encAlg == CommonDefinition.GUI_IPSEC_AES128)
			{
				return CommonDefinition.IPSEC_AES128;
			}
			else if (encAlg == CommonDefinition.GUI_IPSEC_AES192)
			{
				return CommonDefinition.IPSEC_AES192;
			}
			else if (encAlg == CommonDefinition.GUI_IPSEC_AES256)
			{
				return CommonDefinition.IPSEC_AES256;
			}			
			return "";
		}

		/// <summary>
		/// One table serves both encryption and authentication labels. Any label it does not know
		/// yields an empty string, which is what gets stored.
		/// </summary>
		static string ConvertToPolValue(ref string paramValue)
		{
			if (paramValue == CommonDefinition.GUI_IPSEC_DES)
			{
				return CommonDefinition.IPSEC_DES;
			}
			else if (paramValue == CommonDefinition.GUI_IPSEC_3DES)
			{
				return CommonDefinition.IPSEC_3DES;
			}
			else if (paramValue == CommonDefinition.GUI_IPSEC_AES128 ||
				paramValue == CommonDefinition.GUI_IPSEC_AES192 ||
				paramValue == CommonDefinition.GUI_IPSEC_AES256)
			{
				return CommonDefinition.IPSEC_AES;
			}
			else if (paramValue == CommonDefinition.GUI_IPSEC_NULL)
			{
				return CommonDefinition.IPSEC_NULL;
			}
			else if (paramValue == CommonDefinition.GUI_IPSEC_MD5)
			{
				return CommonDefinition.IPSEC_MD5;
			}
			else if (paramValue == CommonDefinition.GUI_IPSEC_SHA1)
			{
				return CommonDefinition.IPSEC_SHA1;
			}
			return "";
		}

		private static void AddOrRemoveParameter(ref IPsecSA ipsecSA,
			ref string paramName,
			ref string paramValue)
		{			
			// The comparison is an exact, case-sensitive match on "ON".
			if (paramValue == "ON")
			{
				ipsecSA.SetParameter(paramName, "");
			}
			else
			{
				ipsecSA.RemoveParameter(paramName);
			}
		}

		/// <summary>
		/// The array order is the order the GUI list shows. AES256 comes first.
		/// </summary>
		internal static String[] GetEncAlgorithms()
		{
			String[] encAlgs = new string[6];
			encAlgs[0] = CommonDefinition.GUI_IPSEC_AES256;
			encAlgs[1] = CommonDefinition.GUI_IPSEC_AES192;
			encAlgs[2] = CommonDefinition.GUI_IPSEC_AES128;
			encAlgs[3] = CommonDefinition.GUI_IPSEC_3DES;
			encAlgs[4] = CommonDefinition.GUI_IPSEC_DES;	
			encAlgs[5] = CommonDefinition.GUI_IPSEC_NULL;
			return encAlgs;
		}

		internal static String[] GetAuthAlgorithms()
		{			
			String[] authAlgs = new string[2];
			authAlgs[0] = CommonDefinition.GUI_IPSEC_SHA1;	
			authAlgs[1] = CommonDefinition.GUI_IPSEC_MD5;	
			return authAlgs;
		}

		internal static void HandleIPsecSelectorAction(VPNPolicy policy,
												 int index,
												 string[] values)
		{			
			// A null array is ignored. An index at or past the end appends a default remote
			// selector and discards values. Otherwise exactly 5 values are expected, in this
			// order: type, address, mask, SA name, content.
			if (values == null)
			{
				return;
			}
			
			if (index >= policy.IPsecSection.IPsecSelectors.Count)
			{	
				CreateNewIPsecSelector(policy);								
				return;
			}
			
			// Any other length leaves an existing selector untouched.
			if (values.Length == 5)
			{
				IPsecSelector ipsecSel = (IPsecSelector)policy.IPsecSection.IPsecSelectors[index];								
				
				ipsecSel.SetParameter(CommonDefinition.IPSEC_SEL_TYPE, values[0]);

				ipsecSel.SetParameter(CommonDefinition.IPSEC_SEL_ADDR, values[1]);

				ipsecSel.SetParameter(CommonDefinition.IPSEC_SEL_MASK, values[2]);

				// An empty SA name keeps the selector's current SA link instead of clearing it.
				if (values[3] != "")
				{
					ipsecSel.SetParameter(CommonDefinition.IPSEC_SEL_SA, values[3]);
				}

				// The gateway is never taken from values. It is refreshed from the IKE address on
				// every edit.
				ipsecSel.SetParameter(CommonDefinition.IPSEC_SEL_GW, 
										policy.IKESection.GetIKEParameter(CommonDefinition.IKE_ADDR));

				ipsecSel.SetParameter(CommonDefinition.IPSEC_SEL_CONTENT, values[4]);				

				//set remoteID
				if (values[0] == CommonDefinition.IPSEC_SEL_REM)
				{
					// The loop does not stop at the first match, so every SA with that name gets
					// the same remote ID.
					foreach (IPsecSA remoteSa in policy.IPsecSection.IPsecSAs)
					{
						if (remoteSa.Name == values[3])
						{
							remoteSa.SetParameter(CommonDefinition.IPSEC_REMOTE_ID, 
								CreateRemoteID(values[1], values[2]));
						}
					}

				}
			}

		}

		//creates new default IPsec selector
		static void CreateNewIPsecSelector(VPNPolicy policy)
		{			
			// Holds the same values as the remote selector in CreateDefaultSelectors, but has no
			// SA link.
			IPsecSelector newSel = new IPsecSelector(CommonDefinition.IPSEC_SEL_REM);

			newSel.SetParameter(CommonDefinition.IPSEC_SEL_ADDR, CommonDefinition.IPSEC_SEL_ZERO_ADDR);

			newSel.SetParameter(CommonDefinition.IPSEC_SEL_MASK, CommonDefinition.IPSEC_SEL_ZERO_ADDR);

			newSel.SetParameter(CommonDefinition.IPSEC_SEL_GW, 
				policy.IKESection.GetIKEParameter(CommonDefinition.IKE_ADDR));

			policy.IPsecSection.IPsecSelectors.Add(newSel);							
		}

		internal static String[] GetIPsecSelectorTypes()
		{
			String[] selTypes = new string[9];
			selTypes[0] = CommonDefinition.IPSEC_SEL_INB;
			selTypes[1] = CommonDefinition.IPSEC_SEL_OUTB;
			selTypes[2] = CommonDefinition.IPSEC_SEL_LOC;
			selTypes[3] = CommonDefinition.IPSEC_SEL_REM;
			selTypes[4] = CommonDefinition.IPSEC_SEL_PRO_6;
			selTypes[5] = CommonDefinition.IPSEC_SEL_PRO_17;		
			selTypes[6] = CommonDefinition.IPSEC_SEL_REM_PORT_80;		
			selTypes[7] = CommonDefinition.IPSEC_SEL_LOC_PORT_80;
			selTypes[8] = CommonDefinition.IPSEC_SEL_MAN;
			return selTypes;
		}

		internal static string[] GetIPsecSANames(VPNPolicy policy)
		{
			// The result has one more element than there are SAs. For two SAs it is [name0, name1,
			// ""].
			int saCount = policy.IPsecSection.IPsecSAs.Count;
			String[] saNames = new string[saCount+1];
			for (int i = 0; i < saCount; i++)
			{
				saNames[i] = ((IPsecSA)policy.IPsecSection.IPsecSAs[i]).Name;
			}
			saNames[saCount] = "";//empty array element added needed for UltraCombo list
			return saNames;
		}

		//set selectors SGW address with IKE SGW address
		internal static void SetSelectorSGWAddress(VPNPolicy policy)
		{
			// Each selector stores its own copy of the IKE gateway address. This rewrites that
			// copy on every selector.
			string sgwAddress = policy.IKESection.GetIKEParameter(CommonDefinition.IKE_ADDR);
			foreach (IPsecSelector ipsecSel in policy.IPsecSection.IPsecSelectors)
			{
				ipsecSel.SetParameter(CommonDefinition.IPSEC_SEL_GW, sgwAddress);
			}			
		}

		internal static void RemoveIPsecSA(VPNPolicy policy, int index)
		{
			if (index >= policy.IPsecSection.IPsecSAs.Count)
			{
				return;
			}

			// The name is read before removal because selectors are matched against it.
			IPsecSA ipsecSA = (IPsecSA)policy.IPsecSection.IPsecSAs[index];

			//clear the SA reference of all selectors that use that SA
			foreach(IPsecSelector selector in policy.IPsecSection.IPsecSelectors)
			{
				if (selector.GetParameter(CommonDefinition.IPSEC_SEL_SA) == ipsecSA.Name)
				{
					selector.SetParameter(CommonDefinition.IPSEC_SEL_SA, "");
				}
			}			

			// The SA is removed only after the selector references to it have been cleared.
			policy.IPsecSection.IPsecSAs.RemoveAt(index);
		}

		internal static void RemoveIPsecSelector(VPNPolicy policy, int index)
		{
			// Indexes at or past the end are ignored.
			if (index >= policy.IPsecSection.IPsecSelectors.Count)
			{
				return;
			}
			policy.IPsecSection.IPsecSelectors.RemoveAt(index);
		}

		//set default ipsec parameters
		internal static void SetDefaultParameters(VPNPolicy policy)
		{			
			//create IPsec SA
			string saName = policy.IPsecSection.CreateIPsecSA(policy.PolicyName);
			
			//create IPsec selectors
			CreateDefaultSelectors(policy, saName);
		}

		/// <summary>
		/// Swaps the SA with the one before it. For [A,B,C] with selectedNode 2 the result is
		/// [A,C,B]. There is no bounds check, so selectedNode must be between 1 and Count-1.
		/// </summary>
		internal static void MoveSAUp(ref VPNPolicy policy, int selectedNode)
		{
			IPsecSA mySA = (IPsecSA)policy.IPsecSection.IPsecSAs[selectedNode];
			policy.IPsecSection.IPsecSAs.RemoveAt(selectedNode);
			policy.IPsecSection.IPsecSAs.Insert(selectedNode-1, mySA);			
		}

		//clear all remote selectors wilth any to any addresses
		internal static void ClearRemoteSelectors(ref VPNPolicy policy)
		{
			// Only the address and mask are reset. The gateway, SA link and any remote ID already
			// written to an SA stay unchanged.
			foreach(IPsecSelector selector in policy.IPsecSection.IPsecSelectors)
			{
				if (selector.GetParameter(CommonDefinition.IPSEC_SEL_TYPE) == CommonDefinition.IPSEC_SEL_REM)
				{					
					selector.SetParameter(CommonDefinition.IPSEC_SEL_ADDR, CommonDefinition.IPSEC_SEL_ZERO_ADDR);
					selector.SetParameter(CommonDefinition.IPSEC_SEL_MASK, CommonDefinition.IPSEC_SEL_ZERO_ADDR);
				}
			}
		}
	}
}
