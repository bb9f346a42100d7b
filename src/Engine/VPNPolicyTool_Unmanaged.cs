/*
 * Moves VPN policies between in-memory VPNPolicy objects and files on disk. CreateTempFiles writes
 * a policy's text and info content as two sibling files and records their paths so that
 * DeleteTempFiles can remove them later. ReadPolicyFromFile loads either a plain policy file or a
 * zip archive; DecompressVPNFile unpacks the archive into a shared temp directory and hands each
 * entry to the policy or to CertManager. CompressFile builds such an archive from a list of files.
 * The static temp directory is set by the constructor, so a DataHandler must be constructed before
 * the static helpers that copy certificates and keys into that directory are used.
 */
using System.Runtime.InteropServices; 

namespace Engine
{
	public class DataHandler
	{	

        /// <summary>
        /// Both paths are recorded by writeToFile as CreateTempFiles writes its two files, and they
        /// are what DeleteTempFiles removes, so DeleteTempFiles depends on CreateTempFiles having
        /// run first.
        /// </summary>
        public string polFilePath;
        public string pinFilePath;
        private string myGatewayProfilesDir;
        /// <summary>
        /// Static, so every instance and the static certificate helpers share it. Each construction
        /// resets it from the working directory current at that moment.
        /// </summary>
        private static string TempDirectory;

        public DataHandler()
        {
            TempDirectory = System.Environment.CurrentDirectory + @"\temp";
            // The gateway profiles folder is the GatewayProfiles subfolder of the working
            // directory when that subfolder exists, and the working directory itself otherwise.
            myGatewayProfilesDir = System.Environment.CurrentDirectory;
            if (System.IO.Directory.Exists(myGatewayProfilesDir + @"\GatewayProfiles"))
            {
                myGatewayProfilesDir += @"\GatewayProfiles";
            }
        }

        internal static int Add(int i, int j)
        {
            return i + j;
        }

        public int Sub(int i, int j)
        {
            return i - j;
        }

		/// <summary>
        /// Create temp files with the specific file name.
        /// </summary>
        /// <param name="policy"></param>
        /// <param name="fileName"> file name </param>
		public string CreateTempFiles(ref VPNPolicyTool.Policy.VPNPolicy policy,string fileName)
		{
			// fileName is used only for its directory and is returned unchanged. Example:
			// 'C:\out\a.vpn' with policy name 'Office' writes 'C:\out\Office' plus the policy
			// suffix and 'C:\out\Office' plus the info suffix.
			string folder = System.IO.Path.GetDirectoryName(fileName) + "\\";
            // PathInFolder checks each name before anything is written, so a policy name that
            // resolves outside the folder throws before either file exists.
            writeToFile(policy.GetPolicyFileContent(), PathInFolder(folder, policy.PolicyName + CommonDefinition.POL_FILE));
            writeToFile(policy.GetInfoFileContent(), PathInFolder(folder, policy.PolicyName + CommonDefinition.PIN_FILE));
			return fileName;
		}

        /// <summary>
        /// Combine the folder and the file name, making sure the result stays inside the folder.
        /// </summary>
        private static string PathInFolder(string folder, string name)
        {
            string path = folder + name;
            string baseFull = System.IO.Path.GetFullPath(folder);
            // The trailing separator keeps a sibling such as 'C:\out2\x' from passing the prefix
            // test for 'C:\out'.
            if (!baseFull.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                baseFull += System.IO.Path.DirectorySeparatorChar;
            }
            string full = System.IO.Path.GetFullPath(path);
            // Both sides are full paths, so '..' segments are resolved before comparing. Name
            // '..\x' in 'C:\out\' resolves to 'C:\x' and throws, and a name that resolves to the
            // folder itself fails the length test. Case is ignored, and the returned path is the
            // plain concatenation rather than the resolved one.
            if (!full.StartsWith(baseFull, System.StringComparison.OrdinalIgnoreCase)
                || full.Length == baseFull.Length)
            {
                throw new System.ArgumentException("Invalid policy name: " + name);
            }
            return path;
        }
        /// <summary>
        /// write the data string to the file with filepath.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="fileName"></param>
        private void writeToFile(string data, string fileName) 
        {
            // Any existing file is overwritten (append is false) and the text is encoded with code
            // page 28591, ISO-8859-1. WriteLine adds a line break after the data.
            System.IO.StreamWriter sw = new System.IO.StreamWriter(fileName, false, System.Text.Encoding.GetEncoding(28591));
            sw.WriteLine(data);
            sw.Close();
            // The role of the file is decided by its suffix, which is how the two files from
            // CreateTempFiles end up in polFilePath and pinFilePath.
            if (fileName.EndsWith(CommonDefinition.POL_FILE))
            {
                polFilePath = fileName;
            }
            if (fileName.EndsWith(CommonDefinition.PIN_FILE))
            {
                pinFilePath = fileName;
            }
        }

        internal bool ReadPolicyFromFile(ref VPNPolicyTool.Policy.VPNPolicy policy,
            string fileName)
        {
            bool r = false;	//return value, identify the result of reading the gateway VA_Policy data.

            try{	
                // Only the archive and policy-file suffixes are handled; any other name returns
                // false without a message.
                if(fileName.EndsWith(CommonDefinition.VPN_FILE)){
                    r = DecompressVPNFile(fileName,ref policy);
                }//vpn file
                else if(fileName.EndsWith(CommonDefinition.POL_FILE)){
                    // VPNPolicyFactor wraps this stream in a reader it disposes, which also closes
                    // the stream.
                    policy.VPNPolicyFactor(System.IO.File.Open(fileName,System.IO.FileMode.Open));
                    r = true;
                }//policy file
		
            } catch (System.Exception e) {
                APIDLL.ShowMessage(0, e.Message, "Error", 0);
            }
		
            return r;
        }

        internal void DeleteTempFiles()
        {
            System.IO.File.Delete(polFilePath);
            System.IO.File.Delete(pinFilePath);
        }

		/// <summary>
		/// Create a file which is the combine of multiple specific gateway profile files.
		/// </summary>
		/// <param name="fileNames"> file names of the locate the gateway profile files.</param>
		/// <param name="targetFile"> file name of the targe file</param>
		public void CompressFile(System.Collections.ArrayList fileNames,string targetFile)
		{
			ICSharpCode.SharpZipLib.Checksum.Crc32 crc32 = new ICSharpCode.SharpZipLib.Checksum.Crc32();
			ICSharpCode.SharpZipLib.Zip.ZipOutputStream s = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(System.IO.File.Create(targetFile));
			s.SetLevel(6);
			try{
				// Null or empty entries are skipped silently. So are paths with no dot anywhere,
				// and the dot search covers the whole path, not just the file name.
				foreach(string file in fileNames){
					if(file != null && file != ""){
						int index = file.LastIndexOf('.');
						
						if(index != -1){
							System.IO.FileStream fs = System.IO.File.OpenRead(file);				
							byte[] fData = new byte[fs.Length];
							fs.Read(fData,0,fData.Length);
							// Entries are named by file name only, so the archive is flat and two
							// inputs with the same name in different folders give two entries with
							// that name.
							ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(System.IO.Path.GetFileName(file));
							entry.DateTime = System.DateTime.Now;
							entry.Size = fs.Length;
							fs.Close();
							// The CRC is restarted for each file and set on the entry, together
							// with the size, before PutNextEntry writes the header.
							crc32.Reset();
							crc32.Update(fData);
							entry.Crc = crc32.Value;
							s.PutNextEntry(entry);
							s.Write(fData,0,fData.Length);				
						}
					}
				}
				s.Finish();
				s.Close();
			} catch(System.Exception){
				s.Finish();
				s.Close(); 
				System.IO.File.Delete(targetFile);
				throw;
			}
		}// End CompressFile

        
		/// <summary>
		/// Decompress a certain file
		/// </summary>
		/// <param name="sourceFile"> file will be decompressed.</param>
        private bool DecompressVPNFile(string sourceFile, ref VPNPolicyTool.Policy.VPNPolicy policy)
        {
            ICSharpCode.SharpZipLib.Zip.ZipInputStream zipInputStream = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(System.IO.File.Open(sourceFile, System.IO.FileMode.Open));
            ICSharpCode.SharpZipLib.Zip.ZipEntry entry = null;
            System.IO.FileStream streamWriter = null;
            // DataHandler.TempDirectory is only set by the constructor, so an instance must have
            // been created before an archive is unpacked.
            System.IO.Directory.CreateDirectory(DataHandler.TempDirectory);
            System.Collections.ArrayList certFiles = new System.Collections.ArrayList();
            try
            {
                while ((entry = zipInputStream.GetNextEntry()) != null)
                {
                    // Only the entry's file name is kept, so folders in the archive are dropped.
                    // Entries with the same name, and files already in the temp directory, are
                    // overwritten.
                    string tempPath = DataHandler.TempDirectory + @"\" + System.IO.Path.GetFileName(entry.Name);
                    streamWriter = System.IO.File.Create(tempPath);
                    int size = 2048;
                    byte[] data = new byte[2048];
                    while (true)
                    {
                        // Read returns 0 at the end of the current entry, which ends the copy
                        // before GetNextEntry moves to the next entry.
                        size = zipInputStream.Read(data, 0, data.Length);
                        if (size > 0)
                            streamWriter.Write(data, 0, size);
                        else
                            break;
                    }
                    streamWriter.Close();
                    // The suffix decides the role. Policy and info files are parsed at once,
                    // PKCS#12 and VPC files are only remembered by path, certificate and key files
                    // are kept for later, and any other entry is extracted but not referenced.
                    if (tempPath.EndsWith(CommonDefinition.POL_FILE)) {
                        policy.VPNPolicyFactor(System.IO.File.OpenRead(tempPath));
                    } else if (tempPath.EndsWith(CommonDefinition.PIN_FILE)) {
                        policy.GetPolicyInformation(System.IO.File.OpenRead(tempPath));
                    } else if (tempPath.EndsWith(CommonDefinition.PKCS12_FILE)) {
                        policy.PKCS12FilePath = tempPath;
                    } // pkcs12
                    else if (tempPath.EndsWith(CommonDefinition.VPC_FILE))
                    {
                        policy.VPCFilePath = tempPath;
                    } // vpc
                    else if (tempPath.EndsWith(CommonDefinition.CER_FILE)
                        || tempPath.EndsWith(CommonDefinition.DER_FILE) || tempPath.EndsWith(CommonDefinition.KEY_FILE)){
                        certFiles.Add(tempPath);
                    }
                }
            }
            finally
            {
                // A corrupt or truncated archive makes reading throw; the archive and the
                // file being written are closed all the same.
                if (streamWriter != null) streamWriter.Close();
                zipInputStream.Close();
            }
            // Certificates are matched only after the whole archive has been read, so the policy
            // has been parsed whatever order the entries came in.
            UpdateCertPaths(certFiles, ref policy);
            // True is returned whenever no exception occurs; any exception propagates to
            // ReadPolicyFromFile, which reports it.
            return true;
        }
		
		private void UpdateCertPaths(System.Collections.ArrayList certFiles, ref VPNPolicyTool.Policy.VPNPolicy policy) 
		{

            // Each file is matched by its bare file name against three name lists, checked in
            // order: CA, then user certificate, then private key. A name in several lists is
            // handled by the first match only.
            System.Collections.ArrayList cacertnames = CertManager.GetCACertNames(ref policy);
            System.Collections.ArrayList usercertnames = CertManager.GetUserCertNames(ref policy);
            System.Collections.ArrayList privatekeynames = CertManager.GetPrivateKeyNames(ref policy);
            
            foreach (string certFile in certFiles)
            {
                if (cacertnames.Contains(System.IO.Path.GetFileName(certFile)))
                {
                    CertManager.UpdateCACertPath(policy, certFile);
                }
                else if (usercertnames.Contains(System.IO.Path.GetFileName(certFile)))
                {
                    CertManager.UpdateUserCertPath(policy, certFile);
                }
                else if (privatekeynames.Contains(System.IO.Path.GetFileName(certFile)))
                {
                    CertManager.UpdatePrivateKeyPath(policy, certFile);
                }
                else
                {
                    // A file matching none of the names goes to ModifyICACert with the current
                    // GetICACertCount() as its index.
                    CertManager.ModifyICACert(CertManager.GetICACertCount(), certFile);
                }
            }
        }

        internal static string TempDir
        {
            get
            {
                return DataHandler.TempDirectory;
            }
        }

        /// <summary>
        /// Only an existing temp directory is emptied, by deleting it and creating it again.
        /// Failures are ignored, and 1 is returned in every case.
        /// </summary>
        public static int ClearTempDirectory(string strArg)
        {
            try
            {
                if (System.IO.Directory.Exists(TempDir))
                {
                    System.IO.Directory.Delete(TempDir, true);
                    System.IO.Directory.CreateDirectory(TempDir);
                }
            }
            catch (System.Exception)
            {}
            return 1;
        }

        internal static string CreateTempCA(string oldCertName, string tempCertName)
        {
            string tempDirStr = "";
            try {
                if (!System.IO.Directory.Exists(TempDir)) {
                    System.IO.Directory.CreateDirectory(TempDir);
                }
                tempDirStr = TempDir + "\\" + tempCertName;
                // An empty source name returns the target path without copying. A failed copy
                // shows a message and still returns the target path; only a failure before the
                // path is built returns an empty string.
                if (oldCertName != "") {
                    System.IO.File.Copy(oldCertName, tempDirStr, true);
                }
            } catch (System.Exception e) {
                APIDLL.ShowMessage(0, CommonDefinition.CA_CREATE_ERROR + " " + e.Message, "Error", 0);
            }
            return tempDirStr;
        }

        internal static void CreateTempUserCert(ref string certPath)
        {
            string tempDirStr = "";
            try {
				
                if (!System.IO.Directory.Exists(TempDir)) {
                    System.IO.Directory.CreateDirectory(TempDir);
                }
				
                string fileName = System.IO.Path.GetFileNameWithoutExtension(certPath);
                tempDirStr = TempDir + "\\" + fileName 
					+ "-" + CommonDefinition.USER_CERT_DEFAULT_NAME;
                System.IO.File.Copy(certPath, tempDirStr, true);
				
            } catch (System.Exception) {}
            // certPath is replaced even on failure, with no message. It becomes an empty string if
            // the directory step failed, or the intended target path if only the copy failed.
            certPath = tempDirStr;
        }

        internal static void CreateTempPrivateKey(ref string keyPath)
        {
            string tempDirStr = "";
            try
            {
                if (!System.IO.Directory.Exists(TempDir)) {
                    System.IO.Directory.CreateDirectory(TempDir);
                }
                // Naming works as in CreateTempUserCert, with PRIVATE_KEY_DEFAULT_NAME after the
                // dash.
                string fileName = System.IO.Path.GetFileNameWithoutExtension(keyPath);
                tempDirStr = TempDir + "\\" + fileName
                    + "-" + CommonDefinition.PRIVATE_KEY_DEFAULT_NAME;
                System.IO.File.Copy(keyPath, tempDirStr, true);
            } catch (System.Exception) {}
            // As in CreateTempUserCert, keyPath is replaced even when the copy failed.
            keyPath = tempDirStr;
        }

	}


    /// <summary>
    /// Display a message box. Operation system common dialog
    /// </summary>
    public class APIDLL
    {
        /// <summary>
        /// Callers in this file pass 0 as window handle and type, which gives an ownerless box with
        /// an OK button; the returned button code is not used.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "MessageBox")]
        static public extern int ShowMessage(int hWnd, string text, string caption, uint type);
    }
}
