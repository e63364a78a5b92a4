/*
 * Serializable data holding a current clip, a next clip, a transition kind and its duration.
 */
using System;
using UGCFramework;
using Managers;
using UnityEngine;

[Serializable]
public struct BackgroundMusic
{
    public AudioClip CurrentClip;
    public AudioClip NextClip;
    public MusicTransition MusicTransition;
    public float TransitionDuration;
}
