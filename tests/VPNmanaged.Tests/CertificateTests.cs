/*
 * Checks how certificate files are handled: how CertManager tells PEM from DER and converts PEM to
 * DER, how PolicyManager names the copies it keeps under DataHandler.TempDir, and how those copies
 * come back when a package is opened. Each test writes its input files into the WorkFolder's Dir
 * and compares the results byte for byte against the same random DER content built in the
 * constructor. Expected copy names carry a number that counts up across CA and intermediate CA
 * entries.
 */
using System;
using System.IO;
using Engine;
using VPNPolicyTool.Policy;
using Xunit;

namespace VPNmanaged.Tests
{
	/// <summary>
	/// Certificate files: CertManager and the unpacking of DataHandler.
	/// </summary>
	public class CertificateTests : WorkFolder
	{
		/// <summary>
		/// Random DER content that every helper writes: 120 bytes, which encode to 160 Base64
		/// characters.
		/// </summary>
		private readonly byte[] myDer = new byte[120];
		private readonly PolicyManager myManager;

		public CertificateTests()
		{
			new Random(7).NextBytes(myDer);
			// Puts a newline byte inside the binary data, so the byte-for-byte checks also catch
			// any conversion that treats DER content as lines of text.
			myDer[10] = (byte)'\n';
			myManager = new PolicyManager();
		}

		/// <summary>
		/// Writes myDer as a PEM file, with the 160-character body split after 64 characters, so
		/// the decoder has to join a 64-character line and a 96-character line.
		/// </summary>
		private string Pem(string name)
		{
			string body = Convert.ToBase64String(myDer);
			return Write(name, "-----BEGIN CERTIFICATE-----\n" + body.Substring(0, 64) + "\n" + body.Substring(64) +
				"\n-----END CERTIFICATE-----\n");
		}

		private string Der(string name)
		{
			string path = Path.Combine(Dir, name);
			File.WriteAllBytes(path, myDer);
			return path;
		}

		/// <summary>
		/// Expected paths are joined with a backslash, the same way the code under test names its
		/// copies in the temp folder.
		/// </summary>
		private string Temp(string name)
		{
			return DataHandler.TempDir + @"\" + name;
		}

		[Fact]
		public void PEMIsToldFromDERAndConvertedToTheSameBytes()
		{
			Assert.False(CertManager.IsDerFormat(Pem("a.pem")));
			Assert.True(CertManager.IsDerFormat(Der("a.der")));
			// A file that does not exist still counts as DER.
			Assert.True(CertManager.IsDerFormat(Path.Combine(Dir, "missing.cer")));
			// The header does not have to be on the first line: a file that holds it anywhere
			// reads as PEM.
			Assert.False(CertManager.IsDerFormat(Write("twice.pem", "junk\n-----BEGIN CERTIFICATE-----\n")));

			// Only the file name of the second argument is kept, and the converted copy is placed
			// in the temp folder whatever folder is given.
			string converted = CertManager.ConvertPEMtoDER(Pem("b.pem"), @"c:\elsewhere\b.cer");
			Assert.Equal(Temp("b.cer"), converted);
			Assert.Equal(myDer, File.ReadAllBytes(converted));
		}

		[Fact]
		public void CAAndIntermediateCANamesShareOneCounterAndDefaultsKeepNoPath()
		{
			// Names count up across CA and intermediate CA entries: root gets 1, second gets 2 and
			// the intermediate CA gets 3, with -ca- or -ica- before the number.
			myManager.ParameterModified(CommonDefinition.ParameterType.CA_CERT, "", 0, CommonDefinition.CA_FORMAT_BIN, Der("root.cer"));
			myManager.ParameterModified(CommonDefinition.ParameterType.CA_CERT, "", 1, CommonDefinition.CA_FORMAT_BIN, Pem("second.cer"));
			myManager.ParameterModified(CommonDefinition.ParameterType.IM_CA_CERT, "", 0, Pem("inter.pem"));

			// CA_CERT_PATH gives the full temp path, while CA_DATA gives only the bare file name.
			Assert.Equal(Temp("root-ca-1.cer"), myManager.GetParameter(CommonDefinition.ParameterType.CA_CERT, CommonDefinition.CA_CERT_PATH, 0));
			Assert.Equal("root-ca-1.cer", myManager.GetParameter(CommonDefinition.ParameterType.CA_CERT, CommonDefinition.CA_DATA, 0));
			// PEM content stored under a .cer name keeps its .cer extension.
			Assert.Equal("second-ca-2.cer", myManager.GetParameter(CommonDefinition.ParameterType.CA_CERT, CommonDefinition.CA_DATA, 1));
			Assert.Equal(Temp("inter-ica-3.pem"), myManager.GetParameter(CommonDefinition.ParameterType.IM_CA_CERT, "", 0));
			// The intermediate CA copy keeps the .pem extension of its source, but it holds the
			// converted DER bytes.
			Assert.Equal(myDer, File.ReadAllBytes(Temp("inter-ica-3.pem")));

			// Default names keep no path, so nothing is packed for them.
			VPNPolicy policy = new VPNPolicy();
			// Sets an empty CA file name and the default user certificate name directly on a fresh
			// policy.
			CertManager.ModifyCACertInfo(policy, 0, CommonDefinition.CA_FORMAT_BIN, "");
			CertManager.ModifyUserCertInfo(policy, CommonDefinition.USER_CERT_DATA, 0, CommonDefinition.USER_CERT_DEFAULT_NAME);
			System.Collections.ArrayList files = new System.Collections.ArrayList();
			CertManager.GetCACertPaths(policy, ref files);
			CertManager.GetUserCertPaths(policy, ref files);
			// Three entries come back, two empty strings and one null, and none of them is a file
			// path.
			Assert.Equal(new object[] { "", "", null }, files.ToArray());
			Assert.Equal(CommonDefinition.USER_CERT_DEFAULT_NAME, CertManager.GetUserCertInfoParameter(policy, CommonDefinition.USER_CERT_PATH, 0));
		}

		[Fact]
		public void PEMPKCS12GetsADERCopy()
		{
			// PEM content under a .p12 name gets a DER copy with -der added before the extension,
			// and the parameter then points to that copy.
			myManager.ParameterModified(CommonDefinition.ParameterType.PKCS, "", 0, Pem("bundle.p12"));
			Assert.Equal(Temp("bundle-der.p12"), myManager.GetParameter(CommonDefinition.ParameterType.PKCS, "", 0));
			Assert.Equal(myDer, File.ReadAllBytes(Temp("bundle-der.p12")));

			string der = Der("plain.p12");
			// A file that is already DER is used where it is, and no copy is made.
			myManager.ParameterModified(CommonDefinition.ParameterType.PKCS, "", 0, der);
			Assert.Equal(der, myManager.GetParameter(CommonDefinition.ParameterType.PKCS, "", 0));
		}

		[Fact]
		public void OpenLinksUnpackedFilesByNameAndTheRestBecomeIntermediateCAs()
		{
			// Sets the name and the default parameters before the certificates, so the certificate
			// entries are added to a complete default policy.
			myManager.ParameterModified(CommonDefinition.ParameterType.POLICY_NAME, "", 0, "Certs");
			myManager.SetDefaultParameters();
			myManager.ParameterModified(CommonDefinition.ParameterType.CA_CERT, "", 0, CommonDefinition.CA_FORMAT_BIN, Der("root.cer"));
			myManager.ParameterModified(CommonDefinition.ParameterType.IM_CA_CERT, "", 0, Der("inter.cer"));
			myManager.ParameterModified(CommonDefinition.ParameterType.USER_CERT, CommonDefinition.USER_CERT_DATA, 0, Der("me.cer"));
			myManager.ParameterModified(CommonDefinition.ParameterType.USER_CERT, CommonDefinition.PRIVATE_KEY_DATA, 0, Der("me.key"));
			string vpn = Path.Combine(Dir, "certs.vpn");
			myManager.GenerateVPNPolicy(vpn);
			// Deleting the temp folder ensures that every file checked below comes from the
			// package and not from copies left over by the generate step.
			Directory.Delete(DataHandler.TempDir, true);

			PolicyManager opened = new PolicyManager();
			// The opened policy points at unpacked files under the same names they were packed
			// with.
			Assert.True(opened.loadVPNPolicy(vpn));
			Assert.Equal(Temp("root-ca-1.cer"), opened.GetParameter(CommonDefinition.ParameterType.CA_CERT, CommonDefinition.CA_CERT_PATH, 0));
			Assert.Equal(Temp("me-user-1.cer"), opened.GetParameter(CommonDefinition.ParameterType.USER_CERT, CommonDefinition.USER_CERT_PATH, 0));
			Assert.Equal(Temp("me-user-1.key"), opened.GetParameter(CommonDefinition.ParameterType.USER_CERT, CommonDefinition.PRIVATE_KEY_PATH, 0));
			// The intermediate CA keeps number 2, which it got after the root CA's 1 when the
			// policy was generated.
			Assert.Equal(1, opened.GetParameterCount(CommonDefinition.ParameterType.IM_CA_CERT));
			Assert.Equal(Temp("inter-ica-2.cer"), opened.GetParameter(CommonDefinition.ParameterType.IM_CA_CERT, "", 0));
			Assert.Equal(myDer, File.ReadAllBytes(Temp("inter-ica-2.cer")));
		}
	}
}
