/*
 * Process-wide holder of the top-level permission list. The list can be loaded from and saved to
 * indented JSON via Newtonsoft.Json. Authority.GetModulePermissions appends to this same list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace SysaLix.Authority
{
    public class PermissionManager
    {
        public static PermissionManager Instance { get; } = new PermissionManager();

        public List<Permission> Permissions { get; } = new List<Permission>();

        public string DefaultPermissionFilename { get; } = "permission.json";

        private PermissionManager()
        {
        }

        public void LoadFromFile(string file)
        {
            // The list is cleared first, so a failed read leaves it empty.
            Permissions.Clear();
            Permissions.AddRange(LoadPermissionsFromFile(file));
        }

        public List<Permission> LoadPermissionsFromFile(string file)
        {
            var permissions = new List<Permission>();
            // Any failure is swallowed and yields an empty list. This includes a missing file,
            // malformed JSON, or a "null" document, where AddRange(null) throws.
            try
            {
                var items = JsonConvert.DeserializeObject<List<Permission>>(File.ReadAllText(file));
                permissions.AddRange(items);
            }
            catch (Exception)
            {
            }

            return permissions;
        }

        public void SaveToFile()
        {
            // The bare file name resolves against the current directory, not Authority.WorkingDir.
            SaveToFile(DefaultPermissionFilename);
        }

        public void SaveToFile(string file)
        {
            var content = JsonConvert.SerializeObject(Permissions, Formatting.Indented);
            File.WriteAllText(file, content);
        }
    }
}
