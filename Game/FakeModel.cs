/*
 * Holds a public Common.GameObject created from a null argument.
 */
using Common;
using UnityEngine;

public class FakeModel : MonoBehaviour
{
    public Common.GameObject model = new Common.GameObject(null);
}
