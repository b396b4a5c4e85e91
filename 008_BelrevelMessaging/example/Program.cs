/*
 * Connects to the given host and port, registers the token with the message service, prints each
 * push the module receives until Enter is pressed, then removes the token. The module is
 * registered before connecting because Dispatch drops any push whose module number has no
 * registered module.
 */
namespace Belrevel.Messaging.Example {
	using System;
	using Belrevel.Common.Clients;
	using Belrevel.Messaging.Controllers;
	using Belrevel.Messaging.Modules;

	/// <summary>
	/// Connects to a message server, registers a token and prints the pushes until Enter.
	/// Usage: MessagingExample.exe HOST PORT TOKEN
	/// </summary>
	static class Program {
		static int Main(string[] args) {
			if (args.Length < 3) {
				Console.Error.WriteLine("Usage: MessagingExample.exe HOST PORT TOKEN");
				return 2;
			}
			using (var client = new NetworkSessionClient()) {
				client.ServiceRegister.GameCode = MessagingClientController.MessagingGameCode;
				client.ServiceRegister.GameHash = MessagingClientParameter.GameHash;
				var module = new MessagingClientModule(client.ServiceRegister);
				module.OnAnnouncement += message => Console.WriteLine("Announcement: " + message);
				module.SignedOff += () => Console.WriteLine("Signed off");
				module.PointUpdated += data => Console.WriteLine("Points: {0} ({1:+#;-#;0}), pop-up {2}", data.Points, data.Additional, data.PopUp);
				module.TokenRenewed += data => Console.WriteLine("Token renewed for {0}: {1}", data.Username, data.SessionOCode);
				module.LuckyDraw += data => Console.WriteLine("Lucky draw {0}: {1} ({2})", data.OCode, data.Value, data.Display);
				client.ServiceRegister.NetworkModuleRegister.RegisterModule(module);
				var controller = new MessagingClientController(client);

				// GetException blocks until each step completes. The ?? chain runs Register only
				// when Connect returned null, so the first failure is the one reported.
				var exception = client.Connect(args[0], int.Parse(args[1]), args[0]).GetException()
					?? controller.Register(args[2], MessagingClientParameter.Version).GetException();
				if (exception != null) {
					Console.Error.WriteLine("Failed: " + exception.Message);
					return 1;
				}
				Console.WriteLine("Registered; press Enter to quit.");
				Console.ReadLine();
				// Waits for the removal to finish before Dispose closes the connection; its
				// outcome is ignored and the exit code is still 0.
				controller.RemoveToken().GetException();
			}
			return 0;
		}
	}
}
