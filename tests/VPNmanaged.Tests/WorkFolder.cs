using System;
using System.IO;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

// The code keeps static state and works in <current dir>\temp: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VPNmanaged.Tests
{
	/// <summary>
	/// Gives each test a fresh current directory, and reads what the entry points write there.
	/// </summary>
	public abstract class WorkFolder : IDisposable
	{
		protected readonly string Dir;
		private readonly string myOldDir;

		protected WorkFolder()
		{
			myOldDir = Environment.CurrentDirectory;
			Dir = Path.Combine(Path.GetTempPath(), "vpnmanaged-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Dir);
			Environment.CurrentDirectory = Dir;
		}

		public void Dispose()
		{
			Environment.CurrentDirectory = myOldDir;
			try { Directory.Delete(Dir, true); } catch (IOException) { }
		}

		protected string Write(string name, string text)
		{
			string path = Path.Combine(Dir, name);
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>A settings document of the given elements, name then value.</summary>
		protected string Settings(string name, params string[] elements)
		{
			XmlDocument doc = new XmlDocument();
			doc.AppendChild(doc.CreateElement("VPN"));
			for (int i = 0; i < elements.Length; i += 2)
			{
				doc.DocumentElement.AppendChild(doc.CreateElement(elements[i])).InnerText = elements[i + 1];
			}
			string path = Path.Combine(Dir, name);
			doc.Save(path);
			return path;
		}

		/// <summary>The wizard settings of a pre-shared key IKEv1 policy named Office.</summary>
		protected static readonly string[] Wizard = {
			"POLICY_NAME", "Office", "IKE_ADDR", "203.0.113.10",
			"wizIKEModeCB", "1", "IKE_MODE", "IKEv1 main",
			"wizIKEAuthMethCB", "1", "IKE_AUTH_METH", "PRE-SHARED",
			"wizPSKGB", "1", "IKE_PRESHARED_FORMAT", "STRING_FORMAT", "IKE_PRESHARED_KEY", "s3cret-key",
			"PROXY_ADDRESS", "198.51.100.7", "PROXY_PORT", "8080" };

		/// <summary>Calls GenerateVPNPolicy on the settings and returns the package path.</summary>
		protected string Generate(string settingsPath, string vpnName = "out.vpn")
		{
			string vpn = Path.Combine(Dir, vpnName);
			VPNmanagedClass.GenerateVPNPolicy(vpn + "@" + settingsPath);
			return vpn;
		}

		/// <summary>Calls OpenVPNPolicy and returns the settings document it wrote.</summary>
		protected XmlDocument Open(string policyPath)
		{
			string xml = Path.Combine(Dir, "open-" + Guid.NewGuid().ToString("N") + ".xml");
			VPNmanagedClass.OpenVPNPolicy(policyPath + "@" + xml);
			return Load(xml);
		}

		protected static XmlDocument Load(string path)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			return doc;
		}

		protected static string Value(XmlDocument doc, string name)
		{
			XmlNodeList nodes = doc.GetElementsByTagName(name);
			return nodes.Count == 0 ? null : nodes[0].InnerText;
		}

		/// <summary>The text of one entry of a package, or null when it holds no such entry.</summary>
		protected static string Entry(string vpn, string name)
		{
			using (ZipFile zip = new ZipFile(vpn))
			{
				ZipEntry entry = zip.GetEntry(name);
				if (entry == null)
				{
					return null;
				}
				using (StreamReader reader = new StreamReader(zip.GetInputStream(entry)))
				{
					return reader.ReadToEnd();
				}
			}
		}
	}
}
