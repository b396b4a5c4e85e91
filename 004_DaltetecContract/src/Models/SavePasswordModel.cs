/*
 * Defines a password change request and its result codes, where Success and WrongOldPassword are
 * aliases sharing the values 2 and 0.
 */
namespace Daltetec.Contract.Models
{
    public class SavePasswordRequest
    {
        public bool CheckOldPassword { get; set; }
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
    }

    public enum SavePasswordStatus
    {
        OldPasswordInvalid,
        Failed,
        Successful,
        Success = Successful,
        WrongOldPassword = OldPasswordInvalid
    }
}
