/*
 * Declares an empty class named ScreenResolutionSettings with no fields or methods.
 */
using UnityEngine;

public class ScreenResolutionSettings
{
}
