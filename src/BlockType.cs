/*
 * Enumerates block kinds; members number from zero in declaration order, None included.
 */
using UGCFramework;
using Managers;
using UIGF;
using UnityEngine;

public enum BlockType
{
    Normal,
    Bomb,
    Hor,
    Ver,
    ColorBomb,
    Rock,
    Color,
    None,
    Xz,
    Freeze,
}
