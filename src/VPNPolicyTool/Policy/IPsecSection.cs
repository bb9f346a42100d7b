/*
 * Holds the data model for user certificates and for the IPsec section of a policy. UserCertInfo
 * keeps name/value parameters plus separate full paths for the cert and key files, and setting one
 * kind of identity parameter removes the conflicting ones, so an entry describes either files or a
 * name or subject. IPsecSection owns lists of SAs and selectors and a parameter collection, names
 * new SAs from a static counter, and renders everything as text in ToString.
 */
using System;
using System.Collections;
using System.Text;
using System.Collections.Specialized;

namespace VPNPolicyTool.Policy
{
	internal class UserCertInfo
	{
		/// <summary>
		/// Keyed by CommonDefinition parameter names; the indexer gives null for an absent key.
		/// </summary>
		private NameValueCollection myCertParams;
		private string userCertPath;
		private string privateKeyPath;
		private string origUserCertType = Engine.CommonDefinition.USER_CERT_PRIMARY_TYPE;
		#region "Public"
		public UserCertInfo()
		{
			myCertParams = new NameValueCollection();
		}

		internal string GetParameter(string paramName)
		{
			return (myCertParams[paramName]);
		}

		internal void SetParameter(string paramName, string value)
		{
			if (paramName == Engine.CommonDefinition.USER_CERT_DATA)
			{
				myCertParams.Set(Engine.CommonDefinition.USER_CERT_FORMAT, Engine.CommonDefinition.USER_CERT_FORMAT_BIN);
				userCertPath = value;
				if (value == Engine.CommonDefinition.USER_CERT_DEFAULT_NAME)
				{
					userCertPath = "";
				}
				value = System.IO.Path.GetFileName(value);
				myCertParams.Remove(Engine.CommonDefinition.USER_CERT_RFC822NAME);
				myCertParams.Remove(Engine.CommonDefinition.USER_CERT_ID_AS_RFC822);
				myCertParams.Remove(Engine.CommonDefinition.USER_CERT_SUBJ_DN);
				myCertParams.Remove(Engine.CommonDefinition.PRIVATE_KEY_LENGTH);
			}
			else if (paramName == Engine.CommonDefinition.PRIVATE_KEY_DATA)
			{
				myCertParams.Set(Engine.CommonDefinition.PRIVATE_KEY_FORMAT, Engine.CommonDefinition.USER_CERT_FORMAT_BIN);
				privateKeyPath = value;

				if (value == Engine.CommonDefinition.PRIVATE_KEY_DEFAULT_NAME)
				{
					privateKeyPath = "";
				}
				value = System.IO.Path.GetFileName(value);
			}
			else if (paramName == Engine.CommonDefinition.USER_CERT_RFC822NAME)
			{
				// Marks the entry as identified by RFC822 name; setting cert data or a subject DN
				// removes this flag again.
				myCertParams[Engine.CommonDefinition.USER_CERT_ID_AS_RFC822] = Engine.CommonDefinition.USER_CERT_ID_AS_RFC822_YES;
				// delete the parameters in certData format
				myCertParams.Remove(Engine.CommonDefinition.USER_CERT_DATA);
				myCertParams.Remove(Engine.CommonDefinition.USER_CERT_FORMAT);
				myCertParams.Remove(Engine.CommonDefinition.PRIVATE_KEY_DATA);
				myCertParams.Remove(Engine.CommonDefinition.PRIVATE_KEY_FORMAT);
				myCertParams.Remove(Engine.CommonDefinition.USER_CERT_SUBJ_DN);
			}
			else if (paramName == Engine.CommonDefinition.USER_CERT_SUBJ_DN)
			{
				// delete the parameters in certData format
				myCertParams.Remove(Engine.CommonDefinition.USER_CERT_DATA);
				myCertParams.Remove(Engine.CommonDefinition.USER_CERT_FORMAT);
				myCertParams.Remove(Engine.CommonDefinition.PRIVATE_KEY_DATA);
				myCertParams.Remove(Engine.CommonDefinition.PRIVATE_KEY_FORMAT);
				myCertParams.Remove(Engine.CommonDefinition.USER_CERT_ID_AS_RFC822);
				myCertParams.Remove(Engine.CommonDefinition.USER_CERT_RFC822NAME);
			}
			else if (paramName==Engine.CommonDefinition.USER_CERT_PATH) 
			{
				this.CertPath = value;
				return ;
			}
			else if (paramName==Engine.CommonDefinition.PRIVATE_KEY_PATH) 
			{
				this.KeyPath = value;
				return ;
			}
			// The indexer replaces any existing value, so each key holds a single value.
			myCertParams[paramName] = value;
		}

		#region "Properties"
		public string CertPath
		{
			get 
			{ 
				return userCertPath;
			}
			set
			{
				userCertPath = value;
			}
		}

		public string KeyPath
		{
			get 
			{ 
				return privateKeyPath;
			}
			set
			{
				privateKeyPath = value;
			}
		}

		public string UserCertType
		{
			get 
			{
				return origUserCertType; 
			}
			set
			{
				origUserCertType = value;
			}
		}

		#endregion //Properties
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			foreach(string param in myCertParams.AllKeys)
			{
				// Key and value are joined with no separator, one pair per line.
				sb.AppendLine(param + myCertParams[param]);
			}
			return sb.ToString();
		}
		#endregion //Public
		internal void RemoveParameter(string paramName)
		{
			myCertParams.Remove(paramName);
		}
	}

	public class IPsecSection
	{
		#region "Public"

		/// <summary>
		/// Numbers the SAs of a section; each new section starts again at 1, so a policy made again
		/// from its settings gives its SAs the names that its selectors hold.
		/// </summary>
		static int myIPsecSAIndex = 1;

		private ArrayList myIPsecSAs;
		private ArrayList myIPsecSelectors;
		private NameValueCollection myIPsecParameters;

		public IPsecSection()
		{
			myIPsecParameters = new NameValueCollection();
			// The header key is added first with an empty value, so ToString prints it before
			// other parameters.
			myIPsecParameters.Add(Engine.CommonDefinition.IPSEC_HEADER,"");
			myIPsecSAIndex = 1;
			myIPsecSAs = new ArrayList();
			myIPsecSelectors = new ArrayList();
		}
		/// <summary>
		/// Example: "My Tunnel" with the counter at 2 gives My_Tunnel_2 and leaves the counter at
		/// 3; the counter is static and shared by every section.
		/// </summary>
		internal string CreateIPsecSA(string name)
		{
			name = name.Replace(" ","_");
			string saName = name + "_" + myIPsecSAIndex++;
			myIPsecSAs.Add(new IPsecSA(saName));
			return saName;
		}

		/// <summary>
		/// Selects the SA by index alone and sets both algorithms; an index past the end changes
		/// nothing.
		/// </summary>
		internal void ModifyIPsecSA(string name, string encAlg, string authAlg, int index)
		{
			if (myIPsecSAs.Count > index)
			{
				IPsecSA temp = (IPsecSA)myIPsecSAs[index];
				temp.SetParameter(Engine.CommonDefinition.IPSEC_AUTH_ALG, authAlg);
				temp.SetParameter(Engine.CommonDefinition.IPSEC_ENC_ALG, encAlg);
				myIPsecSAs[index] = temp;
			}
		}

		/// <summary>
		/// Returns the first SA whose Name equals name exactly, or null.
		/// </summary>
		internal IPsecSA GetIPsecSA(string name)
		{
			foreach(IPsecSA sa in myIPsecSAs)
			{
				if (sa.Name == name)
					return sa;
			}
			return null;
		}

		public ArrayList IPsecSAs
		{
			get { return myIPsecSAs; }
		}

		public ArrayList IPsecSelectors
		{
			get { return myIPsecSelectors; }
		}

		/// <summary>
		/// Writes each parameter as key directly followed by value, then every SA, a line break,
		/// and every selector.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			foreach(string name in myIPsecParameters)
			{
				sb.AppendLine(name + myIPsecParameters[name]);
			}

			foreach(IPsecSA sa in myIPsecSAs)
			{
				sb.Append(sa.ReturnStringFormat());
			}
			sb.Append(System.Environment.NewLine);
			foreach(IPsecSelector sel in myIPsecSelectors)
			{
				sb.Append(sel.ToString());
			}
			
			return sb.ToString();
		}


		#endregion

		/// <summary>
		/// Clears only the selectors; SAs and parameters stay.
		/// </summary>
		internal void RemoveSelectors()
		{
			myIPsecSelectors.Clear();
		}
	}
}
