/*
 * Enumerates six kinds with implicit values zero to five in declaration order.
 */
using UnityEngine;
using UnityEngine.Rendering;

public enum CaiShen
{
    Linshi,
    Lucky,
    Jingxi,
    Wen,
    Wu,
    Cash,
}
