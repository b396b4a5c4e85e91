// Stand-in for a game that the lobby starts: it asks the lobby's pipe for its session, prints what the lobby sends, and reports points typed on stdin.
namespace GameClient
{
    using System;
    using System.IO;
    using System.IO.Pipes;
    using System.Text;
    using System.Threading;
    using Belrevel.Common.IO;
    using Belrevel.Common.Models;
    using Belrevel.Common.Networks;

    /// <summary>
    /// Usage: game-client MUTEXNAME [PIPENAME]   (pipe "Downloader" by default)
    /// stdin lines: "points N", "ack ID", "event TEXT", "window HANDLE STATE"; it exits on Quit
    /// or at the end of stdin. Each message from the lobby is printed as one line.
    /// </summary>
    public static class Program
    {
        // The PipeMessageType numbers of Belrevel.Common.PipeServer.
        const byte Quit = 1, Pause = 2, Points = 3, Announcement = 4, CreditAck = 5, PopUp = 6, SyncTime = 7,
            GameSetting = 8, SessionInfoMessage = 9, LuckyDrawInfoMessage = 10, RequestSessionInfo = 11, SpecialEvent = 12, WindowState = 13;

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: game-client MUTEXNAME [PIPENAME]");
                return 2;
            }
            using (var pipe = new NamedPipeClientStream(".", args.Length > 1 ? args[1] : "Downloader", PipeDirection.InOut))
            {
                pipe.Connect(10000);
                Send(pipe, RequestSessionInfo, w => Frames.WriteString(w, args[0]));
                new Thread(() => ReadInput(pipe)) { IsBackground = true }.Start();
                byte[] frame;
                while ((frame = Frames.Read(pipe)) != null)
                {
                    var line = Describe(frame);
                    Console.WriteLine(line);
                    if (line == "Quit")
                    {
                        break;
                    }
                }
            }
            return 0;
        }

        static string Describe(byte[] frame)
        {
            var data = new byte[frame.Length - 1];
            Array.Copy(frame, 1, data, 0, data.Length);
            var reader = new BinaryReader(new MemoryStream(data));
            switch (frame[0])
            {
                case Quit: return "Quit";
                case Pause: return "Pause";
                case Points: return "Points " + reader.ReadInt64();
                case CreditAck: return "CreditAck " + reader.ReadInt64();
                case Announcement: return "Announcement " + Frames.ReadString(reader);
                case GameSetting: return "GameSetting " + Frames.ReadString(reader);
                case PopUp:
                    var popUp = NetworkDataStruct.Deserialize<PopUpMessage>(data);
                    return string.Format("PopUp {0} {1}", popUp.ID, popUp.Message);
                case SyncTime:
                    var syncTime = NetworkDataStruct.Deserialize<SyncTimeMessage>(data);
                    return string.Format("SyncTime {0} {1}", syncTime.SeverTime, syncTime.MarkedTime);
                case SessionInfoMessage:
                    var gameHash = Frames.ReadString(reader);
                    var rest = new byte[data.Length - reader.BaseStream.Position];
                    Array.Copy(data, reader.BaseStream.Position, rest, 0, rest.Length);
                    var info = NetworkDataStruct.Deserialize<SessionInfo>(rest);
                    return string.Format("SessionInfo {0} {1} {2}:{3}", gameHash, info.Token, info.Domain, info.Port);
                case LuckyDrawInfoMessage:
                    var luckyDraw = NetworkDataStruct.Deserialize<LuckyDrawInfo>(data);
                    return string.Format("LuckyDrawInfo {0} {1}", luckyDraw.OCode, luckyDraw.Value);
                default: return "Unknown " + frame[0];
            }
        }

        static void ReadInput(Stream pipe)
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(new[] { ' ' }, 2);
                switch (words[0])
                {
                    case "points": Send(pipe, Points, w => w.Write(long.Parse(words[1]))); break;
                    case "ack": Send(pipe, CreditAck, w => w.Write(long.Parse(words[1]))); break;
                    case "event": Send(pipe, SpecialEvent, w => Frames.WriteString(w, words[1])); break;
                    case "window":
                        var parts = words[1].Split(' ');
                        var state = new WindowStateMessage { WindowPointer = long.Parse(parts[0]), State = int.Parse(parts[1]) };
                        Send(pipe, WindowState, w => w.Write(state.Serialize()));
                        break;
                }
            }
            pipe.Dispose();
        }

        static void Send(Stream pipe, byte type, Action<BinaryWriter> write)
        {
            var memory = new MemoryStream();
            var writer = new BinaryWriter(memory, Encoding.UTF8);
            writer.Write(type);
            write(writer);
            writer.Flush();
            Frames.Write(pipe, memory.ToArray());
        }
    }
}
