/*
 * A role that may require a password before it can be switched to. NeedPassword is derived from
 * EncryptedPassword4Switch and is not written to JSON.
 */
using Newtonsoft.Json;

namespace SysaLix.Authority
{
    public class SimpleRole : Entity.Role
    {
        [JsonIgnore]
        public bool NeedPassword
        {
            get
            {
                return !string.IsNullOrEmpty(EncryptedPassword4Switch);
            }
        }

        /// <summary>
        /// The empty default means no password is needed to switch to the role.
        /// </summary>
        public string EncryptedPassword4Switch { get; set; } = string.Empty;
    }
}
