/*
 * Declares an empty component with no fields or behaviour.
 */
using UnityEngine;
using Lanes;
using Messages;
using ServiceMessages;
using Common;
using Model;

public class TapToTrainButtonController : MonoBehaviour {

}
