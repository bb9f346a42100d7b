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
			Assert.Contains("[INFO]\nOffice\n[POLICY]\nsa Office_", pol.Replace("\r", ""));
			Assert.Matches(@"sa Office_\d+ = \{\r?\nesp\r?\n(.*\r?\n)*\}\r?\n", pol);
			Assert.Matches(@"remote 0\.0\.0\.0 0\.0\.0\.0 = \{ Office_\d+\(203\.0\.113\.10\) \}", pol);
			Assert.Contains("inbound = { }", pol);
			Assert.Contains("outbound = { }", pol);
			Assert.Contains("HTTP_PROXY: 198.51.100.7:8080", pol);
			Assert.Contains("[IKE]", pol);
			Assert.Contains("KEY: 10 s3cret-key", pol);
			Assert.Contains("AUTH_METHOD: PRE-SHARED", pol);
			Assert.Contains("[POLICYNAME]\nOffice", Entry(vpn, "Office.pin").Replace("\r", ""));

			XmlDocument status = Load(settings);
			Assert.Equal("0", Value(status, "ErrorCode"));
			Assert.Equal("Parsed successfully", Value(status, "ErrorMessage"));
		}

		[Fact]
		public void Job4_OpenWritesTheValuesBack()
		{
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
			string malformed = Write("bad.xml", "<VPN><POLICY_NAME>x</VPN>");
			Generate(malformed);
			XmlDocument status = Load(malformed);
			Assert.Equal("1", Value(status, "ErrorCode"));
			Assert.Contains("POLICY_NAME", Value(status, "ErrorMessage"));

			string[] outside = (string[])Wizard.Clone();
			outside[1] = "../escape";
			string settings = Settings("outside.xml", outside);
			string vpn = Generate(settings);
			status = Load(settings);
			Assert.Equal("1", Value(status, "ErrorCode"));
			Assert.StartsWith("Invalid policy name: ", Value(status, "ErrorMessage"));
			Assert.False(File.Exists(vpn));
			Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(Dir), "escape.pol")));

			// An unreadable package shows the message box and gives the XML of an empty policy.
			XmlDocument opened = Open(Write("broken.vpn", "not a zip"));
			Assert.Equal("", Value(opened, "POLICY_NAME"));
			Assert.Equal("IKEv1 main", Value(opened, "IKE_MODE"));
		}

		[Fact]
		public void Job7_ClearTempDirectoryEmptiesTemp()
		{
			Open(Generate(Settings("settings.xml", Wizard)));
			string temp = Path.Combine(Dir, "temp");
			Assert.NotEmpty(Directory.GetFiles(temp));

			Assert.Equal(1, Engine.DataHandler.ClearTempDirectory(""));
			Assert.True(Directory.Exists(temp));
			Assert.Empty(Directory.GetFiles(temp));
		}
	}
}
