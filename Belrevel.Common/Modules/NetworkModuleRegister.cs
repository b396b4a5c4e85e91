namespace Belrevel.Common.Modules {
	using System.Collections.Generic;

	public class NetworkModuleRegister {
		readonly Dictionary<byte, NetworkModule> modules = new Dictionary<byte, NetworkModule>();

		/// <summary>A later module with the same number replaces the earlier one.</summary>
		public void RegisterModule(NetworkModule module) {
			lock (modules) {
				modules[module.Module] = module;
			}
		}

		internal NetworkModule Find(byte module) {
			lock (modules) {
				NetworkModule found;
				modules.TryGetValue(module, out found);
				return found;
			}
		}
	}
}
