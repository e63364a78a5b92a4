/*
 * Enumerates analytics event names; with no explicit values, members number from zero in
 * declaration order.
 */
using UGCFramework;
using UnityEngine;


public enum Anlytics
{
    activation,

    Blessing_bag,

    Get_Clearance_eward,

    f5steps,

    Play_again,

    Click_props,

    get_props,

    use_props,

    click_phone,
    click_welfare,
    get_welfare,

    click_chick_in,
    get_chickin_welfare,
    double_chick_in,

}
