/*
 * Declares an empty MonoBehaviour component with no fields or behaviour.
 */
using UnityEngine;
using ServiceMessages;

public class ClanSelectBanner : MonoBehaviour
{


}
