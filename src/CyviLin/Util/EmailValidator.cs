using System.Text.RegularExpressions;
using System.Net.Mail;

namespace CyviLin.Util
{
    // This class helps to define if an email is valid in format
    public static class EmailValidator
    {
        // Check if an email is valid by calling regular expression and Mail.MailAddress. Doesn't need internet connection
        public static bool IsValid(string email)
        {
            return RegexpCheck(email) && SystemCheck(email);
        }

        // This will check for email format.
        private static bool RegexpCheck(string email)
        {
            // The first pattern allows only lowercase letters and a final domain part of 2 to 4
            // letters. The second limits the local part to 64 characters, the domain to 4 to 64,
            // and the total to 6 to 100.
            return Regex.IsMatch(email, @"\A[a-z0-9]+([-._][a-z0-9]+)*@([a-z0-9]+(-[a-z0-9]+)*\.)+[a-z]{2,4}\z")
                   && Regex.IsMatch(email, @"^(?=.{1,64}@.{4,64}$)(?=.{6,100}$).*");
        }

        // This will check for a valid mail address format.
        private static bool SystemCheck(string email)
        {
            try
            {
                // Any FormatException from MailAddress means the address is invalid. Other
                // exceptions are not caught.
                var address = new MailAddress(email);
                return address != null;
            }
            catch (System.FormatException)
            {
                return false;
            }
        }
    }
}
