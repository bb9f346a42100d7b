/*
 * Tests that the policy text writer and reader agree with each other. A policy built in code is
 * written with GetPolicyFileContent, parsed back through VPNPolicyFactor from an in-memory stream,
 * then written again and compared. Other cases do three things: feed hand-written text to the
 * reader to check its error messages and how it sorts selector lines, check the counts and
 * conditional lines the writer emits, and round-trip the separate info file through a real file in
 * the folder WorkFolder sets up.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Engine;
using VPNPolicyTool.Policy;
using Xunit;

namespace VPNmanaged.Tests
{
	/// <summary>
	/// The policy file writer (GetPolicyFileContent, GetInfoFileContent) and its reader
	/// (VPNPolicyFactor, GetPolicyInformation).
	/// </summary>
	public class PolicyFileTests : WorkFolder
	{
		/// <summary>
		/// A short policy text with [INFO], [POLICY] (one empty SA and an inbound selector) and an
		/// [IKE] block declaring one proposal. Tests append a section after it, or splice its tail
		/// from "inbound" onward after selector lines of their own.
		/// </summary>
		private const string Minimal = "[INFO]\nx\n[POLICY]\nsa s = {\n}\ninbound = { }\n[IKE]\nPROPOSALS: 1\nPRF: NONE\n";

		private static VPNPolicy Read(string text)
		{
			VPNPolicy policy = new VPNPolicy();
			// The reader takes a stream, so the text goes in as ASCII bytes; any non-ASCII
			// character would arrive as '?'.
			policy.VPNPolicyFactor(new MemoryStream(Encoding.ASCII.GetBytes(text)));
			return policy;
		}

		/// <summary>The text with the trailing blanks of each line dropped.</summary>
		private static string Lines(string text)
		{
			// Comparing through this ignores CR/LF against LF and trailing blanks, e.g. "a \r\nb"
			// and "a\nb" both become "a\nb".
			return string.Join("\n", text.Replace("\r", "").Split('\n').Select(l => l.TrimEnd()));
		}

		private static string SA(VPNPolicy policy, int index, string name)
		{
			// The cast assumes the entry at that index is an IPsecSA; any other type throws
			// InvalidCastException.
			return ((IPsecSA)policy.IPsecSection.IPsecSAs[index]).GetParameter(name);
		}

		private static string Selector(VPNPolicy policy, int index, string name)
		{
			return ((IPsecSelector)policy.IPsecSection.IPsecSelectors[index]).GetParameter(name);
		}

		private static VPNPolicy FullPolicy()
		{
			VPNPolicy policy = new VPNPolicy();
			policy.PolicyName = "Full";
			// The name CreateIPsecSA returns is used for the lookup and for each selector's SA
			// field, so they match whatever name the section registered.
			string sa = policy.IPsecSection.CreateIPsecSA("Full");
			IPsecSA ipsecSA = policy.IPsecSection.GetIPsecSA(sa);
			// An empty value still sets the parameter; the round trip checks that PFS reads back
			// as "" rather than vanishing.
			ipsecSA.SetParameter(CommonDefinition.IPSEC_PFS, "");
			ipsecSA.SetParameter(CommonDefinition.IPSEC_MAX_ENC_BITS, "256");
			// Each row is type, address, mask. These two become selectors 0 and 1, the port
			// selector 2 and the outbound selector 3, the order the round-trip test indexes.
			string[][] selectors = {
				new string[] { CommonDefinition.IPSEC_SEL_REM, "10.1.0.0", "255.255.0.0" },
				new string[] { CommonDefinition.IPSEC_SEL_LOC, "192.0.2.0", "255.255.255.0" } };
			foreach (string[] values in selectors)
			{
				IPsecSelector selector = new IPsecSelector(values[0]);
				selector.SetParameter(CommonDefinition.IPSEC_SEL_ADDR, values[1]);
				selector.SetParameter(CommonDefinition.IPSEC_SEL_MASK, values[2]);
				selector.SetParameter(CommonDefinition.IPSEC_SEL_SA, sa);
				selector.SetParameter(CommonDefinition.IPSEC_SEL_GW, "203.0.113.1");
				policy.IPsecSection.IPsecSelectors.Add(selector);
			}
			IPsecSelector port = new IPsecSelector(CommonDefinition.IPSEC_SEL_REM_PORT);
			port.SetParameter(CommonDefinition.IPSEC_SEL_PORT, "443");
			port.SetParameter(CommonDefinition.IPSEC_SEL_SA, sa);
			port.SetParameter(CommonDefinition.IPSEC_SEL_GW, "203.0.113.1");
			policy.IPsecSection.IPsecSelectors.Add(port);
			// An outbound selector with no parameters, the fourth and last.
			policy.IPsecSection.IPsecSelectors.Add(new IPsecSelector(CommonDefinition.IPSEC_SEL_OUTB));

			policy.GeneralProxyParams.SetInfoParameter(CommonDefinition.PROXY_ADDRESS, "198.51.100.7");
			policy.GeneralProxyParams.SetInfoParameter(CommonDefinition.PORT, "8080");

			IKESection ike = policy.IKESection;
			ike.SetIKEParameter(CommonDefinition.IKE_ADDR, "203.0.113.1");
			ike.SetIKEParameter(CommonDefinition.IKE_VERSION, CommonDefinition.IKE_IKEV1);
			ike.SetIKEParameter(CommonDefinition.IKE_MODE, CommonDefinition.IKE_AGGR_MODE);
			ike.SetIKEParameter(CommonDefinition.IKE_ID_TYPE, CommonDefinition.IKE_ID_FQDN);
			ike.SetIKEParameter(CommonDefinition.IKE_FQDN, "me.example.com");
			// The writer prefixes the key with its length ("abc" gives "KEY: 3 abc" in the writer
			// test), so this key is written as "KEY: 9 two words"; reading back checks the space
			// survives.
			ike.SetIKEParameter(CommonDefinition.IKE_PRESHARED_KEY, "two words");
			// A new VPNPolicy already holds one proposal, so this one becomes index 1 and the
			// count becomes two.
			ike.AddNewProposal(CommonDefinition.IKE_PRE_SHARED, CommonDefinition.IKE_MD5,
				CommonDefinition.IKE_DES3, CommonDefinition.IKE_MODP_2048);

			// One CA given by file in binary format and one by subject name; the test reads back
			// the second one's Data.
			policy.CACerts.Add(new CACertInfo(CommonDefinition.CA_FORMAT_BIN, "root-ca-1.cer"));
			policy.CACerts.Add(new CACertInfo(CommonDefinition.CA_FORMAT_NAME, "CN=Root CA, O=Example"));
			UserCertInfo user = new UserCertInfo();
			user.SetParameter(CommonDefinition.USER_CERT_DATA, "me-user-1.cer");
			user.SetParameter(CommonDefinition.PRIVATE_KEY_DATA, "me-user-1.key");
			policy.UserCerts.Add(user);
			return policy;
		}

		[Fact]
		public void WrittenPolicyReadsBackTheSame()
		{
			VPNPolicy written = FullPolicy();
			string text = written.GetPolicyFileContent();
			VPNPolicy read = Read(text);

			// Writing the read-back policy again and comparing line by line shows the reader keeps
			// everything the writer emits.
			Assert.Equal(Lines(text), Lines(read.GetPolicyFileContent()));
			Assert.Equal("Full", read.PolicyName);
			Assert.Single(read.IPsecSection.IPsecSAs);
			Assert.Equal("", SA(read, 0, CommonDefinition.IPSEC_PFS));
			Assert.Equal("256", SA(read, 0, CommonDefinition.IPSEC_MAX_ENC_BITS));
			((IPsecSA)read.IPsecSection.IPsecSAs[0]).SetParameter(CommonDefinition.IPSEC_SRC_SPEC, "");
			Assert.Contains(CommonDefinition.IPSEC_SRC_SPEC + Environment.NewLine + "}" + Environment.NewLine + Environment.NewLine,
				read.GetPolicyFileContent());
			Assert.Equal(4, read.IPsecSection.IPsecSelectors.Count);
			Assert.Equal("443", Selector(read, 2, CommonDefinition.IPSEC_SEL_PORT));
			Assert.Equal("198.51.100.7", read.GeneralProxyParams.GetInfoParameter(CommonDefinition.PROXY_ADDRESS));
			Assert.Equal("8080", read.GeneralProxyParams.GetInfoParameter(CommonDefinition.PORT));
			Assert.Equal("two words", read.IKESection.GetIKEParameter(CommonDefinition.IKE_PRESHARED_KEY));
			Assert.Equal(2, read.IKESection.IKEProposals.Count);
			// Index 1 is the proposal FullPolicy added; index 0 is the one the policy started
			// with.
			Assert.Equal(CommonDefinition.IKE_MODP_2048, read.IKESection.GetIKEProposalParameter(CommonDefinition.IKE_GROUP_DESCRIPTION, 1));
			Assert.Equal("CN=Root CA, O=Example", ((CACertInfo)read.CACerts[1]).Data);
			Assert.Equal("me-user-1.key", ((UserCertInfo)read.UserCerts[0]).GetParameter(CommonDefinition.PRIVATE_KEY_DATA));
		}

		[Fact]
		public void ReaderRejectsMalformedFiles()
		{
			// Assert.Throws needs the exact type, so the reader throws System.Exception itself.
			// Text with no [INFO] header fails first; with the headers present, a [POLICY] body of
			// just "esp" gives the POLICY message.
			Assert.Equal("[INFO] field is missing.", Assert.Throws<Exception>(() => Read("nothing here\n")).Message);
			Assert.Equal("[POLICY] field is invalid.",
				Assert.Throws<Exception>(() => Read("[INFO]\nx\n[POLICY]\nesp\n")).Message);

			// The CA entry lists DATA before FORMAT, and the reader rejects it with FIELD_INVALID
			// followed by the CA keyword.
			string swapped = Minimal + CommonDefinition.CA + "1\n  DATA: a.cer\n  FORMAT: BIN\n";
			Assert.Equal(CommonDefinition.FIELD_INVALID + CommonDefinition.CA,
				Assert.Throws<Exception>(() => Read(swapped)).Message);
		}

		[Fact]
		public void SelectorKindsAreToldApartByKeywordAndFieldCount()
		{
			// Three line shapes: remote with address and mask, local with only an address, and
			// remote_port with a port. The tail of Minimal supplies inbound and the [IKE] block.
			VPNPolicy read = Read("[INFO]\nx\n[POLICY]\nsa s = {\n}\nremote 10.0.0.0 255.0.0.0 = { s(203.0.113.1) }\n" +
				"local 10.0.0.0 = { s(203.0.113.1) }\n" +
				"remote_port 80 = { s(203.0.113.1) }\n" +
				Minimal.Substring(Minimal.IndexOf("inbound")));

			// The remote line is typed, with the SA name and gateway split out of "s(...)".
			Assert.Equal(CommonDefinition.IPSEC_SEL_REM, Selector(read, 0, CommonDefinition.IPSEC_SEL_TYPE));
			Assert.Equal("s", Selector(read, 0, CommonDefinition.IPSEC_SEL_SA));
			Assert.Equal("203.0.113.1", Selector(read, 0, CommonDefinition.IPSEC_SEL_GW));
			// The local line lacks its mask and becomes a manual selector that keeps the whole
			// line, plus a trailing space, as its content.
			Assert.Equal(CommonDefinition.IPSEC_SEL_MAN, Selector(read, 1, CommonDefinition.IPSEC_SEL_TYPE));
			Assert.Equal("local 10.0.0.0 = { s(203.0.113.1) } ", Selector(read, 1, CommonDefinition.IPSEC_SEL_CONTENT));
			Assert.Equal(CommonDefinition.IPSEC_SEL_REM_PORT, Selector(read, 2, CommonDefinition.IPSEC_SEL_TYPE));
			Assert.Equal("80", Selector(read, 2, CommonDefinition.IPSEC_SEL_PORT));
			// Inbound from Minimal is read as a manual selector too.
			Assert.Equal(CommonDefinition.IPSEC_SEL_MAN, Selector(read, 3, CommonDefinition.IPSEC_SEL_TYPE));
			// Just the proposal that PROPOSALS: 1 declares.
			Assert.Single(read.IKESection.IKEProposals);
		}

		[Fact]
		public void WriterCountsProposalsAndKeyLengthAndWritesProxyOnlyWithAddress()
		{
			VPNPolicy policy = new VPNPolicy();
			policy.IKESection.SetIKEParameter(CommonDefinition.IKE_PRESHARED_KEY, "abc");
			policy.IKESection.AddNewProposal("a", "b", "c", "d");
			policy.GeneralProxyParams.SetInfoParameter(CommonDefinition.PORT, "8080");
			string text = policy.GetPolicyFileContent();

			// The default proposal plus the added one give PROPOSALS: 2. A port with no proxy
			// address writes no HTTP_PROXY line.
			Assert.Contains("KEY: 3 abc", text);
			Assert.Contains("PROPOSALS: 2", text);
			Assert.DoesNotContain("HTTP_PROXY", text);

			// With every proposal removed, the count line is still written, as 0. Once an address
			// is set, the proxy goes right under the general header as address:port.
			policy.IKESection.RemoveAllProposals();
			policy.GeneralProxyParams.SetInfoParameter(CommonDefinition.PROXY_ADDRESS, "p");
			text = policy.GetPolicyFileContent();
			Assert.Contains("PROPOSALS: 0", text);
			Assert.Contains(CommonDefinition.GENERAL_HEADER + Environment.NewLine + "HTTP_PROXY: p:8080", text);
		}

		[Fact]
		public void InfoFileReadsBack()
		{
			VPNPolicy policy = new VPNPolicy();
			policy.PolicyName = "Info";
			policy.PolicyInfo.SetInfoParameter(CommonDefinition.INFO_POLICYISSUER, "Example Ltd");
			// The info text is saved in the test folder so the reader gets a real FileStream.
			string pin = Write("Info.pin", policy.GetInfoFileContent());

			VPNPolicy read = new VPNPolicy();
			read.GetPolicyInformation(File.OpenRead(pin));

			// PolicyName comes back as the info name field, the version reads "1.0" though none
			// was set, and an unset contact reads "" rather than null.
			Assert.Equal("Info", read.PolicyInfo.GetInfoParameter(CommonDefinition.INFO_POLICYNAME));
			Assert.Equal("1.0", read.PolicyInfo.GetInfoParameter(CommonDefinition.INFO_POLICYVERSION));
			Assert.Equal("Example Ltd", read.PolicyInfo.GetInfoParameter(CommonDefinition.INFO_POLICYISSUER));
			Assert.Equal("", read.PolicyInfo.GetInfoParameter(CommonDefinition.INFO_POLICYCONTACT));
		}
	}
}
