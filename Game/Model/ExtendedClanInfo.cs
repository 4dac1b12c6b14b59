/*
 * Plain data holder for a clan's details. Strings start empty and lists start as empty lists, so a
 * new instance has no null members.
 */
using static Model.Clans;
using System.Collections.Generic;

namespace Model
{
    public class ExtendedClanInfo
    {
        public string id = string.Empty;
        public string name = string.Empty;
        public string banner = string.Empty;
        public string desc = string.Empty;
        public string countryflag = string.Empty;
        /// <summary>
        /// Uses the same Clans.Access type that CanSendInvites takes.
        /// </summary>
        public Access access;
        public string admin = string.Empty;
        public List<string> co_admins = new List<string>();
        public string created_timestamp = string.Empty;
        public int maxCapacity;
        public int currentCapacity;
        public int points;
        public List<string> elders = new List<string>();
    }
}
