/*
 * Drives PolicyManager the way the editor calls it: ParameterModified, ParameterRemoved,
 * GetParameter, GetParameters and GetParameterCount, each keyed by a ParameterType, a parameter
 * name and an index. A manager holds the policy being edited. The tests set a name, call
 * SetDefaultParameters to add the standard SA, selectors and IKE values, then edit or remove items
 * and check the counts of the five list types. One test generates a package and loads it into a
 * second manager to show the edits survive the file.
 */
using Engine;
using Xunit;
using Type = Engine.CommonDefinition.ParameterType;

namespace VPNmanaged.Tests
{
	/// <summary>
	/// The policy editing engine, PolicyManager, as the policy editor program calls it.
	/// </summary>
	public class PolicyManagerTests : WorkFolder
	{
		/// <summary>
		/// xUnit builds a new class instance for each test, so each test starts with a fresh
		/// manager.
		/// </summary>
		private readonly PolicyManager myManager = new PolicyManager();

		/// <summary>
		/// All five counts go into one array, so a failure shows every count together, in the order
		/// SA, selector, proposal, CA, user certificate.
		/// </summary>
		private void Counts(int sas, int selectors, int proposals, int cas, int userCerts)
		{
			Assert.Equal(new int[] { sas, selectors, proposals, cas, userCerts }, new int[] {
				myManager.GetParameterCount(Type.IPSEC_SA), myManager.GetParameterCount(Type.IPSEC_SEL),
				myManager.GetParameterCount(Type.IKE_PROPOSAL), myManager.GetParameterCount(Type.CA_CERT),
				myManager.GetParameterCount(Type.USER_CERT) });
		}

		[Fact]
		public void Job8_EditAPolicyThroughTheEngine()
		{
			myManager.ParameterModified(Type.POLICY_NAME, "", 0, "Edited");
			// With a name set, the defaults give one SA, three selectors and one proposal.
			myManager.SetDefaultParameters();
			myManager.ParameterModified(Type.IKE_MODE, "", 0, CommonDefinition.GUI_IKEV1_MAIN);
			// The IKE gateway address set here also reads back as the gateway of selector 0.
			myManager.ParameterModified(Type.IKE, CommonDefinition.IKE_ADDR, 0, "203.0.113.40");
			// For IPSEC_SA with an empty name, the extra arguments are the encryption and
			// integrity choices applied to SA 0.
			myManager.ParameterModified(Type.IPSEC_SA, "", 0, CommonDefinition.GUI_IPSEC_AES256, CommonDefinition.GUI_IPSEC_SHA1);
			// Index 1 with an empty name, equal to the current count of one, adds a proposal.
			myManager.ParameterModified(Type.IKE_PROPOSAL, "", 1);
			// CA entries take format and data as two extra values; index 0 with no CAs creates the
			// first.
			myManager.ParameterModified(Type.CA_CERT, "", 0, CommonDefinition.CA_FORMAT_NAME, "CN=Root");
			// Setting a field on user certificate 0 creates that certificate.
			myManager.ParameterModified(Type.USER_CERT, CommonDefinition.USER_CERT_SUBJ_DN, 0, "O=Example");
			myManager.ParameterModified(Type.INFO, CommonDefinition.INFO_POLICYISSUER, 0, "Example Ltd");
			myManager.ParameterModified(Type.HTTP_PROXY, CommonDefinition.PROXY_ADDRESS, 0, "198.51.100.7");

			// The defaults' SA and three selectors, two proposals, one CA and one user
			// certificate.
			Counts(1, 3, 2, 1, 1);
			Assert.Equal("Edited", myManager.GetParameter(Type.POLICY_NAME, "", 0));
			Assert.Equal(CommonDefinition.GUI_IPSEC_AES256, myManager.GetParameter(Type.IPSEC_SA, CommonDefinition.IPSEC_ENC_ALG, 0));
			Assert.Equal("203.0.113.40", myManager.GetParameter(Type.IPSEC_SEL, CommonDefinition.IPSEC_SEL_GW, 0));
			Assert.Equal("CN=Root", myManager.GetParameter(Type.CA_CERT, CommonDefinition.CA_DATA, 0));
			Assert.Equal("O=Example", myManager.GetParameter(Type.USER_CERT, CommonDefinition.USER_CERT_SUBJ_DN, 0));
			// The issuer set through INFO reads back through POLICY_INFO, and in the loaded copy
			// through INFO.
			Assert.Equal("Example Ltd", myManager.GetParameter(Type.POLICY_INFO, CommonDefinition.INFO_POLICYISSUER, 0));
			Assert.Equal("198.51.100.7", myManager.GetParameter(Type.HTTP_PROXY, CommonDefinition.PROXY_ADDRESS, 0));

			string vpn = System.IO.Path.Combine(Dir, "edited.vpn");
			myManager.GenerateVPNPolicy(vpn);
			// The package entry is named after the policy, here Edited.pol.
			Assert.Contains("O=Example", Entry(vpn, "Edited.pol"));

			PolicyManager opened = new PolicyManager();
			// loadVPNPolicy returns true when it loads the package, and the copy holds both
			// proposals.
			Assert.True(opened.loadVPNPolicy(vpn));
			Assert.Equal("Example Ltd", opened.GetParameter(Type.INFO, CommonDefinition.INFO_POLICYISSUER, 0));
			Assert.Equal(2, opened.GetParameterCount(Type.IKE_PROPOSAL));

			// With every proposal removed, a new one can still be added.
			myManager.ParameterRemoved(Type.IKE_PROPOSAL, 1);
			myManager.ParameterRemoved(Type.IKE_PROPOSAL, 0);
			// Index 1 was removed before index 0 so the second removal still had a valid index.
			// With the count now zero, index 0 adds a proposal again.
			myManager.ParameterModified(Type.IKE_PROPOSAL, "", 0);
			Counts(1, 3, 1, 1, 1);
		}

		[Fact]
		public void PickListsAndCountsByType()
		{
			// GetParameters gives the choice list for a type; IKE_CHOISES holds true, false and an
			// empty choice.
			Assert.Equal(3, myManager.GetParameters(Type.IKE_MODE).Length);
			Assert.Equal(new string[] { CommonDefinition.IKE_TRUE, CommonDefinition.IKE_FALSE, "" }, myManager.GetParameters(Type.IKE_CHOISES));
			Assert.Equal(CommonDefinition.GUI_IPSEC_AES256, myManager.GetParameters(Type.IPSEC_ENC_ALG)[0]);
			Assert.Equal(CommonDefinition.IKE_AES256, myManager.GetParameters(Type.IKE_ENC_ALG)[0]);
			Assert.Equal(CommonDefinition.IKE_MODP_2048, myManager.GetParameters(Type.IKE_DH_GROUP)[0]);
			Assert.Equal(9, myManager.GetParameters(Type.IPSEC_SEL_TYPES).Length);
			Assert.Equal(8, myManager.GetParameters(Type.IKE_ID_TYPES).Length);
			Assert.Equal(5, myManager.GetParameters(Type.IKE_REM_ID_TYPES).Length);
			Assert.Equal(CommonDefinition.CA_FORMAT_BIN, myManager.GetParameters(Type.CA_CERT)[0]);
			Assert.Equal(2, myManager.GetParameters(Type.PRIVATE_KEY_LENGTH).Length);
			// With no SA, the SA name list is a single empty name, the gateway list is empty and
			// the gateway getter returns "".
			Assert.Equal(new string[] { "" }, myManager.GetParameters(Type.IPSEC_SA_NAMES));
			Assert.Empty(myManager.GetParameters(Type.GW_ADDR));
			Assert.Equal(0, myManager.GetParameterCount(Type.IKE));
			Assert.Equal("", myManager.GetParameter(Type.GW_ADDR, "", 0));
			// A new manager already has one proposal and nothing else.
			Counts(0, 0, 1, 0, 0);
		}

		[Fact]
		public void EachListBackedTypeIsRemoved()
		{
			myManager.ParameterModified(Type.POLICY_NAME, "", 0, "Remove");
			myManager.SetDefaultParameters();
			myManager.ParameterModified(Type.CA_CERT, "", 0, CommonDefinition.CA_FORMAT_NAME, "CN=Root");
			myManager.ParameterModified(Type.USER_CERT, CommonDefinition.USER_CERT_SUBJ_DN, 0, "O=Example");
			// The named file does not exist, yet the call adds an entry, which the loop below
			// removes.
			myManager.ParameterModified(Type.IM_CA_CERT, "", 0, System.IO.Path.Combine(Dir, "none.cer"));
			myManager.ParameterModified(Type.IKE, CommonDefinition.IKE_DNS, 0, "192.0.2.53");

			// Removing index 0 of each list type takes the three default selectors down to two and
			// every other list to zero.
			foreach (Type type in new Type[] { Type.IPSEC_SA, Type.IPSEC_SEL, Type.IKE_PROPOSAL, Type.CA_CERT, Type.USER_CERT, Type.IM_CA_CERT })
			{
				myManager.ParameterRemoved(type, 0);
			}
			Counts(0, 2, 0, 0, 0);
			Assert.Equal(0, myManager.GetParameterCount(Type.IM_CA_CERT));

			// IKE parameters are removed by name, and removal at index 0 also drops DNS, while
			// IKE_IPSEC_EXPIRE still reads IKE_TRUE.
			myManager.ParameterRemoved(Type.IKE, CommonDefinition.IKE_DNS);
			Assert.False(myManager.ParameterExists(Type.IKE, CommonDefinition.IKE_DNS, 0));
			myManager.ParameterModified(Type.IKE, CommonDefinition.IKE_DNS, 0, "192.0.2.53");
			myManager.ParameterRemoved(Type.IKE, 0);
			Assert.False(myManager.ParameterExists(Type.IKE, CommonDefinition.IKE_DNS, 0));
			Assert.Equal(CommonDefinition.IKE_TRUE, myManager.GetParameter(Type.IKE, CommonDefinition.IKE_IPSEC_EXPIRE, 0));
		}

		[Fact]
		public void DefaultsAreSetOncePerPolicy()
		{
			myManager.ParameterModified(Type.POLICY_NAME, "", 0, "Once");
			myManager.SetDefaultParameters();
			// The second call adds nothing: the counts stay at one SA, three selectors, one
			// proposal.
			myManager.SetDefaultParameters();
			Counts(1, 3, 1, 0, 0);
			Assert.True(myManager.ParameterExists(Type.IKE, CommonDefinition.IKE_DPD_HEARTBEAT, 0));
			Assert.False(myManager.ParameterExists(Type.IKE, CommonDefinition.IKE_DNS, 0));
			// For IPSEC_SA, ParameterExists is true even for the made-up name "anything" once an
			// SA exists.
			Assert.True(myManager.ParameterExists(Type.IPSEC_SA, "anything", 0));

			// CreateNewPolicy clears the name, SA, selectors and IKE defaults back to the starting
			// counts, after which SetDefaultParameters adds them again.
			myManager.CreateNewPolicy();
			Counts(0, 0, 1, 0, 0);
			Assert.Equal("", myManager.GetParameter(Type.POLICY_NAME, "", 0));
			Assert.False(myManager.ParameterExists(Type.IKE, CommonDefinition.IKE_DPD_HEARTBEAT, 0));
			myManager.SetDefaultParameters();
			Counts(1, 3, 1, 0, 0);
		}
	}
}
