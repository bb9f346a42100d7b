/*
 * Holds a policy's descriptive fields as name/value pairs, seeded with five keys and version
 * "1.0", and writes them out as alternating key and value lines.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using Engine;

namespace VPNPolicyTool.Policy
{
	public class PolicyInfo
	{
		private NameValueCollection myInfoParameters;
		
		public PolicyInfo()
		{
			myInfoParameters = new NameValueCollection();
			myInfoParameters.Add(CommonDefinition.INFO_POLICYNAME,"");
			myInfoParameters.Add(CommonDefinition.INFO_POLICYVERSION,"1.0");
			myInfoParameters.Add(CommonDefinition.INFO_POLICYDESCRIPTION,"");
			myInfoParameters.Add(CommonDefinition.INFO_POLICYISSUER,"");
			myInfoParameters.Add(CommonDefinition.INFO_POLICYCONTACT,"");
			
		}
		
		public void SetInfoParameter(string name,string value)
		{
			// Assignment through the indexer replaces an existing key's value or adds a new key,
			// so keys beyond the five defaults are kept and written out by ToString.
			myInfoParameters[name] = value;
		}
		
		public string GetInfoParameter(string name)
		{
			return myInfoParameters[name];
		}
		
		public NameValueCollection InfoParameters{
			get{
				return myInfoParameters;
			}
		}
		
		public override string ToString(){
			StringBuilder buffer = new StringBuilder();
			foreach(String key in myInfoParameters.AllKeys){
				buffer.AppendLine(key + Environment.NewLine + myInfoParameters[key]);
			}
			return buffer.ToString();
		}		
	}
}
