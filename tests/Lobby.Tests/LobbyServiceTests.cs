/*
 * Exercises the lobby's REST clients against one Python API server that xUnit's class fixture
 * starts once and shares with every test in the class. The server keeps state across tests, so
 * tests that change it either restore it or touch data no other test reads; the password change
 * ends on the original password, which SignIn always uses. Signed calls build the signature with
 * SignatureHelper over the same field names and values the request carries, keyed by the session
 * hash from SignIn. Task-returning client methods are awaited with Result or Wait, so their
 * failures arrive wrapped in AggregateException.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Belrevel.Lobby.Core.Store;
using Belrevel.Lobby.Helpers;
using Belrevel.Lobby.Model;
using Belrevel.Lobby.ViewModel;
using Daltetec.Contract.Models;
using Xunit;

namespace Lobby.Tests
{
    /// <summary>
    /// The lobby's REST jobs, through its service classes called as LobbyViewModel calls them,
    /// against the stand-in lobby API.
    /// </summary>
    public class LobbyServiceTests : IClassFixture<LobbyApiFixture>
    {
        private readonly LobbyApiFixture api;

        public LobbyServiceTests(LobbyApiFixture api)
        {
            this.api = api;
        }

        [Fact]
        public void SignInLoadsTheLobbyDataAndA304KeepsIt()
        {
            // Signed in as LoginWindow does it, through the view-model; the lobby data decrypts
            // with the key made from user and session.
            var lobby = new LobbyViewModel { Username = "Alice", Password = "secret" };
            // Authenticate hands back a task that has not started; Start runs it and Result blocks
            // until sign-in ends, with the pair (true, empty) meaning success.
            var signIn = lobby.Authenticate();
            signIn.Start();
            Assert.Equal(new KeyValuePair<bool, string>(true, string.Empty), signIn.Result);
            Assert.Equal(new[] { "SLOT", "ALL GAMES", "LIVE CASINO" }, lobby.Menus);
            Assert.Equal(new[] { "dragon", "fishworld", "baccarat", "LuckyDraw" }, SessionData.ListGames.Select(g => g.Code));
            // The version is stored under the lower-cased name, though the view-model signed in as
            // "Alice".
            Assert.Equal(SessionData.AccountModel.VersionNumber, RegistryHelper.GetCurrentVersionNumber("alice"));

            // The stored version is current: the server answers 304 and the caller keeps its list.
            Assert.Null(new GameDataClient(api.BaseUrl).UpdateGameData());
        }

        [Fact]
        public void FailedSignInRaisesItsError()
        {
            // The client turns the 401 reply into a LobbyException carrying the status and the
            // server's message text.
            var wrong = Assert.Throws<LobbyException>(() => new AuthenticationClient(api.BaseUrl).LobbySignIn("alice", "wrong", "Joker", "Flash"));
            Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);
            Assert.Equal("Invalid username or password", wrong.Message);

            // Nothing answers on this loopback port, so there is no HTTP status and StatusCode
            // keeps its default 0; this overload leaves out the last two arguments.
            var unreachable = Assert.Throws<LobbyException>(() => new AuthenticationClient("http://127.0.0.1:9/").LobbySignIn("alice", "secret"));
            Assert.Equal(0, (int)unreachable.StatusCode);
        }

        [Fact]
        public void CompetitionsAndRankingsAreListedAndPaged()
        {
            var ocode = api.SignIn("alice").SessionOCode;
            var competitions = new CompetitionClient(api.BaseUrl);

            var active = competitions.GetActiveCompetitions(ocode).Result.Single();
            // The last two numbers page the list; with 2 and 1 the served participants come back
            // as bob then carol.
            var participants = competitions.GetActiveParticipants(ocode, active.OCode, 2, 1).Result;
            Assert.Equal(new[] { "bob", "carol" }, participants.Select(p => p.Username));

            var completed = competitions.GetCompletedCompetitions(ocode).Result.Single();
            var winner = competitions.GetCompletedWinners(ocode, completed.OCode, 1, 0).Result.Single();
            Assert.Equal(250m, winner.WinningAmount);

            var ranking = competitions.GetRanking(ocode).Result.Single();
            Assert.Equal(9999, ranking.StartDateUTC.Year);
            // A page of 10 from 0 is large enough to hold all three ranking participants.
            Assert.Equal(3, competitions.GetRankingParticipants(ocode, ranking.OCode, 10, 0).Result.Count);
        }

        [Fact]
        public void PasswordAndDisplayNameChangesAreSigned()
        {
            var account = api.SignIn("bob");
            var gameAccess = new GameAccessClient(api.BaseUrl);
            // Signs the same three values the request carries; CheckOldPassword is signed as
            // true.ToString(), which is "True".
            SavePasswordStatus Change(string oldPassword, string newPassword) => gameAccess.SavePassword(account.SessionOCode,
                new SavePasswordRequest { CheckOldPassword = true, OldPassword = oldPassword, NewPassword = newPassword },
                SignatureHelper.Sign(new Dictionary<string, string> { { "CheckOldPassword", true.ToString() }, { "OldPassword", oldPassword }, { "NewPassword", newPassword } }, account.SessionHash));

            // A wrong old password comes back as a status value, not an exception, and the next
            // change still starts from "secret".
            Assert.Equal(SavePasswordStatus.WrongOldPassword, Change("wrong", "secret2"));
            Assert.Equal(SavePasswordStatus.Success, Change("secret", "secret2"));
            // Restores the password, since later SignIn("bob") calls on the shared server always
            // use "secret".
            Assert.Equal(SavePasswordStatus.Success, Change("secret2", "secret"));

            gameAccess.ChangeDisplayName(account.SessionOCode, new DisplayNameRequest { DisplayName = "Bobby" },
                SignatureHelper.Sign(new Dictionary<string, string> { { "DisplayName", "Bobby" } }, account.SessionHash));
            // A signature that does not match is refused with 400, thrown as LobbyException.
            var badSignature = Assert.Throws<LobbyException>(() => gameAccess.ChangeDisplayName(account.SessionOCode, new DisplayNameRequest { DisplayName = "Bobby" }, "forged"));
            Assert.Equal(HttpStatusCode.BadRequest, badSignature.StatusCode);
        }

        [Fact]
        public void PointsAreTransferredWithASignature()
        {
            var account = api.SignIn("alice");
            var gameAccess = new GameAccessClient(api.BaseUrl);
            var before = gameAccess.GetCurrentBalance(account.SessionOCode);

            // Signed as TransferPoint signs it.
            var signature = SignatureHelper.Sign(new Dictionary<string, string> { { "Username", "bob" }, { "Password", "secret" }, { "Value", 10m.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) } }, account.SessionHash);
            var after = gameAccess.TransferCredit(account.SessionOCode, new MemberTransferRequest { Username = "bob", Password = "secret", Value = 10m }, signature);
            Assert.Equal(before - 10, after);
            Assert.Equal(after, gameAccess.GetCurrentBalance(account.SessionOCode));
        }

        [Fact]
        public void APrizeIsClaimedOnce()
        {
            var account = api.SignIn("alice");
            var competitions = new CompetitionClient(api.BaseUrl);

            var prize = competitions.GetPrize(account.SessionOCode, "completed-1").Result;
            Assert.Equal(("Spring Cup", "Golden Prize", 250m), (prize.CompetitionName, prize.PrizeName, prize.Amount));

            var signature = SignatureHelper.Sign(new Dictionary<string, string> { { "OCode", prize.OCode } }, account.SessionHash);
            competitions.ClaimPrize(account.SessionOCode, prize.OCode, signature).Wait();
            // Wait wraps the second claim's LobbyException in AggregateException, hence the check
            // on InnerException.
            var again = Assert.Throws<System.AggregateException>(() => competitions.ClaimPrize(account.SessionOCode, prize.OCode, signature).Wait());
            Assert.IsType<LobbyException>(again.InnerException);
        }

        [Fact]
        public void TheLobbyTickerGetsTheLobbyAnnouncements()
        {
            // As LobbyMainWindow fills its ticker at start.
            var messages = new AnnouncementClient(api.BaseUrl).GetBroadcastMessages(new List<AnnouncementType> { AnnouncementType.JokerBroadcastLOBBY }, api.SignIn("alice").SessionOCode);
            // Only enabled messages are compared, so disabled ones the server sends do not affect
            // the result.
            Assert.Equal(new[] { "Welcome to the lobby" }, messages.Where(m => m.Enable).Select(m => m.Content));
        }

        [Fact]
        public void SignOutEndsTheSession()
        {
            var ocode = api.SignIn("alice").SessionOCode;
            new AuthenticationClient(api.BaseUrl).SignOut(ocode);

            // The code from a signed-out session is refused with 401 on its next call.
            var ended = Assert.Throws<System.AggregateException>(() => new CompetitionClient(api.BaseUrl).GetActiveCompetitions(ocode).Wait());
            Assert.Equal(HttpStatusCode.Unauthorized, ((LobbyException)ended.InnerException).StatusCode);
        }
    }
}
