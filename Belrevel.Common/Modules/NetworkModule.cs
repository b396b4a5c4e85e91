namespace Belrevel.Common.Modules {
	using Belrevel.Common.Networks;

	/// <summary>
	/// Takes the server pushes of one module number, once registered with
	/// ServiceRegister.NetworkModuleRegister.
	/// </summary>
	public abstract class NetworkModule {
		protected NetworkModule(byte module, ServiceRegister serviceRegister) {
			Module = module;
		}

		public byte Module { get; }

		internal ModuleProcessResult Process(object handle, byte action, NetworkSession session, NetworkRequest networkRequest) {
			return ProcessCore(handle, action, session, networkRequest).Result;
		}

		protected abstract ModuleProcessContext ProcessCore(object handle, byte action, NetworkSession session, NetworkRequest networkRequest);
	}
}
