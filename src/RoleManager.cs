/*
 * Process-wide role store and role switcher. It starts with three built-in roles, admin, engineer
 * and operator, and can replace them from a JSON file or write them back. Roles are stored as
 * SimpleRole so their switch password survives the round trip. Switching looks a role up by Code
 * and asks for the password through FrmVerifyPassword when the role has one. CurrentRole changes
 * only when the switch succeeds.
 */
using SysaLix.Authority.Entity;
using SysaLix.Authority.Forms;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SysaLix.Authority
{
    public class RoleManager
    {
        public static RoleManager Instance { get; } = new RoleManager();

        public List<Role> Roles { get; } = new List<Role>();

        public string DefaultFilename { get; } = "role.json";

        public string ROLE_ADMIN { get; } = "admin";

        public string ROLE_ENGINEER { get; } = "engineer";

        public string ROLE_OPERATOR { get; } = "operator";

        public Role CurrentRole { get; private set; }

        private RoleManager()
        {
            // Seeding here means Roles holds the defaults even if LoadFromFile is never called.
            InitSimpleRoles();
        }

        public void InitSimpleRoles()
        {
            Roles.Clear();
            Role roleAdmin = new SimpleRole { Code = ROLE_ADMIN, Name = "管理员"};
            Role roleEngineer = new SimpleRole { Code = ROLE_ENGINEER, Name = "工程师"};
            Role roleOperator = new SimpleRole { Code = ROLE_OPERATOR, Name = "操作员" };
            Roles.Add(roleAdmin);
            Roles.Add(roleEngineer);
            Roles.Add(roleOperator);
        }

        public void LoadFromFile(string file)
        {
            Roles.Clear();
            try
            {
                // Deserializing as SimpleRole keeps EncryptedPassword4Switch. A missing file, bad
                // JSON, or a "null" document, where AddRange throws, restores the three defaults.
                var items = JsonConvert.DeserializeObject<List<SimpleRole>>(File.ReadAllText(file));
                Roles.AddRange(items);
            }
            catch (Exception)
            {
                InitSimpleRoles();
            }
        }

        public void SaveToFile()
        {
            SaveToFile(DefaultFilename);
        }

        public void SaveToFile(string file)
        {
            var content = JsonConvert.SerializeObject(Roles, Formatting.Indented);
            File.WriteAllText(file, content);
        }

        public Role GetRoleByCode(string roleCode)
        {
            if (roleCode == null) return null;
            // Returns the first role with that Code, so a later duplicate Code is never returned.
            return Roles.FirstOrDefault(x => x.Code == roleCode);
        }

        public bool SwitchToRole(string roleCode)
        {
            if (roleCode == null) return false;
            // A role that is not a SimpleRole, or an unknown code, returns false.
            if (GetRoleByCode(roleCode) is SimpleRole role)
            {
                if (role.NeedPassword)
                {
                    using FrmVerifyPassword frmVerifyPassword = new(role);
                    frmVerifyPassword.StartPosition = FormStartPosition.CenterScreen;
                    // A cancelled or failed dialog leaves CurrentRole unchanged and returns false.
                    if (frmVerifyPassword.ShowDialog() == DialogResult.OK)
                    {
                        CurrentRole = role;
                        return true;
                    }
                }
                else
                {
                    CurrentRole = role;
                    return true;
                }
            }
            return false;
        }

        public bool SwitchToRole(Role role)
        {
            // A null role gives a null code, which returns false.
            return SwitchToRole(role?.Code);
        }
    }
}
