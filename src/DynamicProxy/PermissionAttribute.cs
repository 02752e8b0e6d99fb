/*
 * Declares the three attributes that drive this library. The assembly-level
 * PermissionManagerAttribute marks assemblies that Authority.GetModulePermissions scans.
 * PermissionAttribute lists the codes a method requires, and ActionLogAttribute asks for its calls
 * to be logged.
 */
using System;

namespace SysaLix.Authority.DynamicProxy
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class PermissionManagerAttribute : Attribute
    {
        public PermissionManagerAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class PermissionAttribute : Attribute
    {
        public string[] PermissionCodes { get; }
        public bool MatchAll { get; set; }

        /// <summary>
        /// Codes alone mean every code is required. [Permission("A","B")] needs both, while
        /// [Permission(false,"A","B")] needs either one.
        /// </summary>
        public PermissionAttribute(params string[] codes) : this(true, codes)
        {
        }

        public PermissionAttribute(bool matchAll, params string[] codes)
        {
            MatchAll = matchAll;
            PermissionCodes = codes;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ActionLogAttribute : Attribute
    {
        public string Content { get; }
        public bool LogToDb { get; set; }

        /// <summary>
        /// Database logging is on unless logToDb is passed as false.
        /// </summary>
        public ActionLogAttribute(string content = "", bool logToDb = true)
        {
            Content = content;
            LogToDb = logToDb;
        }
    }
}
