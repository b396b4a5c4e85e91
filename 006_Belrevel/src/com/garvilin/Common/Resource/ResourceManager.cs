using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using com.garvilin.Common.IO;

namespace com.garvilin.Common.Resource
{
	/// <summary>
	/// Looks strings up in the registered loaders, first registered first. A key that no loader
	/// holds gives null.
	/// </summary>
	public class ResourceManager
	{
		private static ResourceManager _instance = new ResourceManager();
		public static ResourceManager Instance { get { return _instance; } }

		private List<ResourceLoaderNET> _loaders = new List<ResourceLoaderNET>();

		public void AddLoader(ResourceLoaderNET loader)
		{
			lock (_loaders) {
				_loaders.Add(loader);
			}
		}
		public string GetString(string key)
		{
			lock (_loaders) {
				foreach (var loader in _loaders) {
					string value = loader.GetString(key);
					if (value != null) {
						return value;
					}
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Reads the .resources named root from the given assembly, in the current UI culture.
	/// </summary>
	public class ResourceLoaderNET
	{
		private System.Resources.ResourceManager _manager;
		public ResourceLoaderNET(string root, Assembly assembly)
		{
			_manager = new System.Resources.ResourceManager(root, assembly);
		}
		public string GetString(string key)
		{
			return _manager.GetString(key);
		}
	}

	/// <summary>
	/// Copies the files the entry assembly embeds under "Extract/" (their logical names are
	/// paths relative to the write folder) into PathManager.GetWritePath(). An existing file is
	/// kept. Throws when the folder cannot be written.
	/// </summary>
	public class ResourceExtractor
	{
		private const string Prefix = "Extract/";
		public void ExtractResource()
		{
			string root = PathManager.GetWritePath();
			Folder.Create(root);
			Assembly assembly = Assembly.GetEntryAssembly();
			foreach (string name in assembly.GetManifestResourceNames()) {
				if (!name.StartsWith(Prefix, StringComparison.Ordinal)) {
					continue;
				}
				string path = Path.Combine(root, name.Substring(Prefix.Length));
				if (System.IO.File.Exists(path)) {
					continue;
				}
				Folder.Create(Path.GetDirectoryName(path));
				using (Stream input = assembly.GetManifestResourceStream(name))
				using (Stream output = System.IO.File.Create(path)) {
					input.CopyTo(output);
				}
			}
		}
	}
}
