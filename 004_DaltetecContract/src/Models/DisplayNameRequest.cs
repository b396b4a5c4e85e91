/*
 * Carries a single requested display name as a request payload.
 */
namespace Daltetec.Contract.Models
{
    public class DisplayNameRequest
    {
        public string DisplayName { get; set; }
    }
}
