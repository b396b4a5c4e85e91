/*
 * Turns a failed response into an exception: any status but 0 throws, naming the id, module,
 * action and status, so callers continue only on success.
 */
namespace Belrevel.Common.Networks {
	using System;

	public static class Responses {
		public const byte StatusOK = 0;

		/// <summary>Throws when the server answered with a failed status.</summary>
		public static void CheckResponseStatus(NetworkRequest response) {
			if (response.Status != StatusOK) {
				throw new InvalidOperationException(string.Format("Request {0} (module {1}, action {2}) failed with status {3}",
					response.ID, response.Module, response.Action, response.Status));
			}
		}
	}
}
