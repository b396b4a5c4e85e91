/*
 * Reads announcements in two ways: broadcast messages filtered by type and an optional session
 * code, or the list for a given publisher and type.
 */
using Daltetec.Contract.Models;
using System.Collections.Generic;

namespace Belrevel.Lobby.Core.Store
{
    public interface IAnnouncementService
    {
        IList<PersonAnnouncement> GetBroadcastMessages(IList<AnnouncementType> types, string ocode = null, bool broadcast = false);
        List<LOBAnnouncementModel> GetAnnouncement(string publisher, string type);
    }
}
