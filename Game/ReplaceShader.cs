/*
 * A serializable pair of an original string and a replacement Shader.
 */
using System;
using UnityEngine;

[Serializable]
public class ReplaceShader
{
    public string original;
    public Shader replacementShader;
}
