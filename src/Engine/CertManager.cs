/*
 * Keeps the CA and user certificate entries of a VPNPolicy and a process-wide list of intermediate
 * CA files, turning user-chosen certificate files into DER copies under DataHandler.TempDir before
 * their paths are stored. The modify methods first ask IsDerFormat: PEM input goes through
 * ConvertPEMtoDER, and DER input that does not already carry a generated numbered name goes
 * through DataHandler's temp-copy helpers. The static counter myCAIndex is shared by CA and
 * intermediate CA naming, so successive copies get distinct numbered names. The Update...Path
 * methods later match stored file names back to full paths, and the Get...Names and Get...Paths
 * methods collect the BIN-format entries.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;
using VPNPolicyTool.Policy;

namespace Engine
{
	internal class CertManager
	{
		private const string BASE64FILE_BG_HDR = "-----BEGIN";
		private const string BASE64FILE_END_HDR = "-----END";

		#region "File Handling"

		/// <summary>
		/// Shared by ModifyCACertInfo and ModifyICACert and incremented after each use, so the
		/// first copied file gets suffix 1, the next 2, and so on for the life of the process.
		/// </summary>
		internal static int myCAIndex = 1;
		/// <summary>
		/// Intermediate CA file paths kept apart from any VPNPolicy; being static, they persist
		/// across policies until ClearICAs empties them.
		/// </summary>
		internal static ArrayList myIntermediateCAs = new ArrayList(4);

		/// <summary>
		/// Returns an empty string for an index past the end. CA_CERT_PATH gives the stored path
		/// only when one is set, and otherwise, like any name other than CA_FORMAT, falls back to
		/// Data.
		/// </summary>
		internal static string GetCACertInfoParameter(VPNPolicy policy, string paramName, int index)
		{
			if (index>= policy.CACerts.Count)
				return "";
			CACertInfo caCert = (CACertInfo) policy.CACerts[index];
			if (paramName == CommonDefinition.CA_FORMAT)
				return caCert.Format;
			else if ((paramName == CommonDefinition.CA_CERT_PATH)&&(caCert.CertPath.Length!=0))
			{
      return caCert.CertPath;
			}
			else
				return caCert.Data;
		}

		// this should be called after user select the ca certs
		// file should be placed in the dir
		// file should be in der format
		// if in pem we should convert
		internal static void ModifyCACertInfo(VPNPolicy policy, int index, string format, string data)
		{
			if (data != CommonDefinition.CA_DEFAULT_DATA)
			{
				bool indexed = false;
				string fileName = Path.GetFileNameWithoutExtension(data);
				// Anchored at the end, so only names ending in CA_DEFAULT_PREFIX followed by one
				// or more digits match.
				string prefix = CommonDefinition.CA_DEFAULT_PREFIX + "\\d+$";
				System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(fileName, prefix);
				// Treated as already indexed only for BIN format with a matching name and a data
				// string exactly 8 characters long; such input skips conversion and copying and is
				// stored as given.
				if (((format == CommonDefinition.CA_FORMAT_BIN) && (m.Success)) && ((data.Length == 8))) 
					indexed = true;
				
				if ((format == CommonDefinition.CA_FORMAT_BIN) && (!indexed))
				{
					// IsDerFormat reports unopenable paths as DER, so a missing file or an empty
					// string goes to the else branch rather than to conversion.
					if (!IsDerFormat(data))
					{
						// Example: ca.pem with counter 3 becomes a DER file named ca +
						// CA_DEFAULT_NAME + 3 + .pem in the temp dir, and the counter moves to 4.
						data = ConvertPEMtoDER(data, Path.GetFileNameWithoutExtension(data) + 
							CommonDefinition.CA_DEFAULT_NAME + myCAIndex++ + Path.GetExtension(data));
					}
					else if (!m.Success)
					{
						// updating that only incase of correct data format
						if (data != "")
						{
							// DER input whose name lacks the numbered suffix is copied by
							// DataHandler.CreateTempCA under a new numbered name, and the returned
							// value replaces data.
							data = DataHandler.CreateTempCA(data, fileName + 
								CommonDefinition.CA_DEFAULT_NAME + myCAIndex++ + Path.GetExtension(data));
						}
						else
						{
							// Reached for an empty string, which IsDerFormat calls DER because it
							// cannot be opened.
							data = CommonDefinition.CA_DEFAULT_DATA;
						}
					}
				}
			}
			// An index at or past the end appends a new entry, so passing Count adds a CA.
			if (index < policy.CACerts.Count)
			{
				// simple modify
				CACertInfo temp = (CACertInfo) policy.CACerts[index];
				temp.Format = format;
				temp.Data = data;
			}
			else
			{
				// add new entry
				policy.CACerts.Add(new CACertInfo(format, data));
			}
		}

		/// <summary>
		/// The index must lie within CACerts; unlike RemoveUserCert there is no check, so
		/// ArrayList.RemoveAt throws otherwise.
		/// </summary>
		internal static void RemoveCACert(VPNPolicy policy, int index)
		{
			policy.CACerts.RemoveAt(index);
		}

		internal static string[] GetCACertFormats()
		{
			string[] list = new string[4];
			list[0] = CommonDefinition.CA_FORMAT_BIN;
			list[1] = CommonDefinition.CA_FORMAT_NAME;
			list[2] = CommonDefinition.CA_FORMAT_KEYID;
			list[3] = CommonDefinition.CA_FORMAT_APPLUID;
			return list;
		}

		public static string[] GetPrivateKeyLengths()
		{
			string[] list = new string[2];
			list[0] = CommonDefinition.PRIVATE_KEY_LENGTH_1024;
			list[1] = CommonDefinition.PRIVATE_KEY_LENGTH_2048;
			return list;
		}

		internal static void AddUserCertInfo(VPNPolicy policy)
		{
			policy.UserCerts.Add(new UserCertInfo());
		}

		internal static void RemoveUserCert(VPNPolicy policy, int index)
		{
			if (index < policy.UserCerts.Count)
				policy.UserCerts.RemoveAt(index);
		}

		internal static void RemoveAllCerts(VPNPolicy policy)
		{
			policy.CACerts.Clear();
			policy.UserCerts.Clear();
		}

		internal static void RemoveAllUserCerts(VPNPolicy policy)
		{
			policy.UserCerts.Clear();
		}

		/// <summary>
		/// Updates the entry at index or, for an index past the end, appends one. Setting a new
		/// cert or key file clears the name-based parameters, while setting RFC822 name, key length
		/// or subject DN clears the file-based ones, so an entry holds one style or the other;
		/// UserCertInfo.SetParameter then does its own clearing as well.
		/// </summary>
		internal static void ModifyUserCertInfo(VPNPolicy policy, string paramName, int index, string value)
		{
			if (index < policy.UserCerts.Count)
			{
				// simple modify
				UserCertInfo temp = (UserCertInfo) policy.UserCerts[index];
				// PEM conversion is skipped when policy.PKCS12FilePath is non-empty or the value
				// is empty.
				if ((paramName == CommonDefinition.USER_CERT_DATA) &&
					(value != "") && (policy.PKCS12FilePath == "") && (!IsDerFormat(value)))
				{
					// The DER copy is named from the whole source path plus CER_FILE;
					// ConvertPEMtoDER keeps only the file name part when placing it in the temp
					// dir.
					value = ConvertPEMtoDER(value, value + CommonDefinition.CER_FILE);
				}
				// Only a changed cert path triggers clearing and copying; setting the same path
				// again goes straight to SetParameter.
				if((paramName == CommonDefinition.USER_CERT_DATA) &&
					(temp.CertPath != value))
				{
					// to clear the higher order temp filenames 
					RemoveNonBINParams(temp);
					// to handle the temp file names
					if (!value.EndsWith(CommonDefinition.USER_CERT_DEFAULT_NAME))
					{
						// Values already ending in the default name are kept; others are replaced
						// through the ref argument by DataHandler's temp copy.
						DataHandler.CreateTempUserCert(ref value);
					}
				}
				else if((paramName == CommonDefinition.PRIVATE_KEY_DATA) &&
					(temp.KeyPath != value))
				{
					// to clear the higher order temp filenames 
					RemoveNonBINParams(temp);
					// to handle the temp file names
					if (!value.EndsWith(CommonDefinition.PRIVATE_KEY_DEFAULT_NAME))
					{
						DataHandler.CreateTempPrivateKey(ref value);
					}
				}
				else if((paramName == CommonDefinition.USER_CERT_RFC822NAME) ||
					(paramName == CommonDefinition.PRIVATE_KEY_LENGTH) ||
					(paramName == CommonDefinition.USER_CERT_SUBJ_DN))
				{
					// to clear the BIN FORMAT based params
					removeBINParams(temp);
				}

				// SetParameter stores only the file name part under the data key and keeps the
				// full path in CertPath or KeyPath.
				temp.SetParameter(paramName, value);
			}
			else
			{
				// add new entry
				UserCertInfo certInfo = new UserCertInfo();
				// A new entry has nothing to clear, so only conversion and temp copying apply
				// here.
				if ((paramName == CommonDefinition.USER_CERT_DATA) &&
					(value != "") && (policy.PKCS12FilePath == "") && (!IsDerFormat(value)))
				{
					value = ConvertPEMtoDER(value, value + CommonDefinition.CER_FILE);
				}
				if(paramName == CommonDefinition.USER_CERT_DATA)
				{
					// to handle the temp file names
					if (!value.EndsWith(CommonDefinition.USER_CERT_DEFAULT_NAME))
					{
						DataHandler.CreateTempUserCert(ref value);
					}
				}
				else if(paramName == CommonDefinition.PRIVATE_KEY_DATA)
				{
					// to handle the temp file names
					if (!value.EndsWith(CommonDefinition.PRIVATE_KEY_DEFAULT_NAME))
					{
						DataHandler.CreateTempPrivateKey(ref value);
					}
				}
				certInfo.SetParameter(paramName, value);
				policy.UserCerts.Add(certInfo);
			}
		}

		/// <summary>
		/// Clears the cert and key data keys and both full paths; the format keys are not touched
		/// here.
		/// </summary>
		private static void removeBINParams(UserCertInfo cert)
		{
			cert.RemoveParameter(CommonDefinition.USER_CERT_DATA);
			cert.CertPath = "";
			cert.RemoveParameter(CommonDefinition.PRIVATE_KEY_DATA);
			cert.KeyPath = "";
		}

		private static void RemoveNonBINParams(UserCertInfo cert)
		{
			cert.RemoveParameter(CommonDefinition.USER_CERT_RFC822NAME);
			cert.RemoveParameter(CommonDefinition.PRIVATE_KEY_LENGTH);
			cert.RemoveParameter(CommonDefinition.USER_CERT_SUBJ_DN);
		}

		/// <summary>
		/// Returns null for an out-of-range index, not the empty string the CA getter uses. A path
		/// request returns the stored full path when set and otherwise the file name kept under the
		/// matching data key.
		/// </summary>
		internal static string GetUserCertInfoParameter(VPNPolicy policy, string paramName, int index)
		{
			if ( index >= policy.UserCerts.Count)
				return null;
			UserCertInfo userCert = (UserCertInfo) policy.UserCerts[index];
			if (paramName == CommonDefinition.USER_CERT_PATH)
			{
				string certPath = userCert.CertPath;
				if (certPath != "")
					return certPath;
				else
				{
					paramName = CommonDefinition.USER_CERT_DATA;
				}
			}
			else if (paramName == CommonDefinition.PRIVATE_KEY_PATH)
			{
				string keyPath = userCert.KeyPath;
				if (keyPath != "")
					return keyPath;
				else
					paramName = CommonDefinition.PRIVATE_KEY_DATA;
			}
			return userCert.GetParameter(paramName);
		}

		/// <summary>
		/// Appends to the caller's list rather than replacing it; only BIN-format CAs add one path
		/// each.
		/// </summary>
		internal static void GetCACertPaths(VPNPolicy policy, ref ArrayList files)
		{
			// add all the BIN format CA certs to the list
			foreach(CACertInfo cert in policy.CACerts)
			{
				if (cert.Format == CommonDefinition.CA_FORMAT_BIN)
				{
					files.Add(cert.CertPath);

				}
			}
		}

		/// <summary>
		/// Adds two entries per BIN-format user cert, cert path then key path.
		/// </summary>
		internal static void GetUserCertPaths(VPNPolicy policy, ref ArrayList files)
		{
			foreach(UserCertInfo cert in policy.UserCerts)
			{
				if(cert.GetParameter(CommonDefinition.USER_CERT_FORMAT) == CommonDefinition.USER_CERT_FORMAT_BIN)
				{
					files.Add(cert.CertPath);
					files.Add(cert.KeyPath);
				}
			}
		}

		/// <summary>
		/// Matches on file name only: for dir\ca1.der, every CA whose Data is ca1.der receives the
		/// full path.
		/// </summary>
		internal static void UpdateCACertPath(VPNPolicy policy, string certPath)
		{
			string fileName = System.IO.Path.GetFileName(certPath);

			foreach(CACertInfo cert in policy.CACerts)
			{
				if (cert.Data == fileName)
				{
					cert.CertPath = certPath;
				}
			}
		}

		internal static void UpdateUserCertPath(VPNPolicy policy, string certPath)
		{
			string fileName = System.IO.Path.GetFileName(certPath);

			foreach(UserCertInfo cert in policy.UserCerts)
			{
				if (cert.GetParameter(CommonDefinition.USER_CERT_DATA) == fileName)
				{
					cert.CertPath = certPath;
				}
			}
		}

		/// <summary>
		/// Matches the key's stored file name against the file name of keyPath, setting KeyPath on
		/// each match.
		/// </summary>
		internal static void UpdatePrivateKeyPath(VPNPolicy policy, string keyPath)
		{
			string fileName = System.IO.Path.GetFileName(keyPath);

			foreach(UserCertInfo cert in policy.UserCerts)
			{
				if (cert.GetParameter(CommonDefinition.PRIVATE_KEY_DATA) == fileName)
				{
					cert.KeyPath = keyPath;
				}
			}
		}

		/// <summary>
		/// Filters and orders like GetCACertPaths, so the two lists line up entry for entry.
		/// </summary>
		internal static ArrayList GetCACertNames(ref VPNPolicy policy)
		{
			ArrayList retList = new ArrayList();
			// add all the BIN format CA certs to the list
			foreach(CACertInfo cert in policy.CACerts)
			{
				if (cert.Format == CommonDefinition.CA_FORMAT_BIN)
				{
          retList.Add(cert.Data);
				}
			}
			return retList;
		}

		internal static ArrayList GetUserCertNames(ref VPNPolicy policy)
		{
			ArrayList retList = new ArrayList();
			foreach(UserCertInfo cert in policy.UserCerts)
			{
				if (cert.GetParameter(CommonDefinition.USER_CERT_FORMAT) == CommonDefinition.USER_CERT_FORMAT_BIN)
				{
					retList.Add(cert.GetParameter(CommonDefinition.USER_CERT_DATA));
				}
			}
			return retList;
		}

		/// <summary>
		/// Filters on PRIVATE_KEY_FORMAT, whereas GetUserCertNames filters on USER_CERT_FORMAT, so
		/// the two lists can differ in length.
		/// </summary>
		internal static ArrayList GetPrivateKeyNames(ref VPNPolicy policy)
		{
			ArrayList retList = new ArrayList();
			foreach(UserCertInfo cert in policy.UserCerts)
			{
				if (cert.GetParameter(CommonDefinition.PRIVATE_KEY_FORMAT) == CommonDefinition.PRIVATE_KEY_FORMAT_BIN)
				{
					retList.Add(cert.GetParameter(CommonDefinition.PRIVATE_KEY_DATA));
				}
			}
			return retList;
		}

		// PEM to DER conversion
		internal static string ConvertPEMtoDER(string pemFilePath, string aDerFileName)
		{
			// The Base64 body is staged inside a Base64 element of output.xml in the temp dir so
			// that XmlTextReader.ReadBase64 can decode it in chunks; output.xml is overwritten on
			// each call.
			string derFilePath = DataHandler.TempDir + @"\" + Path.GetFileName(aDerFileName);
			if (!System.IO.Directory.Exists(DataHandler.TempDir))
			{
				Directory.CreateDirectory(DataHandler.TempDir);
			}
			using(XmlWriter writer = XmlWriter.Create(DataHandler.TempDir + @"\output.xml"))
      {
				writer.WriteStartElement("Base64");
				StreamReader pemFile = File.OpenText(pemFilePath);
				string line = "";
				// not writing the headers
				while(((line = pemFile.ReadLine()) != null)&&
					(!line.StartsWith(BASE64FILE_BG_HDR)))
				{
				}
				// The first loop consumes lines up to and including the first BEGIN line; this one
				// copies lines until END, so only the first block is taken, and a file with no
				// BEGIN line yields an empty DER file.
				while(((line = pemFile.ReadLine()) != null)&&
					(!line.StartsWith(BASE64FILE_END_HDR)))
				{
					writer.WriteString(line);
				}
				pemFile.Close();
				writer.WriteEndElement();
				writer.Flush();
			}

			using(XmlTextReader reader = new XmlTextReader(DataHandler.TempDir + @"\output.xml"))
			{
				while (reader.Read())
				{
					if ("Base64" == reader.Name)
					{
						break;
					}
				}
				int read = 0;
				byte[] buf = new byte[1000];
				FileInfo file = new FileInfo(derFilePath);
				// Deleting first lets FileMode.CreateNew succeed when a file of that name already
				// exists; FileInfo.Delete does nothing if there is none.
				file.Delete();
				FileStream fs = new FileStream(derFilePath, FileMode.CreateNew);
				BinaryWriter w = new BinaryWriter(fs);
				// Process all the Base64 Text blocks in the XML document
				do 
				{
					// Decodes at most 50 bytes per call into the 1000-byte buffer; the loop ends
					// once the reader has moved past the Base64 element.
					read = reader.ReadBase64(buf,0,50);
					for(int i = 0; i < read; i++)
					{
						w.Write(buf[i]);
					}
				} while (reader.Name == "Base64");
				w.Close();
				fs.Close();
			}
			return derFilePath;
		}		

		// File format verification
		internal static bool IsDerFormat(string cert)
		{
			// A file that cannot be opened counts as DER, and one whose first line starts with
			// BEGIN counts as PEM. A first line without it still means PEM if the second line
			// starts with BEGIN, as with a one-line label above the block. A read failure, such as
			// ReadLine returning null at end of file, shows an error box and returns the result
			// reached so far: false for an empty file, true for a one-line file.
			StreamReader pemFile = null;
			try
			{
				pemFile = File.OpenText(cert);
			}
			catch (Exception)
			{
				return true;
			}
			bool result = false;
			// assume der format for a file
			try
			{
				if (!pemFile.ReadLine().StartsWith(BASE64FILE_BG_HDR))
				{
					result = true; // got first line as it is
					// check the second line also, if it is --begin-- again then it is pem
					if (pemFile.ReadLine().StartsWith(BASE64FILE_BG_HDR))
					{
						result = false;
					}
				}
				else
				{
					result = false;
				}
				pemFile.Close();
			}
			catch (Exception)
			{
				APIDLL.ShowMessage(0, ".p12 is not valid certificate", "Error", 0);
			}
			return result;
		}
		#endregion

		#region "Intermediate CA"

		/// <summary>
		/// An index past the end removes nothing.
		/// </summary>
		internal static void RemoveIMCACert(int index)
		{
			if (myIntermediateCAs.Count > index)
				myIntermediateCAs.RemoveAt(index);
		}

		/// <summary>
		/// Uses the same conversion and numbering as ModifyCACertInfo, with the ICA name and prefix
		/// but without the BIN or length checks. An index at or past Count appends.
		/// </summary>
		internal static void ModifyICACert(int index, string iCA)
		{
			if (!IsDerFormat(iCA))
      {
				iCA = ConvertPEMtoDER(iCA, Path.GetFileNameWithoutExtension(iCA) + CommonDefinition.ICA_DEFAULT_NAME + myCAIndex++ + Path.GetExtension(iCA));
			}
			else
			{
				string fileName = Path.GetFileNameWithoutExtension(iCA);
				string prefix = CommonDefinition.ICA_DEFAULT_PREFIX + "\\d+$";
				System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(fileName, prefix);
				if (!m.Success)
				{
					iCA = DataHandler.CreateTempCA(iCA, Path.GetFileNameWithoutExtension(iCA) + CommonDefinition.ICA_DEFAULT_NAME + myCAIndex++ + Path.GetExtension(iCA));
				}
			}
			if (myIntermediateCAs.Count > index)
			{
				myIntermediateCAs[index] = iCA;
			}
			else
			{
				myIntermediateCAs.Add(iCA);
			}
		}
		internal static int GetICACertCount()
		{
			return myIntermediateCAs.Count;
		}

		internal static string GetIMCACertPath(int index)
		{
			if (myIntermediateCAs.Count > index)
				return (string)myIntermediateCAs[index];
			return "";
		}
		
		/// <summary>
		/// Appends to the caller's list in insertion order.
		/// </summary>
		internal static void GetICACertPaths(ref ArrayList files)
		{
			foreach(string name in myIntermediateCAs)
			{
				files.Add(name);
			}
		}

		internal static void ClearICAs()
		{
			myIntermediateCAs.Clear();
		}
		#endregion

    /// <summary>
    /// Returns the path unchanged when empty or judged DER; a PEM file is converted, e.g. key.p12
    /// becomes key-der.p12 in the temp dir.
    /// </summary>
    internal static string ModifyPKCS12Info(string PKCS12FilePath)
    {
      if((PKCS12FilePath != "")&&(!IsDerFormat(PKCS12FilePath)))
      {
        PKCS12FilePath = ConvertPEMtoDER(PKCS12FilePath, Path.GetFileNameWithoutExtension(PKCS12FilePath) +
          "-der" + Path.GetExtension(PKCS12FilePath));
      }
      return PKCS12FilePath;
    }

	}
}
