/*
 * Checks the IPsec rules of IPsecManager on a policy that the constructor fills with defaults.
 * This covers how algorithm labels map to stored SA values, which entries of the SA value array
 * change which parameters, and how selectors set the remote identity of the SA they name. It also
 * covers how removing or moving SAs and IKE proposals updates the rest. SA reads a value through
 * IPsecManager, which maps it back to a label, while Stored reads the raw parameter of SA 0.
 */
using Engine;
using VPNPolicyTool.Policy;
using Xunit;

namespace VPNmanaged.Tests
{
	/// <summary>
	/// The IPsec rules of IPsecManager.
	/// </summary>
	public class IPsecRulesTests
	{
		private readonly VPNPolicy myPolicy = new VPNPolicy();

		public IPsecRulesTests()
		{
			// Sets the name before the defaults; the default SA name starts with the policy name,
			// as the Office_ names in JobTests show.
			myPolicy.PolicyName = "Rules";
			IPsecManager.SetDefaultParameters(myPolicy);
		}

		/// <summary>
		/// Gives the value mapped to its label, or an empty string when no SA exists at the index,
		/// as the check on index 1 shows.
		/// </summary>
		private string SA(string name, int index = 0)
		{
			return IPsecManager.GetIPsecSAParameter(myPolicy, name, index);
		}

		private string Stored(string name)
		{
			return ((IPsecSA)myPolicy.IPsecSection.IPsecSAs[0]).GetParameter(name);
		}

		[Fact]
		public void EncryptionNamesMapToPolicyValuesAndBack()
		{
			// AES192 is stored as the AES algorithm plus a maximum of 192 key bits.
			IPsecManager.HandleIPsecSAAction(myPolicy, 0, new string[] { CommonDefinition.GUI_IPSEC_AES192, CommonDefinition.GUI_IPSEC_MD5 });
			Assert.Equal(CommonDefinition.IPSEC_AES, Stored(CommonDefinition.IPSEC_ENC_ALG));
			Assert.Equal(CommonDefinition.IPSEC_AES192, Stored(CommonDefinition.IPSEC_MAX_ENC_BITS));
			Assert.Equal(CommonDefinition.IPSEC_MD5, Stored(CommonDefinition.IPSEC_AUTH_ALG));
			Assert.Equal(CommonDefinition.GUI_IPSEC_AES192, SA(CommonDefinition.IPSEC_ENC_ALG));
			Assert.Equal(CommonDefinition.GUI_IPSEC_MD5, SA(CommonDefinition.IPSEC_AUTH_ALG));

			IPsecManager.HandleIPsecSAAction(myPolicy, 0, new string[] { CommonDefinition.GUI_IPSEC_AES128, CommonDefinition.GUI_IPSEC_SHA1 });
			Assert.Equal(CommonDefinition.GUI_IPSEC_AES128, SA(CommonDefinition.IPSEC_ENC_ALG));
			Assert.Equal(CommonDefinition.GUI_IPSEC_SHA1, SA(CommonDefinition.IPSEC_AUTH_ALG));

			// The NULL cipher sets the maximum key bits to an empty string, and an unknown
			// authentication label is stored as an empty string.
			IPsecManager.HandleIPsecSAAction(myPolicy, 0, new string[] { CommonDefinition.GUI_IPSEC_NULL, "unknown" });
			Assert.Equal(CommonDefinition.IPSEC_NULL, Stored(CommonDefinition.IPSEC_ENC_ALG));
			Assert.Equal("", Stored(CommonDefinition.IPSEC_MAX_ENC_BITS));
			Assert.Equal("", Stored(CommonDefinition.IPSEC_AUTH_ALG));
			Assert.Equal(CommonDefinition.GUI_IPSEC_NULL, SA(CommonDefinition.IPSEC_ENC_ALG));

			// AES with any other number of bits reads as AES256.
			((IPsecSA)myPolicy.IPsecSection.IPsecSAs[0]).SetParameter(CommonDefinition.IPSEC_ENC_ALG, CommonDefinition.IPSEC_AES);
			Assert.Equal(CommonDefinition.GUI_IPSEC_AES256, SA(CommonDefinition.IPSEC_ENC_ALG));
			Assert.Equal("", SA(CommonDefinition.IPSEC_ENC_ALG, 1));
		}

		[Fact]
		public void TwoValuesChangeAlgorithmsTwelveAlsoLifetimesAndFlags()
		{
			// Indexes 2 to 5 hold the hard add, hard use, soft add and soft use lifetimes, 6 the
			// PFS flag and 7 the replay window; the rest are the local port, remote port, protocol
			// and source flags.
			string[] twelve = { CommonDefinition.GUI_IPSEC_DES, CommonDefinition.GUI_IPSEC_SHA1,
				"100", "200", "50", "60", "ON", "32", "ON", "off", "ON", "" };
			// With four values, only the two algorithms change: the lifetimes keep their defaults
			// and PFS stays absent.
			IPsecManager.HandleIPsecSAAction(myPolicy, 0, new string[] { twelve[0], twelve[1], "1", "2" });
			Assert.Equal(CommonDefinition.IPSEC_DES, Stored(CommonDefinition.IPSEC_ENC_ALG));
			Assert.Equal(CommonDefinition.IPSEC_DEFAULT_H_TIME, Stored(CommonDefinition.IPSEC_HARD_LT_ADD));
			Assert.Null(Stored(CommonDefinition.IPSEC_PFS));

			IPsecManager.HandleIPsecSAAction(myPolicy, 0, twelve);
			Assert.Equal("100", Stored(CommonDefinition.IPSEC_HARD_LT_ADD));
			Assert.Equal("200", Stored(CommonDefinition.IPSEC_HARD_LT_USE));
			Assert.Equal("50", Stored(CommonDefinition.IPSEC_SOFT_LT_ADD));
			Assert.Equal("60", Stored(CommonDefinition.IPSEC_SOFT_LT_USE));
			Assert.Equal("32", Stored(CommonDefinition.IPSEC_REPLAY_WIN_LEN));
			// A flag given as ON is stored as a present parameter with an empty value, while "off"
			// or an empty string leaves it absent.
			Assert.Equal("", Stored(CommonDefinition.IPSEC_PFS));
			Assert.Equal("", Stored(CommonDefinition.IPSEC_LOCAL_PORT_SPEC));
			Assert.Null(Stored(CommonDefinition.IPSEC_REMOTE_PORT_SPEC));
			Assert.Equal("", Stored(CommonDefinition.IPSEC_PROTOCOL_SPEC));
			Assert.Null(Stored(CommonDefinition.IPSEC_SRC_SPEC));

			// Emptying the PFS entry removes the PFS flag that was set before.
			twelve[6] = "";
			IPsecManager.HandleIPsecSAAction(myPolicy, 0, twelve);
			Assert.Null(Stored(CommonDefinition.IPSEC_PFS));

			// An index at the end adds a new SA.
			IPsecManager.HandleIPsecSAAction(myPolicy, 1, twelve);
			Assert.Equal(2, myPolicy.IPsecSection.IPsecSAs.Count);
		}

		[Fact]
		public void RemoteSelectorSetsRemoteIdentityOfItsSA()
		{
			string sa = SA(CommonDefinition.IPSEC_SA_NAME);
			IPsecManager.HandleIPsecSelectorAction(myPolicy, 0, new string[] { CommonDefinition.IPSEC_SEL_REM, "10.20.0.0", "255.255.240.0", sa, "" });
			Assert.Equal("10.20.0.0/20", Stored(CommonDefinition.IPSEC_REMOTE_ID));
			Assert.Contains("identity_remote 10.20.0.0/20" + System.Environment.NewLine + "}", myPolicy.IPsecSection.ToString());

			// A local selector that names the same SA leaves the SA's remote identity unchanged.
			IPsecManager.HandleIPsecSelectorAction(myPolicy, 1, new string[] { CommonDefinition.IPSEC_SEL_LOC, "10.30.0.0", "255.255.0.0", sa, "" });
			Assert.Equal("10.20.0.0/20", Stored(CommonDefinition.IPSEC_REMOTE_ID));
			Assert.Equal(CommonDefinition.IPSEC_SEL_LOC, IPsecManager.GetIPsecSelectorParameter(myPolicy, CommonDefinition.IPSEC_SEL_TYPE, 1));

			// An index past the end appends a default remote selector.
			IPsecManager.HandleIPsecSelectorAction(myPolicy, 9, new string[0]);
			// Index 1 replaced an existing selector and index 9 added one selector at the end
			// rather than at index 9, which gives four in all.
			Assert.Equal(4, myPolicy.IPsecSection.IPsecSelectors.Count);
			Assert.Equal(CommonDefinition.IPSEC_SEL_REM, IPsecManager.GetIPsecSelectorParameter(myPolicy, CommonDefinition.IPSEC_SEL_TYPE, 3));
		}

		[Fact]
		public void RemovingAnSAClearsTheSelectorsThatNameIt()
		{
			string first = SA(CommonDefinition.IPSEC_SA_NAME);
			// Removing SA 0 leaves no SA, and selector 0, which named that SA, is left with an
			// empty SA name.
			IPsecManager.RemoveIPsecSA(myPolicy, 0);

			Assert.Empty(myPolicy.IPsecSection.IPsecSAs);
			Assert.Equal("", IPsecManager.GetIPsecSelectorParameter(myPolicy, CommonDefinition.IPSEC_SEL_SA, 0));
			Assert.NotEqual("", first);
			// The name list still ends with an empty entry, which is here its only entry.
			Assert.Equal(new string[] { "" }, IPsecManager.GetIPsecSANames(myPolicy));
		}

		[Fact]
		public void SAsAndProposalsMoveUp()
		{
			string first = SA(CommonDefinition.IPSEC_SA_NAME);
			IPsecManager.HandleIPsecSAAction(myPolicy, 1, new string[] { CommonDefinition.GUI_IPSEC_DES, CommonDefinition.GUI_IPSEC_MD5 });
			string second = SA(CommonDefinition.IPSEC_SA_NAME, 1);

			VPNPolicy policy = myPolicy;
			// Moving SA 1 up swaps the two names, and the list keeps its trailing empty entry.
			IPsecManager.MoveSAUp(ref policy, 1);
			Assert.Equal(new string[] { second, first, "" }, IPsecManager.GetIPsecSANames(myPolicy));

			// The third argument of AddNewProposal is the encryption algorithm; after the move,
			// this proposal is first and the default AES128 proposal is second.
			myPolicy.IKESection.AddNewProposal("a", "b", "c", "d");
			IKEManager.MoveIKEProposalUp(ref policy, 1);
			Assert.Equal("c", IKEManager.GetIKEProposalParameter(myPolicy, CommonDefinition.IKE_ENC_ALG, 0));
			Assert.Equal(CommonDefinition.IKE_AES128, IKEManager.GetIKEProposalParameter(myPolicy, CommonDefinition.IKE_ENC_ALG, 1));
		}
	}
}
