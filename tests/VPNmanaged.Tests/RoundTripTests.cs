/*
 * Tests the XML settings path: GenerateVPNPolicy turns a settings document into a .vpn package,
 * and OpenVPNPolicy turns a package back into settings. The main test generates a package and
 * opens it. It then re-adds the editor's flags, generates again, and compares policy lines and
 * certificate entries of both packages. The others cover setValue/getValue on a settings document
 * and which advanced-view fields reach the package.
 */
using System.IO;
using System.Xml;
using Xunit;

namespace VPNmanaged.Tests
{
	/// <summary>
	/// Open and Generate meet: what Open writes, fed back to Generate, gives the same policy.
	/// </summary>
	public class RoundTripTests : WorkFolder
	{
		[Fact]
		public void Job5_OpenThenGenerateGivesTheSamePolicy()
		{
			// Each wiz element set to 1 sits before the value it goes with. The certificate and
			// key are real files, so their bodies can be packed.
			string first = Generate(Settings("first.xml",
				"POLICY_NAME", "Road", "IKE_ADDR", "203.0.113.20",
				"wizIKEModeCB", "1", "IKE_MODE", "IKEv2",
				"wizIKEAuthMethCB", "1", "IKE_AUTH_METH", "RSA_SIGNATURES",
				"wizIKEEAPRealmTB", "1", "IKE_EAP_MANUAL_REALM", "corp",
				"wizIKERemIDTypeCB", "1", "IKE_REMOTE_ID_TYPE", "2 - FQDN", "IKE_REMOTE_ID", "gw.example.com",
				"wizUserCertGB", "1",
				"wizUserCertTB", "1", "USER_CERT_DATA", Write("client.cer", "DER body\nof the certificate\n"),
				"wizUserCertKeyTB", "1", "PRIVATE_KEY_DATA", Write("client.key", "key body\nof the key\n"),
				"PROXY_ADDRESS", "198.51.100.7", "PROXY_PORT", "8080"), "first.vpn");
			// Open reports the key under a new name ending client-user-1.key. The outbound
			// selector appears as manual text with a trailing space, and the remote ID type and
			// EAP realm appear under their own names and the advanced-view names.
			XmlDocument opened = Open(first);

			Assert.Equal("198.51.100.7", Value(opened, "PROXY_ADDRESS"));
			Assert.Equal("8080", Value(opened, "PROXY_PORT"));
			Assert.EndsWith("client-user-1.key", Value(opened, "PRIVATE_KEY_DATA"));
			Assert.Equal("outbound = { } ", Value(opened, "advIPsecSelTB-2"));
			Assert.Equal("2 - FQDN", Value(opened, "IKE_REMOTE_ID_TYPE"));
			Assert.Equal("2 - FQDN", Value(opened, "advIKERemIDTypeCB"));
			Assert.Equal("gw.example.com", Value(opened, "advIKERemIDTB"));
			Assert.Equal("corp", Value(opened, "IKE_EAP_MANUAL_REALM"));
			Assert.Equal("corp", Value(opened, "advIKEEAPPrefixTB"));

			// The flags that the editor sets, and the advanced view.
			foreach (string flag in new string[] { "wizIKEModeCB", "wizIKEAuthMethCB", "wizIKERemIDTypeCB",
				"wizUserCertGB", "wizUserCertTB", "wizUserCertKeyTB" })
			{
				// The flags are appended as new elements. advViewSelect already exists in the
				// opened document and is set to 1 in place.
				opened.DocumentElement.AppendChild(opened.CreateElement(flag)).InnerText = "1";
			}
			opened.GetElementsByTagName("advViewSelect")[0].InnerText = "1";
			string again = Path.Combine(Dir, "again.xml");
			opened.Save(again);
			string second = Generate(again, "second.vpn");
			// Generate writes an ErrorCode back into the settings file, and 0 is the expected
			// result.
			Assert.Equal("0", Value(Load(again), "ErrorCode"));

			// The SA is the policy name with _1 appended. Selectors point at it with the gateway
			// in parentheses, and the certificate and key are renamed in both packages.
			foreach (string line in new string[] { "sa Road_1 = {", "= { Road_1(203.0.113.20) }",
				"HTTP_PROXY: 198.51.100.7:8080", "REMOTE_ID_TYPE: 2",
				"REMOTE_IDENTITY: gw.example.com", "EAP_REALM_PREFIX: corp", "AUTH_METHOD: RSA_SIGNATURES",
				"  DATA: client-user-1.cer", "  PRIVATE_KEY_DATA: client-user-1.key" })
			{
				Assert.Contains(line, Entry(first, "Road.pol"));
				Assert.Contains(line, Entry(second, "Road.pol"));
			}
			// The second package gets the bodies through the paths Open wrote, and they match the
			// original files.
			Assert.Equal("DER body\nof the certificate\n", Entry(second, "client-user-1.cer"));
			Assert.Equal("key body\nof the key\n", Entry(second, "client-user-1.key"));
		}

		[Fact]
		public void SetValueSetsWhatGetValueReads()
		{
			string xml = Path.Combine(Dir, "empty.xml");
			// The argument is package path, "@", settings path, the shape Generate and Open use.
			// With a package that does not exist, the settings file still appears for Load.
			VPNmanagedClass manager = new VPNmanagedClass(Path.Combine(Dir, "none.vpn") + "@" + xml, false);
			XmlDocument doc = Load(xml);

			manager.setValue(doc, "POLICY_NAME", "Renamed");

			Assert.Equal("Renamed", manager.getValue(doc, "POLICY_NAME"));
		}

		[Fact]
		public void AdvancedViewAppliesUserCertificateUnlessItsGroupIsOff()
		{
			// Only the advanced-view fields carry the certificate and key here, with no wizard
			// flags.
			string[] advanced = {
				"POLICY_NAME", "Adv", "IKE_ADDR", "203.0.113.30", "advViewSelect", "1",
				"advUserCertTB", Write("me.cer", "DER body\nof my certificate\n"),
				"advUserCertPrivKeyTB", Write("me.key", "key body\nof my key\n") };
			string vpn = Generate(Settings("advanced.xml", advanced), "adv.vpn");

			string pol = Entry(vpn, "Adv.pol");
			Assert.Contains("  DATA: me-user-1.cer", pol);
			Assert.Contains("  PRIVATE_KEY_DATA: me-user-1.key", pol);
			Assert.Equal("DER body\nof my certificate\n", Entry(vpn, "me-user-1.cer"));
			Assert.Equal("key body\nof my key\n", Entry(vpn, "me-user-1.key"));

			// The same settings with advUserCertGB added as 0, after which the policy has no
			// OWN_CERTS section.
			string[] off = new string[advanced.Length + 2];
			advanced.CopyTo(off, 0);
			off[advanced.Length] = "advUserCertGB";
			off[advanced.Length + 1] = "0";
			vpn = Generate(Settings("off.xml", off), "off.vpn");
			Assert.DoesNotContain("OWN_CERTS", Entry(vpn, "Adv.pol"));
		}
	}
}
