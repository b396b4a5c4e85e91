/*
 * Defines a serializable announcement record and a fixed list of announcement kinds. The class
 * holds one message with its flags, content and creation time, and the enum names broadcast and
 * announcement variants per brand and channel.
 */
using Newtonsoft.Json;
using System;

namespace Daltetec.Contract.Models
{
    public class PersonAnnouncement
    {
        /// <summary>
        /// Ignore leaves this key out of serialized JSON when the value is null instead of writing
        /// null; Username below behaves the same way.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string PersonOCode { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Username { get; set; }

        public int ID { get; set; }

        /// <summary>
        /// Type is plain text, so nothing here checks it against AnnouncementType names.
        /// </summary>
        public string Type { get; set; }

        public bool Enable { get; set; }

        public bool Popup { get; set; }

        public string Content { get; set; }

        public DateTime CreatedTime { get; set; }
    }
    /// <summary>
    /// Members carry implicit values 0 to 60 in declaration order, e.g. ThirdpartyBroadcastFNS is 3
    /// and JokerAnnouncement is 31; inserting or reordering members shifts every later value, which
    /// matters wherever they are stored as numbers.
    /// </summary>
    public enum AnnouncementType
    {
        JokerBroadcast,
        JokerBroadcastDALTETEC,
        JokerBroadcastFNS,
        ThirdpartyBroadcastFNS,
        JokerBroadcastLOBBY,
        JokerBroadcastMOBILE,
        JokerBroadcastMACHINE,
        AceBroadcast,
        AceBroadcastDALTETEC,
        AceBroadcastFNS,
        AceBroadcastLOBBY,
        AceBroadcastMOBILE,
        AceBroadcastMACHINE,
        KingBroadcast,
        KingBroadcastDALTETEC,
        KingBroadcastFNS,
        KingBroadcastLOBBY,
        KingBroadcastMOBILE,
        KingBroadcastMACHINE,
        DragonBroadcast,
        DragonBroadcastDALTETEC,
        DragonBroadcastFNS,
        DragonBroadcastLOBBY,
        DragonBroadcastMOBILE,
        DragonBroadcastMACHINE,
        JJ88Broadcast,
        JJ88BroadcastDALTETEC,
        JJ88BroadcastFNS,
        JJ88BroadcastLOBBY,
        JJ88BroadcastMOBILE,
        JJ88BroadcastMACHINE,
        JokerAnnouncement,
        JokerAnnouncementDALTETEC,
        JokerAnnouncementFNS,
        JokerAnnouncementLOBBY,
        JokerAnnouncementMOBILE,
        JokerAnnouncementMACHINE,
        AceAnnouncement,
        AceAnnouncementDALTETEC,
        AceAnnouncementFNS,
        AceAnnouncementLOBBY,
        AceAnnouncementMOBILE,
        AceAnnouncementMACHINE,
        KingAnnouncement,
        KingAnnouncementDALTETEC,
        KingAnnouncementFNS,
        KingAnnouncementLOBBY,
        KingAnnouncementMOBILE,
        KingAnnouncementMACHINE,
        DragonAnnouncement,
        DragonAnnouncementDALTETEC,
        DragonAnnouncementFNS,
        DragonAnnouncementLOBBY,
        DragonAnnouncementMOBILE,
        DragonAnnouncementMACHINE,
        JJ88Announcement,
        JJ88AnnouncementDALTETEC,
        JJ88AnnouncementFNS,
        JJ88AnnouncementLOBBY,
        JJ88AnnouncementMOBILE,
        JJ88AnnouncementMACHINE
    }

}
