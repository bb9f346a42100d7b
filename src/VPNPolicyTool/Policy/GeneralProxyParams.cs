/*
 * Stores the HTTP proxy address and port as name/value pairs, each starting empty. ToString writes
 * them as a header line, then "HTTP_PROXY: " followed by the values joined with colons.
 */
using System.Collections.Specialized;
using System.Text;

namespace VPNPolicyTool.Policy
{
	public class GeneralProxyParams
	{
		NameValueCollection myGeneralProxyInfoParameters;

		public GeneralProxyParams()
		{
			myGeneralProxyInfoParameters = new NameValueCollection();
			myGeneralProxyInfoParameters.Add(Engine.CommonDefinition.PROXY_ADDRESS, "");		
			myGeneralProxyInfoParameters.Add(Engine.CommonDefinition.PORT, "");
		}

		public void SetInfoParameter(string name, string value)
		{
			// The indexer replaces an existing value, or adds a new key that then also appears in
			// ToString.
			myGeneralProxyInfoParameters[name] = value;
		}

		public string GetInfoParameter(string name)
		{
			return myGeneralProxyInfoParameters[name];
		}

		public NameValueCollection InfoParameters
		{			
			get
			{
				return myGeneralProxyInfoParameters;
			}
		}

		public override string ToString()
		{
			StringBuilder myStr = new StringBuilder();
			myStr.AppendLine(Engine.CommonDefinition.GENERAL_HEADER);		
			myStr.Append("HTTP_PROXY: ");
			foreach (string name in myGeneralProxyInfoParameters.AllKeys)
			{
				myStr.Append(myGeneralProxyInfoParameters[name] + ":");
			}	
			// Drops the trailing colon. With the two seeded keys set to "a" and "8080", the second
			// line reads "HTTP_PROXY: a:8080".
			myStr.Remove(myStr.Length-1, 1);

			return myStr.ToString();
		}	
	}
}
