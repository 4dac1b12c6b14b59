/*
 * Permission checks on clan Credentials roles, written as extension methods. ADMIN and CO_ADMIN
 * can manage and accept requests, and only ADMIN can edit the clan. Anyone can invite in a PUBLIC
 * clan; otherwise only ADMIN, CO_ADMIN and ELDER can. Any other role falls to the default branch
 * and gets false.
 */
using static Model.Clans;

namespace Model 
{
    public static class CredentialsUtils 
    {
        public static bool CanManage(this Credentials credentials)
        {
            switch (credentials)
            {
                case Credentials.ADMIN:
                case Credentials.CO_ADMIN:
                    return true;
                default:
                    return false;
            }
        }

        public static bool CanEditClan(this Credentials credentials)
        {
            switch (credentials)
            {
                case Credentials.ADMIN:
                    return true;
                default:
                    return false;
            }
        }

        public static bool CanAcceptRequest(this Credentials credentials)
        {
            // Accept rights follow CanManage, so changing that method changes both.
            return CanManage(credentials);
        }

        /// <summary>
        /// With the default HIDDEN, callers that leave out the clan type get the role-based check.
        /// </summary>
        public static bool CanSendInvites(this Credentials credentials, Access clanType = Access.HIDDEN)
        {
            //if playing public clan, any member can invite friends
            if (clanType == Access.PUBLIC)
            {
                return true;
            }

            switch (credentials)
            {
                case Credentials.ADMIN:
                case Credentials.CO_ADMIN:
                case Credentials.ELDER:
                    return true;
                default:
                    return false;
            }
        }
    }
}
