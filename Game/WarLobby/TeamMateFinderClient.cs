/*
 * Exposes the most recently awakened instance through the static instance field, which is cleared
 * again when that object is destroyed.
 */
using UnityEngine;

namespace WarLobby
{
    public class TeamMateFinderClient : MonoBehaviour
    {
        public static TeamMateFinderClient instance;

        public string MateId;

        void Awake()
        {
            instance = this;
        }


        void OnDestroy()
        {
            instance = null;
        }

        public void Connect()
        {
        }

        public void Cancel()
        {
        }
    }
}
