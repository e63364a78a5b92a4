/*
 * Enumerates channel identifiers: appstore is zero, Q1001 through Q1030 take 1 to 30 in
 * declaration order, and Other comes last at 31.
 */
using UGCFramework;
using Managers;
using UnityEngine;
using UnityEngine.Rendering;



public enum Channel
{
    appstore,
    Q1001,
    Q1002,
    Q1003,
    Q1004,
    Q1005,
    Q1006,
    Q1007,
    Q1008,
    Q1009,
    Q1010,
    Q1011,
    Q1012,
    Q1013,
    Q1014,

    Q1015,
    Q1016,
    Q1017,
    Q1018,
    Q1019,
    Q1020,

    Q1021,
    Q1022,

    Q1023,
    Q1024,
    Q1025,
    Q1026,
    Q1027,
    Q1028,
    Q1029,
    Q1030,
    Other,
}
