/*
 * Checks the rules that IKEManager applies when a value is set: mapping between user-facing labels
 * and stored policy values, limits on values, and parameters that are added or dropped when the
 * IKE version, mode or authentication method changes. Set goes through IKEManager so every rule
 * runs, while Stored reads the raw value kept in IKESection. This lets each test compare the
 * stored form with the label that IKEManager gives back. Each test starts from the fresh VPNPolicy
 * held in myPolicy.
 */
using Engine;
using VPNPolicyTool.Policy;
using Xunit;

namespace VPNmanaged.Tests
{
	/// <summary>
	/// The IKE rules of IKEManager and IKESection.
	/// </summary>
	public class IKERulesTests
	{
		private readonly VPNPolicy myPolicy = new VPNPolicy();

		/// <summary>
		/// Reads the raw stored value without the IKEManager mapping, and gives null when the
		/// parameter is absent.
		/// </summary>
		private string Stored(string name)
		{
			return myPolicy.IKESection.GetIKEParameter(name);
		}

		private void Set(string name, string value)
		{
			IKEManager.SetIKEParameterWithValue(myPolicy, name, value);
		}

		[Fact]
		public void IDTypesMapBothWaysAndEmptyValueRemoves()
		{
			// The FQDN and remote ID type labels are stored as the policy's own ID values and are
			// read back as the labels.
			Set(CommonDefinition.IKE_ID_TYPE, CommonDefinition.GUI_IKE_FQDN);
			Set(CommonDefinition.IKE_REMOTE_ID_TYPE, CommonDefinition.GUI_IKE_NOKIA_CRACK);

			Assert.Equal(CommonDefinition.IKE_ID_FQDN, Stored(CommonDefinition.IKE_ID_TYPE));
			Assert.Equal(CommonDefinition.IKE_ID_NOKIA_CRACK, Stored(CommonDefinition.IKE_REMOTE_ID_TYPE));
			Assert.Equal(CommonDefinition.GUI_IKE_FQDN, IKEManager.GetParameter(myPolicy, CommonDefinition.IKE_ID_TYPE));
			Assert.Equal(CommonDefinition.GUI_IKE_NOKIA_CRACK, IKEManager.GetParameter(myPolicy, CommonDefinition.IKE_REMOTE_ID_TYPE));

			// An empty value removes the parameter instead of storing an empty string, so both the
			// raw read and the mapped read give null.
			Set(CommonDefinition.IKE_ID_TYPE, "");
			Assert.Null(Stored(CommonDefinition.IKE_ID_TYPE));
			Assert.Null(IKEManager.GetParameter(myPolicy, CommonDefinition.IKE_ID_TYPE));
		}

		[Fact]
		public void RekeyingThresholdBelowSeventyIsRaisedButZeroKept()
		{
			// 50 is raised to 70, while 0 and 85 are stored as given.
			Set(CommonDefinition.IKE_REKEY_THRESHOLD, "50");
			Assert.Equal("70", Stored(CommonDefinition.IKE_REKEY_THRESHOLD));
			Set(CommonDefinition.IKE_REKEY_THRESHOLD, "0");
			Assert.Equal("0", Stored(CommonDefinition.IKE_REKEY_THRESHOLD));
			Set(CommonDefinition.IKE_REKEY_THRESHOLD, "85");
			Assert.Equal("85", Stored(CommonDefinition.IKE_REKEY_THRESHOLD));
		}

		[Fact]
		public void InternalAddressRulesFollowTheVersion()
		{
			// Under IKEv1, the internal address flag and the mode config flag exclude each other:
			// setting one to true turns the other to false.
			IKEManager.IKEModeChanged(myPolicy, CommonDefinition.GUI_IKEV1_MAIN);
			Set(CommonDefinition.IKE_USE_INTERNAL_ADDR, CommonDefinition.IKE_TRUE);
			Set(CommonDefinition.IKE_USE_MODE_CFG, CommonDefinition.IKE_TRUE);
			Assert.Equal(CommonDefinition.IKE_FALSE, Stored(CommonDefinition.IKE_USE_INTERNAL_ADDR));
			Set(CommonDefinition.IKE_USE_INTERNAL_ADDR, CommonDefinition.IKE_TRUE);
			Assert.Equal(CommonDefinition.IKE_FALSE, Stored(CommonDefinition.IKE_USE_MODE_CFG));

			myPolicy.PolicyName = "v2";
			IPsecManager.SetDefaultParameters(myPolicy);
			IPsecManager.HandleIPsecSelectorAction(myPolicy, 0, new string[] { "remote", "10.0.0.0", "255.0.0.0", "", "" });
			IKEManager.IKEModeChanged(myPolicy, CommonDefinition.GUI_IKEV2_MAIN);
			// Under IKEv2, turning mode config on also turns the internal address on but leaves
			// the selector unchanged.
			Set(CommonDefinition.IKE_USE_MODE_CFG, CommonDefinition.IKE_TRUE);
			Assert.Equal(CommonDefinition.IKE_TRUE, Stored(CommonDefinition.IKE_USE_INTERNAL_ADDR));
			Assert.Equal("10.0.0.0", IPsecManager.GetIPsecSelectorParameter(myPolicy, CommonDefinition.IPSEC_SEL_ADDR, 0));

			Set(CommonDefinition.IKE_USE_INTERNAL_ADDR, CommonDefinition.IKE_TRUE);
			Assert.Equal("0.0.0.0", IPsecManager.GetIPsecSelectorParameter(myPolicy, CommonDefinition.IPSEC_SEL_ADDR, 0));
			Assert.Equal("0.0.0.0", IPsecManager.GetIPsecSelectorParameter(myPolicy, CommonDefinition.IPSEC_SEL_MASK, 0));
		}

		[Fact]
		public void ModeChangeDropsTheOtherVersionsParameters()
		{
			// The three values are set before any mode change, so the test can see which of them
			// each version keeps.
			Set(CommonDefinition.IKE_USE_XAUTH, CommonDefinition.IKE_TRUE);
			Set(CommonDefinition.IKE_EAP_REALM_PREFIX, "corp");
			Set(CommonDefinition.IKE_REMOTE_ID, "gw");

			// Switching to IKEv2 drops XAUTH, keeps the EAP realm prefix and stores the IKEv2
			// version, and GetIKEMode reads the mode back as its label.
			IKEManager.IKEModeChanged(myPolicy, CommonDefinition.GUI_IKEV2_MAIN);
			Assert.Null(Stored(CommonDefinition.IKE_USE_XAUTH));
			Assert.Equal("corp", Stored(CommonDefinition.IKE_EAP_REALM_PREFIX));
			Assert.Equal(CommonDefinition.IKE_IKEV2, Stored(CommonDefinition.IKE_VERSION));
			Assert.Equal(CommonDefinition.GUI_IKEV2_MAIN, IKEManager.GetIKEMode(myPolicy));

			Set(CommonDefinition.IKE_USE_XAUTH, CommonDefinition.IKE_TRUE);
			// Switching back to IKEv1 aggressive mode keeps XAUTH, drops the EAP realm prefix and
			// the remote ID, and stores aggressive mode.
			IKEManager.IKEModeChanged(myPolicy, CommonDefinition.GUI_IKEV1_AGGR);
			Assert.Equal(CommonDefinition.IKE_TRUE, Stored(CommonDefinition.IKE_USE_XAUTH));
			Assert.Null(Stored(CommonDefinition.IKE_EAP_REALM_PREFIX));
			Assert.Null(Stored(CommonDefinition.IKE_REMOTE_ID));
			Assert.Equal(CommonDefinition.IKE_AGGR_MODE, Stored(CommonDefinition.IKE_MODE));
			Assert.Equal(CommonDefinition.GUI_IKEV1_AGGR, IKEManager.GetIKEMode(myPolicy));
		}

		[Fact]
		public void AuthMethodKeepsItsOwnParametersAndDropsTheOthers()
		{
			// A pre-shared key, a CRACK user name, one CA and one user certificate are in place
			// before the method changes.
			Set(CommonDefinition.IKE_PRESHARED_KEY, "k");
			Set(CommonDefinition.IKE_CRACK_LAM_USERNAME, "u");
			myPolicy.CACerts.Add(new CACertInfo(CommonDefinition.CA_FORMAT_NAME, "CN=x"));
			myPolicy.UserCerts.Add(new UserCertInfo());

			// RSA signatures drop the key and the CRACK user name, select the user's own
			// certificate type, and keep the user certificate.
			IKEManager.AuthMethodChanged(myPolicy, 0, CommonDefinition.IKE_RSA_SIGNATURES);
			Assert.Null(Stored(CommonDefinition.IKE_PRESHARED_KEY));
			Assert.Null(Stored(CommonDefinition.IKE_CRACK_LAM_USERNAME));
			Assert.Equal(CommonDefinition.IKE_OWN_CERT_USER, Stored(CommonDefinition.IKE_OWN_CERT_TYPE));
			Assert.Equal(CommonDefinition.IKE_RSA_SIGNATURES, IKEManager.GetIKEAuthMethod(myPolicy));
			Assert.Single(myPolicy.UserCerts);

			// CRACK drops the own certificate type, sets the password login type, removes the user
			// certificates and keeps the CA.
			IKEManager.AuthMethodChanged(myPolicy, 0, CommonDefinition.IKE_CRACK);
			Assert.Null(Stored(CommonDefinition.IKE_OWN_CERT_TYPE));
			Assert.Equal(CommonDefinition.IKE_CRACK_PW, Stored(CommonDefinition.IKE_CRACK_LAM_TYPE));
			Assert.Empty(myPolicy.UserCerts);
			Assert.Single(myPolicy.CACerts);

			Set(CommonDefinition.IKE_PRESHARED_KEY, "k");
			// Switching back to pre-shared key keeps the key that was just set again, drops the
			// CRACK login type and removes the CAs; four methods are then offered.
			IKEManager.AuthMethodChanged(myPolicy, 0, CommonDefinition.IKE_PRE_SHARED);
			Assert.Equal("k", Stored(CommonDefinition.IKE_PRESHARED_KEY));
			Assert.Null(Stored(CommonDefinition.IKE_CRACK_LAM_TYPE));
			Assert.Empty(myPolicy.CACerts);
			Assert.Equal(4, IKEManager.GetAuthMethods(myPolicy).Length);
		}

		[Fact]
		public void EAPMethodsBecomeTheProtocolAndNarrowTheChoices()
		{
			// With no version stored, six methods are offered.
			myPolicy.IKESection.RemoveIKEParameter(CommonDefinition.IKE_VERSION);
			Assert.Equal(6, IKEManager.GetAuthMethods(myPolicy).Length);
			IKEManager.IKEModeChanged(myPolicy, CommonDefinition.GUI_IKEV2_MAIN);
			IKEManager.AuthMethodChanged(myPolicy, 0, CommonDefinition.IKE_PRE_SHARED);
			// With IKEv2 and a pre-shared key, three modes are offered.
			Assert.Equal(3, IKEManager.GetIKEModes(myPolicy).Length);

			// An EAP label is stored as the EAP protocol rather than as a proposal auth method:
			// proposal 0 then has no auth method, the label is read back from the protocol, and
			// only IKEv2 main mode is offered.
			IKEManager.AuthMethodChanged(myPolicy, 0, CommonDefinition.GUI_EAP_SIM);
			Assert.Equal(CommonDefinition.IKE_EAP_SIM, Stored(CommonDefinition.IKE_EAP_PROTOCOL));
			Assert.Null(((IKEProposal)myPolicy.IKESection.IKEProposals[0]).GetParameter(CommonDefinition.IKE_AUTH_METHOD));
			Assert.Equal(CommonDefinition.GUI_EAP_SIM, IKEManager.GetIKEAuthMethod(myPolicy));
			Assert.Equal(new string[] { CommonDefinition.GUI_IKEV2_MAIN }, IKEManager.GetIKEModes(myPolicy));
			Assert.Contains(CommonDefinition.GUI_EAP_AKA, IKEManager.GetAuthMethods(myPolicy));

			IKEManager.AuthMethodChanged(myPolicy, 0, CommonDefinition.GUI_EAP_AKA);
			Assert.Equal(CommonDefinition.IKE_EAP_AKA, Stored(CommonDefinition.IKE_EAP_PROTOCOL));
			Assert.Equal(CommonDefinition.GUI_EAP_AKA, IKEManager.GetIKEAuthMethod(myPolicy));

			// A signature method removes the EAP protocol again.
			IKEManager.AuthMethodChanged(myPolicy, 0, CommonDefinition.IKE_DSS_SIGNATURES);
			Assert.Null(Stored(CommonDefinition.IKE_EAP_PROTOCOL));
			Assert.Equal(CommonDefinition.IKE_DSS_SIGNATURES, IKEManager.GetIKEAuthMethod(myPolicy));
		}

		[Fact]
		public void ProposalPRFLabelMapsToPolicyValue()
		{
			// Arguments go in as hash, encryption, group, two numbers (the second ends up in
			// LIFETIME_SECONDS) and the PRF label.
			IKEManager.HandleIKEProposalAction(myPolicy, 0, CommonDefinition.IKE_MD5, CommonDefinition.IKE_DES3,
				CommonDefinition.IKE_MODP_768, "10", "600", CommonDefinition.IKE_PRF_NONE);
			IKEProposal proposal = (IKEProposal)myPolicy.IKESection.IKEProposals[0];

			// The no-PRF label is stored as the plain none value and is mapped back to the label
			// when read.
			Assert.Equal(CommonDefinition.IKE_NONE, proposal.GetParameter(CommonDefinition.IKE_PRF));
			Assert.Equal(CommonDefinition.IKE_PRF_NONE, IKEManager.GetIKEProposalParameter(myPolicy, CommonDefinition.IKE_PRF, 0));
			Assert.Equal(CommonDefinition.IKE_DES3, proposal.GetParameter(CommonDefinition.IKE_ENC_ALG));
			Assert.Equal("600", proposal.GetParameter(CommonDefinition.IKE_LIFETIME_SECONDS));

			// A PRF value other than that label, such as 3DES CBC MAC, is stored unchanged.
			IKEManager.HandleIKEProposalAction(myPolicy, 0, CommonDefinition.IKE_SHA1, CommonDefinition.IKE_AES256,
				CommonDefinition.IKE_MODP_2048, "0", "60", CommonDefinition.IKE_DES3_CBC_MAC);
			Assert.Equal(CommonDefinition.IKE_DES3_CBC_MAC, proposal.GetParameter(CommonDefinition.IKE_PRF));
		}
	}
}
