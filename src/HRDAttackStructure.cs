/*
 * Serializable record that pairs a name, a prefab and an attack instruction.
 */
using System;
using UnityEngine;
[System.Serializable]
public class HRDAttackStructure
{
	public string Name;
	public GameObject Prefab;
	public iHRDAttackInstruction Instruction;
}
