/*
 * Describes the session and settings returned for launching a game, plus live-casino availability
 * and a forward-URL response. GameAccess parses its Announcements JSON string into a typed list
 * whenever that property is set.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Daltetec.Contract.Models
{
    [Serializable, JsonObject]
    public class GameAccess
    {
        public string Username { get; set; }

        public string SessionOCode { get; set; }

        /// <summary>
        /// Token is read-only and always returns SessionOCode; Json.NET writes it out but does not
        /// set it when reading.
        /// </summary>
        public string Token
        {
            get
            {
                return SessionOCode;
            }
        }

        public long Point { get; set; }

        public long FreePoint { get; set; }

        public bool HasFreePoint { get; set; }

        public string SessionHash { get; set; }

        public string GameDataUrl { get; set; }

        public string MessageDomain { get; set; }

        public string NewMessageDomain { get; set; }

        public string Currency { get; set; }

        public string MappingCurrency { get; set; }

        /// <summary>
        /// CurrencyDenom and PointDenom default to 1, so they stay 1 when incoming JSON omits them.
        /// </summary>
        public decimal CurrencyDenom { get; set; } = 1;

        public decimal PointRate  { get; set; }

        public string RollbarGameToken { get; set; }

        public string RollbarEnvironment { get; set; }

        public bool IsNew { get; set; }

        public string Error { get; set; }

        private string announcements;

        public string Announcements {
            get
            {
                return announcements;
            }
            set
            {
                // The raw string is kept even when blank; a null or whitespace value leaves
                // LOBAnnouncements as it was rather than clearing it, and malformed JSON throws
                // from this setter.
                announcements = value;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    LOBAnnouncements = JsonConvert.DeserializeObject<List<LOBAnnouncementModel>>(value);
                }
            }
        }

        public bool EnableAg { get; set; }

        public bool EnableEBet { get; set; }

        public bool EnableAllBet { get; set; }

        public bool IsShowCurrencyByDefault { get; set; }

        public bool LockedCurrency { get; set; }

        public string Upline { get; set; }

        public bool AllowMemberTransfer { get; set; }

        public long VersionNumber { get; set; }

        /// <summary>
        /// This is a public field, not a property; Json.NET still serializes it, so output carries
        /// the list alongside the raw Announcements string.
        /// </summary>
        public List<LOBAnnouncementModel> LOBAnnouncements;
        public LiveCasinoGameAccess[] LiveCasinoAccess { get; set; }
        public string LightStreamerJson { get; set; }

        public decimal PointDenom { get; set; } = 1;

        public bool EnableHighRoller { get; set; }
    }

    public class LiveCasinoGameAccess
    {
        public string Code { get; set; }
        public string Status { get; set; }
        public bool Enable { get; set; }
    }

    [Serializable, JsonObject]
    public class GameAccessResponse
    {
        public string ForwardURL { get; set; }
    }
}
