/*
 * Plain data for one task row; status holds TaskItem's UnComplete, Completed or Received values.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using LitJson;
using Utils;

public class TaskItemModel
{
    public string Id;
    public int status;
    public int RequireCount;
    public int CurCount;
    public string TaskTitle;
    public string Type;
}
