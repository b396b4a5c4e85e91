/*
 * Fixed client settings: protocol version 102 and a hash decoded from Base64 once, when the type
 * is initialized.
 */
namespace Belrevel.Messaging {
	using System;

	public static class MessagingClientParameter {
		public static readonly int Version = 102;
		public static readonly byte[] GameHash = Convert.FromBase64String("v484J2IZj+As8bOy5ustlAwC4loyvF8m/DWqek8RJv4=");
	}
}
