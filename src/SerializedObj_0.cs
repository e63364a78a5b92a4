/*
 * Stores an Inspector-set id and GameObject array in private serialized fields.
 */
using UnityEngine;

public class SerializedObj_0 : MonoBehaviour
{
    [SerializeField]
    private int id;
    [SerializeField]
    private GameObject[] targets;
}
