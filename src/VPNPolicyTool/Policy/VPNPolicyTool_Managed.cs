/*
 * Parses a line-based policy text into a VPNPolicy and writes it back out. VPNPolicyFactor walks
 * the stream in a fixed order: policy name, IPsec SAs, IPsec selectors, an optional general proxy
 * entry, IKE parameters and proposals, then optional CA and user certificate blocks. Each Read
 * helper receives the current split line through a ref array and leaves there the first line it
 * did not consume, so the next helper starts from it. GetPolicyFileContent rebuilds the text from
 * the same sections, and GetPolicyInformation fills PolicyInfo from a separate info stream.
 * Creating a VPNPolicy also resets CertManager's shared CA state.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using Engine;

namespace VPNPolicyTool.Policy
{
	#region VPNPolicy

    /// <summary>
    /// This class is used to save all the information about the VPN policy.
    /// It includes the IKE and IPsec policy as well as the Certs needed to establish
    /// VPN connection with one specific VPN gateway.
    /// It contains serveral triples of different sections. One section contains info of 
    /// one policy. A policy contains IKESection, IPsecSection, CASection and UserSection.
    /// IKESection is to define all the IKE negotiation parameter. 
	/// IPsecSection is to define the IPsec negotiation parameter. CASection is to define
	/// the CA cert list. UserSection is to define user credentials.
    /// </summary>
 	public class VPNPolicy
	{
		/// <summary>
		/// Set by ReadIPsecSelectors when it meets the general header. It tells VPNPolicyFactor to
		/// read the proxy entry before the IKE part.
		/// </summary>
		private bool fbHttpProxyStatus = false;
		
		/// <summary>
		/// Holds the file-version line and the policy-info line. GetPolicyFileContent writes each
		/// key immediately followed by its value, which is why the PolicyName setter stores the
		/// value with a leading newline.
		/// </summary>
		private NameValueCollection myPolicyParameters;  // type: key is the section name, value is the section format
		private IKESection myIKESection;
		private PolicyInfo myPolicyInfo;
		
		private IPsecSection myIPsecSection;
		
		private ArrayList myCACertInfos;
		private ArrayList myUserCertInfos;

		private string myPKCS12FilePath;
		private string myVPCFilePath;

		// General http proxy info
		private GeneralProxyParams myGeneralProxyParams;
		
		/// <summary>
        /// Constructor.
        /// </summary>
		public VPNPolicy()
		{
			myPolicyParameters = new NameValueCollection();
			myPolicyParameters.Add(CommonDefinition.POLICY_SEC_FILE_VER,CommonDefinition.POLICY_SEC_FILE_VER_DEFAULT);
			myPolicyParameters.Add(CommonDefinition.POLICY_INFO,"");
			myIKESection = new IKESection();
			myPolicyInfo = new PolicyInfo();
			
			myIPsecSection = new IPsecSection();
			
			myGeneralProxyParams = new GeneralProxyParams();

			myCACertInfos = new ArrayList();
			myUserCertInfos = new ArrayList();

			myPKCS12FilePath = "";
			myVPCFilePath = "";

			// CertManager's CA state is static and shared, so each new policy resets it rather
			// than inheriting entries from a policy loaded earlier.
			CertManager.myCAIndex = 1;
			CertManager.ClearICAs();

            fbHttpProxyStatus = false;
		}
        /// <summary>
        /// Construct a VPN Policy module
        /// </summary>
        /// <param name="VPNPolicyStream"></param>
		public void VPNPolicyFactor(Stream VPNPolicyStream)
		{
			// Disposing the reader also closes the stream passed in, so the caller gives up
			// ownership of that stream.
			using(StreamReader sr = new StreamReader(VPNPolicyStream)) {
				// Read Policy Information
				this.IgnoreLines(sr,CommonDefinition.POLICY_INFO,true,CommonDefinition.FIELD_MISSING);
				// The whole line after the policy-info header is taken as the name, spaces
				// included.
				this.PolicyName = this.ReadLine(sr,true,CommonDefinition.POLICY_INFO + CommonDefinition.FIELD_INVALID);
				
				// Read IPsec SA and selectors
				this.IgnoreLines(sr,CommonDefinition.IPSEC_HEADER,true,CommonDefinition.FIELD_MISSING);
				//Read IPSec Sections
				string[] fields = null;
				// ReadIPsecSAs stops on the first selector line and leaves it in fields, which is
				// the line ReadIPsecSelectors starts from.
				this.ReadIPsecSAs(sr,ref fields);
				this.ReadIPsecSelectors(sr,ref fields);

                //Read General http proxy info
                if (this.fbHttpProxyStatus == true)
                {
                    this.ReadGeneralProxyParameters(sr, ref fields);
                }

                // Read IKE Parameters               
                if (fields[0] != CommonDefinition.IKE_HEADER)
                {
                    this.IgnoreLines(sr, CommonDefinition.IKE_HEADER, true, CommonDefinition.FIELD_MISSING);
                }
				// Read IKE Sections
				this.ReadIKEParameters(sr,ref fields);

				// Null here means the stream ended after the IKE proposals, which makes both
				// certificate blocks optional.
				if(fields == null) return;
				
				// Read CACerts
				if(fields[0] == CommonDefinition.CA.Trim()){
					this.ReadCACerts(sr,ref fields);
				}
					
				if(fields == null) return;
					// Read UserCerts
				if(fields[0] == CommonDefinition.USER_CERT.Trim()){
					this.ReadUserCerts(sr,ref fields);
				}
					
			}
		}

        /// <summary>
        /// Read user Certificaitons.
        /// </summary>
        /// <param name="sr">StreamReader used to read user certs from.</param>
        /// <param name="parameter">Parameter</param>
		private void ReadUserCerts(StreamReader sr,ref string[] parameter)
		{
			// Every remaining line up to the end of the stream goes into one UserCertInfo. The key
			// gets two leading spaces and one trailing space, and the other fields are rejoined
			// with spaces and trimmed; for example, 'Subject CN=a OU=b' stores 'CN=a OU=b' under '
			// Subject '.
			parameter = this.ReadParameter(sr,true,CommonDefinition.USER_CERT + CommonDefinition.FIELD_INVALID);
			UserCertInfo userCertInfo = new UserCertInfo();
			while(parameter != null){
				string name = parameter[0];
				if(parameter.Length > 1){
					string value = "";
					for(int i = 1;i<parameter.Length;i++){
						value += parameter[i] + " ";
					}
					userCertInfo.SetParameter("  " + name + " ",value.Trim());
				}else{
					userCertInfo.SetParameter("  " + name + " ","");
				}
				parameter = this.ReadParameter(sr,false,"");
			}

			myUserCertInfos.Add(userCertInfo);
		}
		
		private void ReadCACerts(StreamReader sr,ref string[] parameter)
		{
			// CA entries come as pairs of lines: a format line with exactly one value, then a data
			// line. Reading stops at the user-cert header or at the end of the stream, and that
			// last result is handed back through parameter.
			string[] fields = this.ReadParameter(sr,true,CommonDefinition.CA + CommonDefinition.FIELD_INVALID);
			for(;fields != null && fields[0] != CommonDefinition.USER_CERT.Trim();fields = this.ReadParameter(sr,false,""))
			{
				// The data line is required, so a format line at the very end of the stream
				// throws.
				string[] next = this.ReadParameter(sr,true,CommonDefinition.CA + CommonDefinition.FIELD_INVALID);
				
				// Any pair that does not have the format/data shape aborts the whole parse.
				if(fields[0] != CommonDefinition.CA_FORMAT.Trim() || fields.Length != 2 || next[0] != CommonDefinition.CA_DATA.Trim()){
					throw new Exception(CommonDefinition.FIELD_INVALID+ CommonDefinition.CA);
				}
				else{
					if(next.Length > 1){
						string data = "";
						for(int i = 1;i<next.Length;i++){
							data += next[i] + " ";
						}
						
						myCACertInfos.Add(new CACertInfo(fields[1],data.Trim()));
					}
					else{
						myCACertInfos.Add(new CACertInfo(fields[1],""));
					}
				}
			}
			parameter = fields;
		}

        /// <summary>
        /// Read general proxy parameters
        /// </summary>
        /// <param name="sr"></param>
        /// <param name="parameter"></param>
        private void ReadGeneralProxyParameters(StreamReader sr, ref string[] parameter)
        {
            
            // Enters with the general header line in parameter and reads until the IKE header.
            // From every other line it splits the second field at its last colon, so 'proxy
            // host:8080' gives address 'host' and port '8080'; a later line overwrites an earlier
            // one.
            while (CommonDefinition.IKE_HEADER.Trim() != parameter[0])
            {
                if (parameter[0] != CommonDefinition.GENERAL_HEADER.Trim())
                {
                    int parStringLengh = parameter[1].Length;
                    int portNumBegin = parameter[1].LastIndexOf(':') + 1;
                    int portNumLength = parStringLengh - portNumBegin;
                    int ipEndPos = portNumBegin - 1;
                    string ip = parameter[1].Substring(0, ipEndPos);
                    myGeneralProxyParams.SetInfoParameter(CommonDefinition.PROXY_ADDRESS, ip);
                    string portNum = parameter[1].Substring(portNumBegin, portNumLength);
                    myGeneralProxyParams.SetInfoParameter(CommonDefinition.PORT, portNum);
                    
                }
                parameter = this.ReadParameter(sr, true, CommonDefinition.IKE_HEADER+CommonDefinition.FIELD_MISSING);
            }
        }
		
		private void ReadIKEParameters(StreamReader sr,ref string[] parameter)
		{
			parameter = this.ReadParameter(sr, true, CommonDefinition.IKE_HEADER+CommonDefinition.FIELD_INVALID);
			// Plain IKE parameters come first and end at the proposals header; the preshared key
			// takes the fields after its length, rejoined with the spaces it was split on.
			while(parameter[0] != CommonDefinition.IKE_PROPOSALS.Trim())
			{
				// Read IKE parameter
				if(parameter.Length == 1)
					myIKESection.SetIKEParameter(parameter[0]+" ","");
				else if(parameter[0] == CommonDefinition.IKE_PRESHARED_KEY.Trim() && parameter.Length > 2)
					myIKESection.SetIKEParameter(parameter[0]+" ",String.Join(" ",parameter,2,parameter.Length-2));
				else
					myIKESection.SetIKEParameter(parameter[0]+" ",parameter[1]);
				parameter = this.ReadParameter(sr, true, CommonDefinition.IKE_HEADER+CommonDefinition.FIELD_INVALID);
			}

            myIKESection.RemoveAllProposals();
			parameter = this.ReadParameter(sr, true, CommonDefinition.IKE_PROPOSALS+CommonDefinition.FIELD_INVALID);
			// Each proposal is a run of lines ending with the PRF line. Proposals continue until a
			// certificate header or the end of the stream, and a proposal cut off before its PRF
			// line throws.
			while(parameter != null && parameter[0] != CommonDefinition.CA.Trim()
					&& parameter[0] != CommonDefinition.USER_CERT.Trim()){
				IKEProposal proposal = new IKEProposal();
				// Read IKE parameter. 
				while(true)
				{
					// A single-field line stores nothing in the proposal but still counts toward
					// reaching the PRF line.
					if(parameter.Length > 1)
						proposal.SetParameter(parameter[0]+" ",parameter[1]);
					if(parameter[0] == CommonDefinition.IKE_PRF.Trim()){
						myIKESection.IKEProposals.Add(proposal);
						break;
					}else{
						parameter = this.ReadParameter(sr, true, CommonDefinition.FIELD_INVALID + CommonDefinition.IKE_PROPOSALS);         
					}
				}
				// Null here, at end of stream, ends this loop, and VPNPolicyFactor then stops
				// before the certificate blocks.
				parameter = this.ReadParameter(sr,false,"");
			}
		}
		
		private void ReadIPsecSelectors(StreamReader sr,ref string[] parameter)
		{
			myIPsecSection.RemoveSelectors();;
			IPsecSelector myIPsecSelector = null;

			// Starts on the line ReadIPsecSAs stopped at and runs until the IKE header; reaching
			// the end of the stream first throws.
			while(parameter[0] != CommonDefinition.IKE_HEADER.Trim()){
				// Local and remote address selectors need exactly seven fields: address second,
				// mask third and SA(gateway) sixth.
				if((parameter[0] == CommonDefinition.IPSEC_SEL_REM.Trim()
						|| parameter[0] == CommonDefinition.IPSEC_SEL_LOC.Trim()) && parameter.Length == 7){
							if(parameter[0] == CommonDefinition.IPSEC_SEL_REM.Trim()){
								myIPsecSelector = new IPsecSelector(CommonDefinition.IPSEC_SEL_REM);
							}else{
								myIPsecSelector = new IPsecSelector(CommonDefinition.IPSEC_SEL_LOC);
							}
							// Example: 'sa1(gw1)' has '(' at index 3, giving SA 'sa1' and a
							// gateway of length 8-3-2=3, 'gw1'; subtracting 2 drops both
							// parentheses.
							string saName = parameter[5].Substring(0,parameter[5].IndexOf("("));
							string gatewayAddress = parameter[5].Substring(parameter[5].IndexOf("(")+1,
											parameter[5].Length-parameter[5].IndexOf("(")-2);	
							myIPsecSelector.SetParameter(CommonDefinition.IPSEC_SEL_ADDR,parameter[1]);
							myIPsecSelector.SetParameter(CommonDefinition.IPSEC_SEL_MASK,parameter[2]);
							myIPsecSelector.SetParameter(CommonDefinition.IPSEC_SEL_SA,saName);
							myIPsecSelector.SetParameter(CommonDefinition.IPSEC_SEL_GW,gatewayAddress);		                            			   
				}
				else if(parameter[0] == CommonDefinition.IPSEC_SEL_REM_PORT
						&& parameter.Length == 6){
							// The remote-port form has six fields: port second and SA(gateway)
							// fifth, split the same way.
							myIPsecSelector = new IPsecSelector(CommonDefinition.IPSEC_SEL_REM_PORT);
							myIPsecSelector.SetParameter(CommonDefinition.IPSEC_SEL_PORT,parameter[1]);
			
							string saName = parameter[4].Substring(0,parameter[4].IndexOf("("));
							string gatewayAddress = parameter[4].Substring(parameter[4].IndexOf("(")+1,
											parameter[4].Length-parameter[4].IndexOf("(")-2);	
							myIPsecSelector.SetParameter(CommonDefinition.IPSEC_SEL_SA,saName);
							myIPsecSelector.SetParameter(CommonDefinition.IPSEC_SEL_GW,gatewayAddress);
				}
                else
                {
                    // The general header ends selector reading and leaves that line in parameter
                    // for the proxy reader. Any other line, including a known keyword with the
                    // wrong field count, is kept as a manual selector with its fields rejoined by
                    // spaces.
                    if (parameter[0] == CommonDefinition.GENERAL_HEADER) //process general http proxy selector.
                    {
                        this.fbHttpProxyStatus = true;
                        return;
                    }
                    myIPsecSelector = new IPsecSelector(CommonDefinition.IPSEC_SEL_MAN);
                    string pString = "";
                    foreach (string s in parameter)
                    {
                        pString += s + " ";
                    }
                    myIPsecSelector.SetParameter(CommonDefinition.IPSEC_SEL_CONTENT, pString);
                }

				myIPsecSection.IPsecSelectors.Add(myIPsecSelector);
				parameter = this.ReadParameter(sr, true, CommonDefinition.IKE_HEADER+CommonDefinition.FIELD_MISSING);
			}
		}
		
		private void ReadIPsecSAs(StreamReader sr,ref string[] parameter)
		{
			myIPsecSection.IPsecSAs.Clear();
			parameter = this.ReadParameter(sr, true, CommonDefinition.IPSEC_HEADER+CommonDefinition.FIELD_INVALID);
			// SA blocks run until the first selector keyword line. Any line at block level that is
			// neither a selector keyword nor an SA header throws.
			while(parameter != null
					&& parameter[0] != CommonDefinition.IPSEC_SEL_LOC.Trim() 
					&& parameter[0] != CommonDefinition.IPSEC_SEL_REM.Trim()
					&& parameter[0] != CommonDefinition.IPSEC_SEL_OUTB.Trim()
					&& parameter[0] != CommonDefinition.IPSEC_SEL_INB.Trim()){
				if(parameter[0] != CommonDefinition.IPSEC_SA_HEADER.Trim()){
					throw new Exception(CommonDefinition.IPSEC_HEADER+CommonDefinition.FIELD_INVALID);
				}
				else{
                    // The header's second field names the SA. Lines up to and including the tail
                    // line are then stored as its parameters.
                    IPsecSA tmpIPsecSA = new IPsecSA(parameter[1]);
					tmpIPsecSA.RemoveParameters();
					while(parameter[0] != CommonDefinition.IPSEC_TAIL.Trim()){
						parameter = this.ReadParameter(sr,true,CommonDefinition.IPSEC_HEADER+CommonDefinition.FIELD_INVALID);
						// A one-field line keeps the bare key. Other lines get a trailing space on
						// the key and keep only their first value field.
						if(parameter.Length < 2)
							tmpIPsecSA.SetParameter(parameter[0],"");
						else
							tmpIPsecSA.SetParameter(parameter[0]+" ",parameter[1]);
					}
					myIPsecSection.IPsecSAs.Add(tmpIPsecSA);
					parameter = this.ReadParameter(sr, true, CommonDefinition.IPSEC_HEADER + CommonDefinition.FIELD_INVALID);
				}
			}
			
		}

        /// <summary>
        /// Get the policy name
        /// </summary>
		public string PolicyName{
			get{
				return myPolicyInfo.GetInfoParameter(CommonDefinition.INFO_POLICYNAME);
			}
			set{
				// The name is stored in both places: PolicyInfo feeds the info file, and the
				// policy parameters feed the first lines of the policy file.
				myPolicyInfo.SetInfoParameter(CommonDefinition.INFO_POLICYNAME,value);
				myPolicyParameters.Set(CommonDefinition.POLICY_INFO,Environment.NewLine + value);
			}
		}

        /// <summary>
        /// Get IKE Section
        /// </summary>
		public IKESection IKESection{
			get{
				return myIKESection;
			}
		}

        /// <summary>
        /// Get ipsec section
        /// </summary>
		public IPsecSection IPsecSection{
			get{
				return myIPsecSection;
			}
		}

        /// <summary>
        /// Get general http proxy section
        /// </summary>
        /// <returns></returns>
        public GeneralProxyParams GeneralProxyParams
        {
            get
            {
                return myGeneralProxyParams;
            }
        }

        /// <summary>
        /// Get policy information
        /// </summary>
        /// <returns></returns>
		public PolicyInfo PolicyInfo{
			get{
				return myPolicyInfo;
			}
		}
		
		internal ArrayList CACerts{
			get{
				return myCACertInfos;
			}
		}
		
		internal ArrayList UserCerts{
			get{
				return myUserCertInfos;
			}
		}
        /// <summary>
        /// Convert the VPNPolicy object to string
        /// </summary>
        /// <returns>String</returns>
		public string GetInfoFileContent()
		{
			return myPolicyInfo.ToString();
		}

        /// <summary>
        /// Convert the content of VPNPolicy to string
        /// </summary>
        /// <returns>String</returns>
		public string GetPolicyFileContent()
		{
			StringBuilder buffer = new StringBuilder();
			foreach (String key in myPolicyParameters.AllKeys) {
				buffer.AppendLine(key + myPolicyParameters[key]);
            }
			buffer.Append(myIPsecSection.ToString());
            string proxyString = myGeneralProxyParams.ToString();
            // The proxy block is written only when the first and last colons in its text are more
            // than two characters apart. With no colon, or with one, ipLength is -2 and the block
            // is left out; colons at 5 and 12 give 5, so it is written.
            int ipPos = proxyString.IndexOf(':');
            int lastIpPos = proxyString.LastIndexOf(':');
            int ipLength = lastIpPos - 1 - (ipPos + 1);
            if (ipLength > 0)
            {
                buffer.Append(myGeneralProxyParams.ToString());
            }
			buffer.Append(myIKESection.ToString());
			if(myCACertInfos.Count > 0){
				// The CA header line carries the entry count appended directly after
				// CommonDefinition.CA.
				buffer.AppendLine(CommonDefinition.CA + myCACertInfos.Count);
				foreach(CACertInfo ca in myCACertInfos){
					buffer.Append(ca.ToString());
				}	
			}
			if(myUserCertInfos.Count > 0){
				buffer.AppendLine(CommonDefinition.USER_CERT);
				foreach(UserCertInfo user in myUserCertInfos){
					buffer.Append(user.ToString());	
				}
			}
			return buffer.ToString();
		}
		
		/// <summary>
		/// Empty lines are skipped, but whitespace-only lines are not, and they yield a single
		/// empty field. The line is trimmed and split on single spaces, so runs of spaces give
		/// empty fields. At the end of the stream it throws msg or returns null, which callers
		/// treat as the end marker.
		/// </summary>
		internal string[] ReadParameter(StreamReader sr,bool throwExIfNotFound,string msg)
		{
			
			string line = sr.ReadLine();
			while(line != null && line == ""){
				line = sr.ReadLine();
			}
			string[] fields = null;
			if(line != null){
				fields = line.Trim().Split(' ');
				
			}else if(throwExIfNotFound) {
				throw new Exception(msg);
				
			}
			
			return fields;
		}
		
		
		/// <summary>
		/// Consumes lines up to and including the first one exactly equal to header, without
		/// trimming. If none is found, the reader is left at the end and header plus msg is thrown
		/// when requested.
		/// </summary>
		private void IgnoreLines(StreamReader sr,string header,bool throwExIfNotFound,string msg)
		{
			string line = sr.ReadLine();
			while(line != null && line != header){
				line = sr.ReadLine();
			}
			
			if(line == null){
				if(throwExIfNotFound){
					throw new Exception(header + msg);
				}
			}
		}
		
		private string ReadLine(StreamReader sr,bool throwExIfNull,string msg)
		{
			string line = sr.ReadLine();
			if(line == null){
				if(throwExIfNull){
					throw new Exception(msg);
				}
			}
			return line;
		}

        /// <summary>
        /// Concatenates the lines after a key, with no separator, until a line starting with '[' or
        /// the end of the stream. The stopping line comes back through line to serve as the next
        /// key.
        /// </summary>
        private string ReadInfoSection(ref StreamReader sr, ref string line)
        {
            line = sr.ReadLine();
            string value = "";
            while (line != null && !line.StartsWith("["))
            {
                value += line;
                line = sr.ReadLine();
            }
            return value;
        }

        /// <summary>
        /// Get policy information using a given file stream
        /// </summary>
        /// <param name="fileStream">File stream</param>
        internal void GetPolicyInformation(FileStream fileStream)
        {

            StreamReader tmp = new StreamReader(fileStream); 
            string name = tmp.ReadLine();
            // Example: lines '[A]', 'x', 'y', '[B]' store 'xy' under '[A]' and then read '[B]' as
            // the next key. The loop ends when ReadInfoSection reaches the end and sets name to
            // null.
            while (name != null)
            {
                myPolicyInfo.SetInfoParameter(name, ReadInfoSection(ref tmp, ref name));
            }
            tmp.Close();
        }
        
        internal string PKCS12FilePath
		{
			set{
				myPKCS12FilePath = value;
			}
			
			get
			{
				return myPKCS12FilePath;
			}
		}

		internal string VPCFilePath
		{
			set{
				myVPCFilePath = value;
			}

			get{			
				return myVPCFilePath;
			}
		}

	}

    #endregion

    /// <summary>
    /// Display a message box. Operation system common dialog
    /// </summary>
    public class API
    {
        /// <summary>
        /// Same user32 MessageBox import as Engine.APIDLL, declared for this namespace.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "MessageBox")]
        public static extern int ShowMessage(int hWnd, string text, string caption, uint type);
    }
}
