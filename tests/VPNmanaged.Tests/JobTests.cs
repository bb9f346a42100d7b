/*
 * Runs each job end to end through the WorkFolder helpers. Settings writes a settings XML from
 * name and value pairs, and Generate turns it into a .vpn package whose path it returns. Entry
 * reads one file out of the package as text, and Open reads a package back into XML. Load and
 * Value read ErrorCode and ErrorMessage, which are written back into the settings file itself, so
 * each test checks both the package and that status.
 */
using System.IO;
using System.Xml;
using Xunit;

namespace VPNmanaged.Tests
{
	/// <summary>
	/// One test a job, through the static entry points that the desktop caller calls.
	/// </summary>
	public class JobTests : WorkFolder
	{
		[Fact]
		public void Job1_GenerateWritesPackageAndSuccessStatus()
		{
			string settings = Settings("settings.xml", Wizard);
			string vpn = Generate(settings);

			string pol = Entry(vpn, "Office.pol");
			// The policy file starts with the INFO section holding the name, followed by the
			// POLICY section, which opens with an SA named after the policy plus a number.
			Assert.Contains("[INFO]\nOffice\n[POLICY]\nsa Office_", pol.Replace("\r", ""));
			Assert.Matches(@"sa Office_\d+ = \{\r?\nesp\r?\n(.*\r?\n)*\}\r?\n", pol);
			Assert.Matches(@"remote 0\.0\.0\.0 0\.0\.0\.0 = \{ Office_\d+\(203\.0\.113\.10\) \}", pol);
			Assert.Contains("inbound = { }", pol);
			Assert.Contains("outbound = { }", pol);
			Assert.Contains("HTTP_PROXY: 198.51.100.7:8080", pol);
			Assert.Contains("[IKE]", pol);
			// The key is written after its length, and s3cret-key has 10 characters.
			Assert.Contains("KEY: 10 s3cret-key", pol);
			Assert.Contains("AUTH_METHOD: PRE-SHARED", pol);
			Assert.Contains("[POLICYNAME]\nOffice", Entry(vpn, "Office.pin").Replace("\r", ""));

			XmlDocument status = Load(settings);
			// Success is written back into the settings file as code 0.
			Assert.Equal("0", Value(status, "ErrorCode"));
			Assert.Equal("Parsed successfully", Value(status, "ErrorMessage"));
		}

		[Fact]
		public void Job2_GenerateWithTheAdvancedView()
		{
			// Values for the advanced view, which advViewSelect selects; selector fields carry
			// their index after a dash.
			string vpn = Generate(Settings("advanced.xml", "POLICY_NAME", "Adv", "IKE_ADDR", "203.0.113.50",
				"advViewSelect", "1", "POLICYVERSION", "2.1", "POLICYISSUER", "Example Ltd", "POLICYCONTACT", "it@example.com",
				"advIPsecSAEncAlgCB", "AES256", "advIPsecSAAuthAlgCB", "MD5", "advIPsecHLAddNUD", "7200",
				"advIPsecHLUseNUD", "7100", "advIPsecSLAddNUD", "6000", "advIPsecSLUseNUD", "5900",
				"advIPsecPFSTrueRB", "1", "advIPsecRepWinNUD", "64", "advIPsecProtocolCB", "1", "advIPsecLocPortCB", "0",
				"advIPsecSelTypeCB-0", "remote", "advIPsecSelAddrTB-0", "10.8.0.0", "advIPsecSelNetmaskTB-0", "255.255.0.0",
				"advIPsecSelSACB-0", "Adv_1", "advIPsecSelTypeCB-1", "inbound", "advIPsecSelTypeCB-2", "outbound",
				"advIKEAddressTB", "203.0.113.50", "advIKEDNSAddrTB", "192.0.2.53", "advIKERekey", "50",
				"advIKEIDTypeCB", "3 - RFC822_NAME", "advIKEFQDNTB", "me@example.com", "advPSKKeyTB", "k3y",
				"advIKEProHashAlgCB", "MD5", "advIKEProEncAlgCB", "3DES-CBC", "advIKEProOAKLEYGroupCB", "MODP_1536",
				"advIKEProLKNUD", "100", "advIKEProLSNUD", "3600", "advIKEProPRFCB", "Same as used in hash algorithm",
				"advUserCertRFC822TB", "me@example.com"));

			string pol = Entry(vpn, "Adv.pol").Replace("\r", "");
			// SA lines follow insertion order: the defaults come first, identity_remote among
			// them, then max_encrypt_bits, pfs and protocol_specific as they were added; a local
			// port flag of 0 writes no line.
			Assert.Contains("sa Adv_1 = {\nesp\nencrypt_alg 12\nauth_alg 2\nhard_lifetime_bytes 0\nhard_lifetime_addtime 7200\n" +
				"hard_lifetime_usetime 7100\nsoft_lifetime_bytes 0\nsoft_lifetime_addtime 6000\nsoft_lifetime_usetime 5900\n" +
				"replay_win_len 64\nidentity_remote 10.8.0.0/16\nmax_encrypt_bits 256\npfs\nprotocol_specific\n}\n", pol);
			Assert.Contains("remote 10.8.0.0 255.255.0.0 = { Adv_1(203.0.113.50) }\ninbound = { }\noutbound = { }\n", pol);
			Assert.Contains("DNS_SERVER: 192.0.2.53\n", pol);
			// The rekey value 50 is raised to 70, the same rule that IKERulesTests checks.
			Assert.Contains("REKEYING_THRESHOLD: 70\n", pol);
			// Only the number before the dash in the ID type label is stored.
			Assert.Contains("ID_TYPE: 3\nFQDN: me@example.com\n", pol);
			// KEY is preceded by 3, the length of k3y.
			Assert.Contains("KEY: 3 k3y\n", pol);
			// The label for using the hash algorithm as PRF is written as NONE.
			Assert.Contains("ENC_ALG: 3DES-CBC\nHASH_ALG: MD5\nGROUP_DESCRIPTION: MODP_1536\nGROUP_TYPE: DEFAULT\n" +
				"LIFETIME_KBYTES: 100\nLIFETIME_SECONDS: 3600\nPRF: NONE\n", pol);
			Assert.Contains("OWN_CERTS: \n  IDENTITY_AS_RFC822NAME: 1\n  RFC822NAME_FQDN: me@example.com\n", pol);
			string pin = Entry(vpn, "Adv.pin").Replace("\r", "");
			// Version, issuer and contact go into the .pin file, not into the policy file.
			Assert.Contains("[POLICYVERSION]\n2.1\n", pin);
			Assert.Contains("[ISSUERNAME]\nExample Ltd\n[CONTACTINFO]\nit@example.com\n", pin);
		}

		[Fact]
		public void Job3_CertificatesArePacked()
		{
			// A PEM CA whose decoded body is later compared with the packed entry.
			string pem = "-----BEGIN CERTIFICATE-----\nREVSIGJvZHkKb2YgdGhlIENB\n-----END CERTIFICATE-----\n";
			string vpn = Generate(Settings("certs.xml", "POLICY_NAME", "Certs", "IKE_ADDR", "203.0.113.60",
				"wizIKEAuthMethCB", "1", "IKE_AUTH_METH", "RSA_SIGNATURES",
				"wizCAGB", "1", "wizCAFormatCB", "BIN", "wizCADataTB", Write("root.pem", pem),
				"wizUserCertGB", "1", "wizUserCertTB", "1", "USER_CERT_DATA", Write("me.cer", "DER body\nof me\n"),
				"wizUserCertKeyTB", "1", "PRIVATE_KEY_DATA", Write("me.key", "key body\nof me\n")));
			string pol = Entry(vpn, "Certs.pol").Replace("\r", "");
			// The CA keeps its .pem extension with the -ca-1 number, while the packed entry holds
			// the decoded bytes; the user certificate and key get -user-1.
			Assert.Contains("CAs: 1\n  FORMAT: BIN\n  DATA: root-ca-1.pem\n", pol);
			Assert.Contains("OWN_CERTS: \n  FORMAT: BIN\n  DATA: me-user-1.cer\n  PRIVATE_KEY_FORMAT: BIN\n  PRIVATE_KEY_DATA: me-user-1.key\n", pol);
			Assert.Equal("DER body\nof the CA", Entry(vpn, "root-ca-1.pem"));
			Assert.Equal("DER body\nof me\n", Entry(vpn, "me-user-1.cer"));
			Assert.Equal("key body\nof me\n", Entry(vpn, "me-user-1.key"));

			// Builds a second package under its own name: with PKCS#12 selected, the policy names
			// user-1.cer and user-1.key even though the settings give no user certificate.
			vpn = Generate(Settings("pkcs.xml", "POLICY_NAME", "Pkcs", "IKE_ADDR", "203.0.113.60",
				"wizCAGB", "1", "wizCAFormatCB", "BIN", "wizCADataTB", Write("root.cer", "DER body\nof the root\n"),
				"wizPKCS12GB", "1", "PKCS_FILE_PATH", Write("bundle.p12", pem), "VPC_FILE_PATH", Write("profile.vpc", "vpc\nbody\n")), "pkcs.vpn");
			pol = Entry(vpn, "Pkcs.pol").Replace("\r", "");
			Assert.Contains("  DATA: root-ca-1.cer\n", pol);
			Assert.Contains("  DATA: user-1.cer\n", pol);
			Assert.Contains("  PRIVATE_KEY_DATA: user-1.key\n", pol);
			Assert.Equal("DER body\nof the root\n", Entry(vpn, "root-ca-1.cer"));
			// The PEM bundle is packed as its DER copy, and the VPC file is packed unchanged.
			Assert.Equal("DER body\nof the CA", Entry(vpn, "bundle-der.p12"));
			Assert.Equal("vpc\nbody\n", Entry(vpn, "profile.vpc"));
		}

		[Fact]
		public void Job4_OpenWritesTheValuesBack()
		{
			// Open writes each policy value back under the settings names, giving modes and
			// algorithms as their labels.
			XmlDocument opened = Open(Generate(Settings("settings.xml", Wizard)));

			Assert.Equal("Office", Value(opened, "POLICY_NAME"));
			Assert.Equal("203.0.113.10", Value(opened, "IKE_ADDR"));
			Assert.Equal("IKEv1 main", Value(opened, "IKE_MODE"));
			Assert.Equal("PRE-SHARED", Value(opened, "IKE_AUTH_METH"));
			Assert.Equal("s3cret-key", Value(opened, "IKE_PRESHARED_KEY"));
			Assert.Equal("3DES", Value(opened, "advIPsecSAEncAlgCB"));
			Assert.Equal("remote", Value(opened, "advIPsecSelTypeCB-0"));
		}

		[Fact]
		public void Job6_ErrorsAreReported()
		{
			// An unclosed POLICY_NAME element makes the settings unreadable, and the error message
			// names that element.
			string malformed = Write("bad.xml", "<VPN><POLICY_NAME>x</VPN>");
			Generate(malformed);
			XmlDocument status = Load(malformed);
			Assert.Equal("1", Value(status, "ErrorCode"));
			Assert.Contains("POLICY_NAME", Value(status, "ErrorMessage"));

			// A rekey value that is not a number fails with a format error.
			string rejected = Settings("rejected.xml", "POLICY_NAME", "R", "advViewSelect", "1", "advIKERekey", "soon");
			Generate(rejected);
			Assert.Equal("1", Value(Load(rejected), "ErrorCode"));
			Assert.Contains("format", Value(Load(rejected), "ErrorMessage"));

			// Clones the shared Wizard array so it stays unchanged; index 1 is the value of its
			// first pair, which the error message below shows is the policy name.
			string[] outside = (string[])Wizard.Clone();
			outside[1] = "../escape";
			string settings = Settings("outside.xml", outside);
			string vpn = Generate(settings);
			status = Load(settings);
			Assert.Equal("1", Value(status, "ErrorCode"));
			Assert.StartsWith("Invalid policy name: ", Value(status, "ErrorMessage"));
			// A name that climbs out of the folder produces neither the package nor a policy file
			// next to Dir.
			Assert.False(File.Exists(vpn));
			Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(Dir), "escape.pol")));

			// A CA whose PEM body does not decode, and a VPC file that cannot be read, are errors.
			string badCA = Settings("badca.xml", "POLICY_NAME", "BadCA", "wizCAGB", "1", "wizCAFormatCB", "BIN",
				"wizCADataTB", Write("bad.pem", "-----BEGIN CERTIFICATE-----\nnot*base64\n-----END CERTIFICATE-----\n"));
			// The failed CA step leaves no package file behind.
			Assert.False(File.Exists(Generate(badCA, "badca.vpn")));
			Assert.Equal("1", Value(Load(badCA), "ErrorCode"));
			// PKCS#12 with no bundle and a VPC path to a file that does not exist fails, and the
			// message names the file.
			string noVPC = Settings("novpc.xml", "POLICY_NAME", "NoVPC", "wizPKCS12GB", "1",
				"PKCS_FILE_PATH", "", "VPC_FILE_PATH", Path.Combine(Dir, "missing.vpc"));
			Assert.False(File.Exists(Generate(noVPC, "novpc.vpn")));
			Assert.Equal("1", Value(Load(noVPC), "ErrorCode"));
			Assert.Contains("missing.vpc", Value(Load(noVPC), "ErrorMessage"));

			// An unreadable package shows the message box and gives the XML of an empty policy.
			XmlDocument opened = Open(Write("broken.vpn", "not a zip"));
			// The empty policy still reports the default IKEv1 main mode.
			Assert.Equal("", Value(opened, "POLICY_NAME"));
			Assert.Equal("IKEv1 main", Value(opened, "IKE_MODE"));
		}

		[Fact]
		public void Job7_ClearTempDirectoryEmptiesTemp()
		{
			// Generating and opening leaves files in the temp folder under Dir, so there is
			// something to clear.
			Open(Generate(Settings("settings.xml", Wizard)));
			string temp = Path.Combine(Dir, "temp");
			Assert.NotEmpty(Directory.GetFiles(temp));

			// ClearTempDirectory returns 1, deletes the files and keeps the folder.
			Assert.Equal(1, Engine.DataHandler.ClearTempDirectory(""));
			Assert.True(Directory.Exists(temp));
			Assert.Empty(Directory.GetFiles(temp));
		}
	}
}
