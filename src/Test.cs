/*
 * On start, builds ComputeStringFloat and ComputeStringInt values from string literals by implicit
 * conversion, and logs an arithmetic result as an error.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;



public class Test : MonoBehaviour
{
    public List<int> a = new List<int>();
   
    public RectTransform A;
    public RectTransform B;
    private int t;
    // Use this for initialization
    void Start()
    {
        ComputeStringFloat a = "1.5";
         ComputeStringInt b = "11111111";
        Debug.LogError(b+b/2);


    }
}
