/*
 * An empty MonoBehaviour that declares no fields or methods of its own.
 */
using Lanes;
using Model;
using ServiceMessages;
using UnityEngine;

public class PanelTeamManager : MonoBehaviour
{
}
