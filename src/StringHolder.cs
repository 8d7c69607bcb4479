/*
 * A Unity asset type that holds an editable array of strings.
 */
using System;
using UnityEngine;

public class StringHolder : ScriptableObject
{
	public String[] content;
}
