/*
 * Carries a value, username and password for a member transfer request.
 */
namespace Daltetec.Contract.Models
{
    public class MemberTransferRequest
    {
        public decimal Value { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

}
