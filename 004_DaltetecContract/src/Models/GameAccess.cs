/*
 * Defines data-transfer shapes for game access, fund transfers and competition results. Active and
 * completed competition responses each hold a prize list plus a list of participants or winners.
 * Those entry types, and ranking entries, inherit shared display fields from LobbyCompetition. The
 * response constructors create empty lists, so a fresh instance never exposes null collections.
 */
using System;
using System.Collections.Generic;

namespace Daltetec.Contract.Models
{
    /// <summary>
    /// Marked both binary-serializable and opted into Json.NET object serialization; JsonObject is
    /// fully qualified because this file has no Newtonsoft using.
    /// </summary>
    [Serializable, Newtonsoft.Json.JsonObject]
    public class AgGameAccess
    {
        public string AgSessionOCode { get; set; }
        public string AgAccountName { get; set; }
        public string Password { get; set; }
        public string OddType { get; set; }
        public decimal AmountTransferred { get; set; }
        public string ForwardURL { get; set; }
        public bool IsNew { get; set; }
    }

    public class AgTransferRequest
    {
        public string GameSessionOCode { get; set; }
        public decimal Amount { get; set; }
        public string OddType { get; set; }
    }

    public class ActiveCompetitionResponse
    {
        /// <summary>
        /// With default Json.NET settings the deserializer fills these existing lists rather than
        /// replacing them, so incoming items are added to the empty lists made here; a JSON null
        /// still sets the property to null.
        /// </summary>
        public ActiveCompetitionResponse()
        {
            Participants = new List<ActiveParticipant>();
            Prize = new List<CompetitionPrize>();
        }
        public string OCode { get; set; }
        public string Name { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        public DateTime StartDateUTC { get; set; }
        public DateTime EndDateUTC { get; set; }
        public string CurrencyCode { get; set; }
        public IList<CompetitionPrize> Prize { get; set; }
        public IList<ActiveParticipant> Participants { get; set; }
    }

    /// <summary>
    /// Gets the award, ordering and image display fields from LobbyCompetition in addition to its
    /// own ranking data.
    /// </summary>
    public class ActiveParticipant: LobbyCompetition
    {
        public string Username { get; set; }
        public string DisplayName { get; set; }
        public string CurrencyCode { get; set; }
        public decimal Chance { get; set; }
        public int Order { get; set; }
    }

    /// <summary>
    /// Mirrors ActiveCompetitionResponse but holds winners instead of participants; the same list
    /// initialisation applies.
    /// </summary>
    public class CompletedCompetitionResponse
    {
        public CompletedCompetitionResponse()
        {
            Winners = new List<CompleteWinner>();
            Prize = new List<CompetitionPrize>();
        }
        public string OCode { get; set; }
        public string Name { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        public DateTime StartDateUTC { get; set; }
        public DateTime EndDateUTC { get; set; }
        public string CurrencyCode { get; set; }
        public IList<CompetitionPrize> Prize { get; set; }
        public IList<CompleteWinner> Winners { get; set; }
    }

    public class CompleteWinner: LobbyCompetition
    {
        public string Username { get; set; }
        public int Order { get; set; }
        public decimal WinningAmount { get; set; }
        public string DisplayName { get; set; }
        public string CurrencyCode { get; set; }
        public string PrizeName { get; set; }
        public string PrizeOCode { get; set; }
        public decimal Chance { get; set; }
        public string Description { get; set; }
        public bool ShowAward { get; set; }
    }

    /// <summary>
    /// CompleteWinner repeats PrizeOCode, PrizeName, Description and ShowAward, so a winner entry
    /// carries these prize details inline.
    /// </summary>
    public class CompetitionPrize
    {
        public string PrizeOCode { get; set; }
        public decimal Amount { get; set; }
        public int Qty { get; set; }
        public string PrizeName { get; set; }
        public int Position { get; set; }
        public string Description { get; set; }
        public bool ShowAward { get; set; }
    }

    /// <summary>
    /// Base for participant, winner and ranking entries, holding presentation strings and flags
    /// rather than competition data.
    /// </summary>
    public class LobbyCompetition
    {
        public string CompetitionDisplayAward { get; set; }
        public string CompetitionDisplayAmount { get; set; }
        public string OrderDisplay { get; set; }
        public string OrderImagePath { get; set; }
        public bool IsOwnerPlayer { get; set; }
        public bool IsShowOrderImage { get; set; }
    }

    /// <summary>
    /// Data is an array with no initialiser, so it stays null unless set.
    /// </summary>
    public class CompetitionPrizeResponse
    {
        public string OCode { get; set; }
        public string Username { get; set; }
        public string Display { get; set; }
        public decimal Value { get; set; }
        public string[] Data { get; set; }
    }

    /// <summary>
    /// Has the same members as ActiveParticipant but is a separate type, so neither can be passed
    /// where the other is expected.
    /// </summary>
    public class RankingParticipant: LobbyCompetition
    {
        public string Username { get; set; }
        public string DisplayName { get; set; }
        public string CurrencyCode { get; set; }
        public decimal Chance { get; set; }
        public int Order { get; set; }
    }
}
