/*
 * Builds and sends a "create_user" request whose user object carries the name, the password and a
 * nested vault holding the e-mail plus any extra key/value pairs. Extra pairs are queued on the
 * message instance with AddValue. SendAsync and Send copy them into the vault each time they build
 * a new request, so AddValue calls must come before sending.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Wellaren.Uplink.Message
{
    public class CreateUser : UplinkMessage<CreateUserResponse>
    {
        /// <summary>
        /// Pairs queued by AddValue. Nothing here clears the list, so a reused instance sends every
        /// pair added so far.
        /// </summary>
        private List<KeyValuePair<string, string>> values;

        public CreateUser() : base()
        {
            values = new List<KeyValuePair<string, string>>();
        }

        public void AddValue(string key, string value)
        {
            values.Add(new KeyValuePair<string, string>(key, value));
        }

        public void SendAsync(string name, string password, string email,
            System.Action<CreateUserResponse> success = null,
            System.Action<CreateUserResponse> error = null)
        {
            CreateUserRequest request = new CreateUserRequest(name, password, email, values);

            // With no error callback the two-argument base overload is used; otherwise both
            // callbacks are passed on.
            if (error == null)
            {
                base.SendAsync(request, success);
            }
            else
            {
                base.SendAsync(request, success, error);
            }
        }

        public CreateUserResponse Send(string name, string password, string email)
        {
            CreateUserRequest request = new CreateUserRequest(name, password, email, values);
            return base.Send(request);
        }
    }

    class CreateUserRequest : UplinkRequest
    {
        public CreateUserRequest(string name, string password, string email, List<KeyValuePair<string, string>> values)
        {
            request = "create_user";

            // create user
            user = new JObject();

            // create vault
            JObject vault = new JObject();
            user.Add("vault", vault);
            user.Add("name", name);
            user.Add("password", password);
            // The vault always gets "EMAIL" first. JObject.Add throws when the name is already
            // present, so this constructor throws if an AddValue pair is keyed "EMAIL" or two
            // pairs share a key.
            vault.Add("EMAIL", email);

            foreach (KeyValuePair<string, string> k_v in values)
            {
                vault.Add(k_v.Key, k_v.Value);
            }
        }

        public JObject user { get; set; }
    }

    public class CreateUserResponse : UplinkResponse
    {
        public CreateUserResponse() { }

        public string name { get; set; }
        public string userkey { get; set; }
    }

}
