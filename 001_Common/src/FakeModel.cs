using Common;
using InGame.CleftFX;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds a simulation object slot, created empty with a null argument.
/// </summary>
public class FakeModel : MonoBehaviour
{
    public Common.GameObject model = new Common.GameObject(null);
}
