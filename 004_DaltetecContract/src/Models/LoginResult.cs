/*
 * Login outcome whose success is derived solely from Error being null or empty.
 */
namespace Daltetec.Contract.Models
{
    public class LoginResult
    {
        public bool IsLoginSuccess
        {
            get
            {
                return string.IsNullOrEmpty(Error);
            }
            
        }
        public string Error { get; set; }

    }

}
