namespace Belrevel.Common.Modules {
	using System;
	using Belrevel.Common.Networks;

	/// <summary>
	/// One incoming push on its way through a module: the first ActionFor whose action matches
	/// runs its handler, and its result becomes the result of the push.
	/// </summary>
	public class ModuleProcessContext {
		readonly object handle;
		readonly byte action;
		readonly NetworkSession session;
		readonly NetworkRequest request;

		ModuleProcessContext(object handle, byte action, NetworkSession session, NetworkRequest request) {
			this.handle = handle;
			this.action = action;
			this.session = session;
			this.request = request;
		}

		public ModuleProcessResult Result { get; private set; } = ModuleProcessResult.NotProcessed;

		public static ModuleProcessContext Create(NetworkModule module, object handle, byte action, NetworkSession session, NetworkRequest request) {
			return new ModuleProcessContext(handle, action, session, request);
		}

		/// <summary>For an action without payload.</summary>
		public ModuleProcessContext ActionFor(byte action, Func<object, NetworkSession, NetworkRequest, ModuleProcessResult> handler) {
			if (Matches(action)) {
				Result = handler(handle, session, request);
			}
			return this;
		}

		/// <summary>For an action whose payload is read as T.</summary>
		public ModuleProcessContext ActionFor<T>(byte action, Func<object, NetworkSession, NetworkRequest, T, ModuleProcessResult> handler) where T : NetworkDataStruct, new() {
			if (Matches(action)) {
				Result = handler(handle, session, request, NetworkDataStruct.Deserialize<T>(request.RequestData));
			}
			return this;
		}

		bool Matches(byte handlerAction) {
			return handlerAction == action && Result == ModuleProcessResult.NotProcessed;
		}
	}
}
