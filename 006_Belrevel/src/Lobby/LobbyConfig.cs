/*
 * Loads the lobby settings from an XML file next to the running assembly and saves them there.
 * Load scans the file for elements by name, so a missing element, a missing file or broken XML
 * leaves the earlier values in place. Save rewrites the whole file, wraps the password with
 * Windows data protection for the current user, and swallows any error.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml;
using System.Windows.Forms;
using System.Net.Sockets;

namespace Lobby
{
	/// <summary>
	/// Handle, password and its flag, kept in lobby.xml beside the assembly. The password is
	/// stored protected for the current Windows user.
	/// </summary>
	public class LobbyConfig
	{
		private string handle;

		private string password;

		private bool usePassword;

		public string Handle
		{
			get
			{
				return handle;
			}
			set
			{
				handle = value;
			}
		}

		public string Password
		{
			get
			{
				return password;
			}
			set
			{
				password = value;
			}
		}

		public bool UsePassword
		{
			get
			{
				return usePassword;
			}
			set
			{
				usePassword = value;
			}
		}

		string fileName = "lobby.xml";

		public LobbyConfig()
		{
		}
		
		private string GetFileName()
		{
			// CodeBase is a URI, and LocalPath turns it into a file path, so the file is found
			// beside the assembly whatever the working directory is.
			string binPath = new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath;
			string dirName = Path.GetDirectoryName(binPath);
			return Path.Combine(dirName, this.fileName);
		}

		public void Load()
		{
			try
			{
				using (XmlTextReader xr = new XmlTextReader(GetFileName()))
				{
					// A null resolver stops the reader from fetching any external DTD or entity
					// that the file names.
					xr.XmlResolver = null;

					while (xr.Read())
					{
						if (xr.NodeType == XmlNodeType.Element)
						{
							// Elements are matched by local name at any depth and in any order, so
							// the order in which Save writes them does not matter here.
							if (xr.LocalName.Equals("Handle"))
							{
								handle = xr.ReadString();
							}
							else if (xr.LocalName.Equals("Password"))
							{
								string stored = xr.ReadString();
								try
								{
									password = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser));
								}
								catch (Exception)
								{
									// A password that another user protected, or a plain one, is not kept.
								}
							}
							else if (xr.LocalName.Equals("UsePassword"))
							{
								// Boolean.Parse accepts the "True"/"False" text that ToString
								// writes in Save. Other text throws FormatException, which neither
								// catch below covers.
								usePassword = Boolean.Parse(xr.ReadString());
							}
						}
					}
				}
			}
			catch (FileNotFoundException)
			{
			}
			catch (XmlException)
			{
			}
		}

		public void Save()
		{
			try
			{
				XmlTextWriter xw = new XmlTextWriter(GetFileName(), Encoding.UTF8);
				xw.Formatting = Formatting.Indented;
				xw.WriteStartDocument(true);

				xw.WriteStartElement("LobbyConfig");
				xw.WriteElementString("Handle", handle);
				xw.WriteElementString("UsePassword", usePassword.ToString());
				// A null password is saved as the protected empty string, so Load reads it back as
				// "" rather than null.
				xw.WriteElementString("Password", Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password ?? ""), null, DataProtectionScope.CurrentUser)));

				xw.WriteEndElement();

				xw.Close();
			}
			catch (System.Exception)
			{
			}
		}
	}
}
