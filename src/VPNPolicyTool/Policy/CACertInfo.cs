/*
 * Holds one CA certificate entry: its format, its data and a certificate path derived from the
 * data. For the binary format, Data keeps only the file name while CertPath keeps the full path,
 * unless the path starts with the default prefix, in which case CertPath is cleared. ToString
 * writes the format and data lines.
 */
using System;
using VPNPolicyTool;
using System.Text;
using Engine;
using System.IO;

namespace VPNPolicyTool.Policy
{
	internal class CACertInfo
	{
		private string myFormat;
		private string myData;
		private string myCertPath;
		/// <summary>
		/// New entries start as the primary CA type.
		/// </summary>
		private string origCAType = CommonDefinition.CA_PRIMARY_TYPE;

		public CACertInfo(string format, string data)
		{
			myFormat = format;
			// Format is assigned first because the Data setter branches on myFormat.
			Data = data;
		}

		internal string Format
		{
			get 
			{
				return myFormat;
			}
			set 
			{
				myFormat = value;
			}
		}

		internal string Data
		{
			get 
			{
				return myData;
			}
			// Changing Format later does not run this derivation again.
			set 
			{
				myData = value;
				myCertPath = value;

				if (myFormat == CommonDefinition.CA_FORMAT_BIN)
				{
					myData = Path.GetFileName(myCertPath);
				}

				if (myFormat == CommonDefinition.CA_FORMAT_BIN && 
					myCertPath.StartsWith(CommonDefinition.CA_DEFAULT_PREFIX))
				{
					myCertPath = "";
				} 
			}
		}

		internal string CertPath
		{
			get 
			{
				return myCertPath;
			}
			set 
			{
				myCertPath = value;
			}
		}

		public string CAType
		{
			get 
			{
				return origCAType;
			}
			set 
			{
				origCAType = value;
			}
		}

		public override string ToString()
		{
			StringBuilder myStr = new StringBuilder();
			myStr.AppendLine(CommonDefinition.CA_FORMAT + myFormat);
			myStr.AppendLine(CommonDefinition.CA_DATA + myData);
			return myStr.ToString();
		}
	}
}
